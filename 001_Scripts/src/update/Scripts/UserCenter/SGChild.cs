/*
 * One kid of the account, listed in SGResponseData and SGMember.
 */
using System;

namespace RENNOTIA
{
    [Serializable]
    public class SGChild
    {
        public string Name;
        public string Sex;
        public string Birthday;
        public string Face;
    }
}
