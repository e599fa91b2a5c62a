/*
 * Declares shared constants, enums and delegate types for an SDK integration layer. They cover
 * numeric result codes, two language enums, parental-lock kinds and cache keys for per-slot
 * rest-time and bedtime settings. They also cover account and kid callbacks, page path segments
 * and a layout direction. Nothing here holds state or runs logic; other code only refers to these
 * values. The WWWAction delegate passes a UnityEngine WWW object together with a success flag,
 * which is what the UnityEngine import serves.
 */
using UnityEngine;

namespace RENNOTIA
{
    // 常用宏定义
    public static class ESDKErrorCode
    {
        /// <summary>
        /// Every code here is a const int, so callers compile the literal value into themselves.
        /// Changing a number means recompiling every assembly that reads it, and the codes must
        /// stay distinct for a comparison against them to tell results apart.
        /// </summary>
        public const int InitOK = 101;
        public const int LoginOK = 201;
        public const int OpenWeChat = 205;
        public const int SignupOK = 301;
        public const int ConfirmCodeOK = 310;
        public const int ChangePasswordOK = 601;
        public const int ResetPasswordOK = 701;
        public const int MyKidOK = 801;
        public const int LoginByTokenOK = 1001;
        /// <summary>
        /// PayOK, iOSPayOK and AndroidPayOK are three separate values (1101, 1136 and 1171), so a
        /// check against one of them does not match the other two.
        /// </summary>
        public const int PayOK = 1101;
        public const int iOSPayOK = 1136;
        public const int iOSRestoreOK = 1141;
        public const int AndroidPayOK = 1171;
        public const int SelectKidOK = 1501;
        public const int LogoutOK = 1601;
        public const int MyAccontOK = 1801;
        public const int UnlockOK = 2401;
        public const int GetProductList = 2501;
        public const int GetTreasureList = 2601;
    }


    // 语言
    public enum ELanguage
    {
        /// <summary>
        /// Values are implicit: EN is 0, CN is 1 and TW is 2. These are the same numbers
        /// ESGLanguage gives its members explicitly, so casting between the two enums keeps the
        /// names aligned.
        /// </summary>
        EN,
        CN,
        TW
    }

    // 家长锁种类
    public enum EParentalLockKind
    {
        /// <summary>
        /// Implicit values 0, 1 and 2 follow declaration order, so reordering members changes any
        /// number that was stored or cast.
        /// </summary>
        Default,
        CloseRestUI,
        ePLK_UserCenter
    }
}

namespace RENNOTIA
{
    /**
     * SDKSave_Key,SDK缓存键
     */
    public enum ESGSDKSave
    {

        // 是否每天可以使用,整数,0=不知道,1=每天,-1=不是
        RestTime_IsEveryDay,

        // 总时长(秒)
        RestTime_TC0_PlayTime,

        // 普通休息时长(秒)
        RestTime_TC0_RestTime,

        // 本次剩余时长(秒)
        RestTime_TC0_RemainPlayTime,

        // 开始时间(本地Unix时间戳)
        RestTime_TC0_RestStart,


        // 结束时间(本地Unix时间戳)
        RestTime_TC0_RestEnd,

        // 总时长(秒)
        RestTime_TC1_PlayTime,

        // 普通休息时长(秒)
        RestTime_TC1_RestTime,

        // 本次剩余时长(秒)
        RestTime_TC1_RemainPlayTime,

        // 开始时间(本地Unix时间戳)
        RestTime_TC1_RestStart,


        // 结束时间(本地Unix时间戳)
        RestTime_TC1_RestEnd,

        // 总时长(秒)
        RestTime_TC2_PlayTime,

        // 普通休息时长(秒)
        RestTime_TC2_RestTime,

        // 本次剩余时长(秒)
        RestTime_TC2_RemainPlayTime,

        // 开始时间(本地Unix时间戳)
        RestTime_TC2_RestStart,


        // 结束时间(本地Unix时间戳)
        RestTime_TC2_RestEnd,

