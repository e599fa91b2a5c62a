/*
 * Defines the vocabulary of a generic SDK wrapper as enums. They name the operations it can run
 * and three separate state machines for user session, asynchronous jobs and payment. They also
 * cover a selector for which machine a state belongs to, result codes and reasons for a state
 * change. Each state enum reserves -1 for error and 0 for idle, and in the user and job enums
 * every later state comes as an in-progress and completed pair. Each trailing ALL member equals
 * the number of non-negative members before it.
 */
namespace RENNOTIA
{

    /**
     * SGU,RENNOTIA Universal,定义了SG的通用操作,状态
     */

    /**
     * SGUOp,SG操作
     */
    public enum SGUOp
    {
        /// <summary>
        /// OP_NONE is 0 and the rest number upward implicitly, so OP_PAY is 15 and OP_ALL is 18.
        /// Inserting a member shifts every value after it.
        /// </summary>
        OP_NONE,



        // 初始化
        OP_INIT,


        // 登录认证
        OP_LOGIN,



        // 认证
        OP_AUTH,


        // 登录游戏
        OP_LOGINGAME,


        // 登出游戏
        OP_LOGOUTGAME,


        // 登出
        OP_LOGOUT,


        // 进入游戏
        OP_STARTGAME,


        // 退出游戏
        OP_STOPGAME,


        // 获取产品列表
        OP_GETPRODUCTS,


        // 获取已有订单列表
        OP_GETORDERINFOLIST,


        // 获取宝藏列表
        OP_GETTREASURELIST,


        // 声明宝藏
        OP_INCTREASURE,

        // 获取日志值
        OP_GETLOGVALUE,

        // 获取订单
        OP_GETORDER,

        // 发起支付
        OP_PAY,


        // 获取订单状态
        OP_GETORDERSTATE,


        // 发货
        OP_DLVORDER,

        /// 所有操作
        OP_ALL,

    }

    /**
     * SGUUsrState,SG用户状态,应用OP
     */
    public enum SGUUsrState
    {
        /// <summary>
        /// From IDLE at 0 the states count up, so USRSTATE_LOGINED is 4 and USRSTATE_LOGOUTED is
        /// 12.
        /// </summary>
        USRSTATE_ERROR = -1,


        USRSTATE_IDLE = 0,


        USRSTATE_INITIALIZING,


        USRSTATE_INITIALIZED,


        USRSTATE_LOGINING,


        USRSTATE_LOGINED,


        USRSTATE_AUTHING,


        USRSTATE_AUTHED,


        USRSTATE_LOGININGGAME,


        USRSTATE_LOGINEDGAME,


        USRSTATE_LOGOUTINGGAME,


        USRSTATE_LOGOUTEDGAME,


        USRSTATE_LOGOUTING,


        USRSTATE_LOGOUTED,

        /// 所有用户状态
        USRSTATE_ALL
    }

    /**
     * SGUJobState,SG异步订单(Job)状态,应用OP
     */
    public enum SGUJobState
    {
        /// <summary>
        /// Job states count up from 0 the same way: JOBSTATE_GOTPRODUCTS is 6 and
        /// JOBSTATE_GOTLOGVALUE is 14.
        /// </summary>
        JOBSTATE_ERROR = -1,


        JOBSTATE_IDLE = 0,


        JOBSTATE_REQUESTINGSTARTGAME,


        JOBSTATE_REQUESTEDSTARTGAME,


        JOBSTATE_REQUESTINGSTOPGAME,


        JOBSTATE_REQUESTEDSTOPGAME,


        JOBSTATE_GETTINGPRODUCTS,


        JOBSTATE_GOTPRODUCTS,


        JOBSTATE_GETTINGORDERINFOLIST,


        JOBSTATE_GOTORDERINFOLIST,


        JOBSTATE_GETTINGTREASURELIST,


        JOBSTATE_GOTTREASURELIST,


        JOBSTATE_INCINGTREASURE,


        JOBSTATE_INCEDTREASURE,


        JOBSTATE_GETTINGLOGVALUE,


        JOBSTATE_GOTLOGVALUE,

        /// 所有异步处理状态
        JOBSTATE_ALL

    }

    /**
     * SGPayState,SG支付状态,应用OP
     */
    public enum SGUPayState
    {
        /// <summary>
        /// PAYSTATE_ORDERSUCCEEDED (6) comes before PAYSTATE_DLVINGORDER (7), so a numeric
        /// comparison treats delivery as later than success.
        /// </summary>
        PAYSTATE_ERROR = -1,


        // 支付初始
        PAYSTATE_IDLE = 0,


        // 获取订单中
        PAYSTATE_GETTINGORDER,


        // 获取订单完成
        PAYSTATE_GOTORDER,


        // 正在支付
        PAYSTATE_PAYING,


        // 客户端支付完成
        PAYSTATE_PAID,


        // 获取订单状态中
        PAYSTATE_GETTINGORDERSTATE,


        // 所有阶段支付完毕,支付成功
        PAYSTATE_ORDERSUCCEEDED,


        // 订单发货中
        PAYSTATE_DLVINGORDER,

        /// 所有支付状态
        PAYSTATE_ALL
    }

    /**
     * SGUStateType,SG通用状态类型
     */
    public enum SGUStateType
    {
        /// <summary>
        /// These three explicit values select which of the user, job or pay enums a state number
        /// belongs to. The same integer means a different state under each.
        /// </summary>
        STATE_TYPE_USR = 0,
        STATE_TYPE_JOB = 1,
        STATE_TYPE_PAY = 2,
        STATE_TYPE_ALL
    }

    /*
     * SGUResult,SG结果类型
     * 
     */
    public enum SGUResult
    {
        /// <summary>
        /// Values are explicit from 0 to 11, so RESULT_ALL is 12, and only RESULT_OK is 0.
        /// </summary>
        RESULT_OK = 0,
        RESULT_NO_NEED = 1,
        RESULT_FAIL = 2,
        RESULT_CANCELLED = 3,
        RESULT_ASYNC = 4,
        RESULT_ITEM_BEGIN = 5,
        RESULT_ITEM = 6,
        RESULT_ITEM_END = 7,
        RESULT_FUNC_REQUEST = 8,
        FAILED_TO_TELL_LOGOUT = 9,
        PAY_UPDATE_CONFIRM = 10,
        NO_MORE_DATA = 11,
        RESULT_ALL
    }

    /*
     * SGUStateChangeReason,SG状态变更原因
     * 
     */
    public enum SGUStateChangeReason
    {
        STATE_CHANGE_REASON_NONE,


        // 操作
        STATE_CHANGE_REASON_OP,


        // 操作成功
        STATE_CHANGE_REASON_OP_SUCCESS,


        // 操作失败
        STATE_CHANGE_REASON_OP_FAILURE,


        // 操作被取消
        STATE_CHANGE_REASON_OP_CANCELED,

        STATE_CHANGE_REASON_ALL
    }
}
