using System;
using System.Collections.Generic;

namespace RENNOTIA
{
    /// <summary>
    /// A message of the SG SDK to SGUCallback.OnMessage: event code, message and account data.
    /// </summary>
    [Serializable]
    public class SGResponse
    {
        public int Code;
        public string Message;
        public SGResponseData Data;
    }

    [Serializable]
    public class SGResponseData
    {
        public string OpenID;
        public string SessionID;
        public string Token;
        public string KidFace;
        public int KidIndex;
        public List<SGChild> Children;
    }
}