        // 总时长(秒)
        RestTime_TC3_PlayTime,

        // 普通休息时长(秒)
        RestTime_TC3_RestTime,

        // 本次剩余时长(秒)
        RestTime_TC3_RemainPlayTime,

        // 开始时间(本地Unix时间戳)
        RestTime_TC3_RestStart,


        // 结束时间(本地Unix时间戳)
        RestTime_TC3_RestEnd,

        // 总时长(秒)
        RestTime_TC4_PlayTime,

        // 普通休息时长(秒)
        RestTime_TC4_RestTime,

        // 本次剩余时长(秒)
        RestTime_TC4_RemainPlayTime,

        // 开始时间(本地Unix时间戳)
        RestTime_TC4_RestStart,


        // 结束时间(本地Unix时间戳)
        RestTime_TC4_RestEnd,

        // 总时长(秒)
        RestTime_TC5_PlayTime,

        // 普通休息时长(秒)
        RestTime_TC5_RestTime,

        // 本次剩余时长(秒)
        RestTime_TC5_RemainPlayTime,

        // 开始时间(本地Unix时间戳)
        RestTime_TC5_RestStart,


        // 结束时间(本地Unix时间戳)
        RestTime_TC5_RestEnd,

        // 总时长(秒)
        RestTime_TC6_PlayTime,

        // 普通休息时长(秒)
        RestTime_TC6_RestTime,

        // 本次剩余时长(秒)
        RestTime_TC6_RemainPlayTime,

        // 开始时间(本地Unix时间戳)
        RestTime_TC6_RestStart,


        // 结束时间(本地Unix时间戳)
        RestTime_TC6_RestEnd,

        // 总时长(秒)
        RestTime_TC7_PlayTime,

        // 普通休息时长(秒)
        RestTime_TC7_RestTime,

        // 本次剩余时长(秒)
        RestTime_TC7_RemainPlayTime,

        // 开始时间(本地Unix时间戳)
        RestTime_TC7_RestStart,


        // 结束时间(本地Unix时间戳)
        RestTime_TC7_RestEnd,

        // 睡前提醒
        RestTime_BR_SleepingReminder,

        // 宝贝闹钟
        RestTime_BR_BabyAlarmReminder,

        // 开始睡觉时间
        RestTime_BR_SleepStart,

        // 起床时间
        RestTime_BR_SleepEnd,

        // 刷牙时间
        RestTime_BR_BurshTeeth,

        // 午睡时间
        RestTime_BR_Lunch,

        // 午休时间
        RestTime_BR_LunchBreak,


    }
}

namespace RENNOTIA
{
    /**
     * ESGLanguage,语言
     */
    public enum ESGLanguage
    {
        /// <summary>
        /// None takes -1, so it sits outside the 0 to 2 range shared with ELanguage. Casting None
        /// to ELanguage yields a value with no named member.
        /// </summary>
        None = -1,
        EN = 0,
        CN = 1,
        TW = 2,
    }
}

namespace RENNOTIA
{
    // 账号接口结果回调
    public delegate void AccountAction(SGMember member);

    // 孩子结果回调
    public delegate void KidAction(string kidName, string kidFace);



}
namespace RENNOTIA
{
    // 网络接口回调
    public delegate void WWWAction(bool ok, WWW www);

    // 页面地址
    public static class SGURL
    {
        /// <summary>
        /// These are short relative path segments rather than full addresses; being const strings,
        /// they are inlined into callers like the codes above.
        /// </summary>
        public const string LoginByToken = "loginbytoken";
        public const string MyKid = "my-kid";
        public const string MyAccount = "my-account";
        public const string ConfirmCode = "confirm-code";
        public const string ChangePassword = "change-password";
        public const string Logout = "logout";
        public const string Feedback = "feedback";
        public const string News = "news";
    }

    // 排列方式
    public enum RearrangeMode
    {
        /// <summary>
        /// Vertical is 0 and Horizontal is 1 by declaration order.
        /// </summary>
        Vertical,
        Horizontal
    }
}
