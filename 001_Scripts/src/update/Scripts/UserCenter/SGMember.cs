using System;
using System.Collections.Generic;

namespace RENNOTIA
{
    /// <summary>
    /// The parent-center server's answer about the member: result code and message, linked accounts, kids.
    /// </summary>
    [Serializable]
    public class SGMember
    {
        public int Code;
        public string Message;
        public string Phone;
        public string FBID;
        public string WeChatID;
        public string Area;
        public int KidIndex;
        public string KidFace;
        public List<SGChild> Children;
    }
}
