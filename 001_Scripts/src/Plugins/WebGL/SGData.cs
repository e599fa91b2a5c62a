using UnityEngine;

namespace RENNOTIA
{
    /// <summary>
    /// The SG account and SDK state the game and the parent center share.
    /// </summary>
    public static class SGData
    {
        // account openid, session and recover token of the signed-in player
        public static string OpenID;
        public static string SessionID;
        public static string Token;

        // the selected kid
        public static string KidFace;
        public static string KidName;
        public static int KidIndex;

        // game version shown in the parent center
        public static string Version = Application.version;

        // the game's key on the SG servers
        public static string GameKey;

        public static bool IsChinaVersion;
        public static bool IsInit;
        public static bool IsLogin;
    }
}
