namespace RENNOTIA
{
    /// <summary>
    /// SGU回调接口.
    /// 接收所有来自SGU的异步回调消息
    /// </summary> 
    public interface SGUCallbackEntity
    {
        /// <summary>
        /// 回调调试信息.
        /// </summary>
        /// <param name="info">调试信息</param>
        void OnDebugInfo(string info);

        /// <summary>
        /// 回调SGU状态.
        /// 定义:USR/JOB/PAY等状态
        /// </summary>
        /// <param name="state">状态</param>
        void OnState(SGUState state);

        /// <summary>
        /// 回调订单状态.
        /// </summary>
        /// <param name="resultCode">结果代码</param>
        /// <param name="order_state">状态</param>
        void OnOrderState(SGUResult resultCode, SGUOrderState order_state);

        /// <summary>
        /// 回调初始化.
        /// </summary>
        /// <param name="resultCode">结果代码</param>
        void OnInit(SGUResult resultCode);

        /// <summary>
        /// 回调登录.
        /// </summary>
        /// <param name="resultCode">结果代码</param>
        /// <param name="account">帐号信息</param>
        void OnLogin(SGUResult resultCode, SGUAccount account);

        /// <summary>
        /// 回调登出.
        /// </summary>
        /// <param name="resultCode">结果代码</param>
        void OnLogout(SGUResult resultCode);

        /// <summary>
        /// 回调个人信息.
        /// </summary>
        /// <param name="resultCode">结果代码</param>
        /// <param name="details">个人信息</param>
        void OnPlayerDetails(SGUResult resultCode, SGUPlayerDetails details);

        /// <summary>
        /// 回调产品信息
        /// </summary>
        /// <param name="resultCode">结果代码</param>
        /// <param name="product">产品信息</param>
        void OnProduct(SGUResult resultCode, SGUProduct product);

        /// <summary>
        /// 回调支付
        /// </summary>
        /// <param name="resultCode">结果代码</param>
        void OnPay(SGUResult resultCode);

        /// <summary>
        /// 回调宝藏列表
        /// </summary>
        /// <param name="resultCode">结果代码</param>
        /// <param name="treasure">宝藏列表</param>
        void OnTreasureList(SGUResult resultCode, SGUTreasure treasure);

        /// <summary>
        /// 回调远程日志记录
        /// </summary>
        /// <param name="resultCode">结果代码</param>
        void OnRemoteLog(SGUResult resultCode);

        /// <summary>
        /// 回调远程日志键值
        /// </summary>
        /// <param name="resultCode">结果代码</param>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        /// <param name="msg">消息</param>
        void OnRemoteLogValue(SGUResult resultCode, string key, int value, string msg);

        /// <summary>
        /// 回调进入游戏
        /// </summary>
        /// <param name="resultCode">结果代码</param>
        void OnStartGame(SGUResult resultCode);

        /// <summary>
        /// 回调离开游戏
        /// </summary>
        /// <param name="resultCode">结果代码</param>
        void OnStopGame(SGUResult resultCode);

        /// <summary>
        /// 回调扩展接口
        /// </summary>
        /// <param name="resultCode">结果代码</param>
        /// <param name="result">结果信息</param>
        void OnExtMethod(SGUResult resultCode, SGUExtMethodResult result);

        /// <summary>
        /// 退出游戏确认被取消
        /// </summary>
        void OnExitCancelled();

        /// <summary>
        /// 回调截图分享结果
        /// </summary>
        /// <param name="resultCode">结果代码</param>
        /// <param name="path">截取屏幕结果路径</param>
        void OnShareScreen(SGUResult resultCode, string path);

        /// <summary>
        /// 回调商业功能
        /// </summary>
        /// <param name="resultCode">结果代码</param>
        /// <param name="func">功能类型</param>
        /// <param name="id">功能ID</param>
        /// <param name="arg">额外字符串参数</param>
        void OnFuncRequest(SGUResult resultCode, string func, string id, string arg);
    };
}
