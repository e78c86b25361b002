namespace FeedbackCommon.HelpersInternal
{
    /// <summary>
    /// Category names for usage statistics events; the values are sent as they stand, so renaming
    /// one splits its data from earlier records.
    /// </summary>
    class GAConst
    {
        #region CateGripOn

        /// <summary>
        /// 购买功能中文简体（包年、终身）的埋点统计
        /// </summary>
        public const string CATE_BuyFunction_CN = "BuyFunction_CN";

        /// <summary>
        /// 登录弹窗的统计
        /// </summary>
        public const string CATE_LoginDialog = "LoginDialog";

        /// <summary>
        /// 登录校验统计
        /// </summary>
        public const string CATE_LoginCheck = "LoginCheck";

        /// <summary>
        /// 客服中心窗口的统计
        /// </summary>
        public const string CATE_AccountCenterDialog = "AccountCenterDialog";


        /// <summary>
        /// “账号信息”页码的统计
        /// </summary>
        public const string CATE_PageOfAccountInfo = "PageOfAccountInfo";

        /// <summary>
        /// “授权权益”页码的统计
        /// </summary>
        public const string CATE_PageOfProductPermission = "PageOfProductPermission";


        /// <summary>
        /// “订单记录”页码的统计
        /// </summary>
        public const string CATE_PageOfOrders = "PageOfOrders";


        /// <summary>
        /// 设备新接入统计
        /// </summary>
        public const string CATE_NewDeviceAccess = "NewDeviceAccess";

        /// <summary>
        /// “设备超限”提示框的统计
        /// </summary>
        public const string CATE_DialogOfDeviceLimited = "DialogOfDeviceLimited";

        /// <summary>
        /// “登录失效”提示框的统计
        /// </summary>
        public const string CATE_DialogOfLoginExpired = "DialogOfLoginExpired";

        /// <summary>
        /// “其他异常”提示框的统计
        /// </summary>
        public const string CATE_DialogOfOtherError = "DialogOfOtherError";

        /// <summary>
        /// 调试相关
        /// </summary>
        public const string CATE_Development = "Development";

        #endregion
    }
}
