namespace Norlenex.WebApi
{
    /// <summary>
    /// 定义与server端交互的动作
    /// </summary>
    public class Actions
    {
        /// <summary>
        /// 登录
        /// </summary>
        public static readonly string Login = "username.login";

        /// <summary>
        /// 退出登录
        /// </summary>
        public static readonly string Logout = "user.logout";

        /// <summary>
        /// 获取我的模版列表
        /// </summary>
        public static readonly string GetTemplateList = "templateTube.get";

        /// <summary>
        /// 添加模版
        /// </summary>
        public static readonly string AddTemplate = "templateTube.upload";

        /// <summary>
        /// 更新模版
        /// </summary>
        public static readonly string UpdateTemplate = "templateTube.upload";

        /// <summary>
        /// 删除模版
        /// </summary>
        public static readonly string DeleteTemplate = "template.delete";

        /// <summary>
        /// 获取模版分类列表
        /// </summary>
        public static readonly string GetTemplateClassificationList = "template.classification.get";

        /// <summary>
        /// 发送验证码
        /// </summary>
        public static readonly string SendVerifyCode = "code.send";

        /// <summary>
        /// 注册
        /// </summary>
        public static readonly string Regist = "user.register";

        /// <summary>
        /// 添加重置密码
        /// </summary>
        public static readonly string ResetPassword = "password.reset";

        ///<summary>
        ///校验验证码合法性
        ///</summary>
        public static readonly string CheckVerifyCode = "mobile.check";

        /// <summary>
        /// 找回密码
        /// </summary>
        public static readonly string FindPassword = "password.find";

        ///<summary>
        ///获取我的logo分类列表
        ///</summary>
        public static readonly string GetLogoClassificationList = "logo.classification.get";

        /// <summary>
        /// 获取我的Logo列表
        /// </summary>
        public static readonly string GetLogoList = "logo.get";

        /// <summary>
        /// 添加logo
        /// </summary>
        public static readonly string AddLogo = "logo.upload";

        /// <summary>
        /// 更改logo
        /// </summary>
        public static readonly string UpdateLogo = "logo.upload";

        /// <summary>
        /// 删除Logo
        /// </summary>
        public static readonly string DeleteLogo = "logo.delete";

        /// <summary>
        /// 获取首页轮播广告图
        /// </summary>
        public static readonly string GetBannerList = "poster.get";

        /// <summary>
        /// 获取PC首页轮播广告图
        /// </summary>
        public static readonly string GetPCBannerList = "posterPC.get";

        /// <summary>
        /// 获取微信登录URL
        /// </summary>
        public static readonly string GetWeChatLoginUrl = "wxpc/getPcLoginUrl";

        /// <summary>
        /// 获取微信登录用户信息
        /// </summary>
        public static readonly string GetWeChatUserInfo = "wxpc/getUserInfo";

        /// <summary>
        /// 密码绑定
        /// </summary>
        public static readonly string BindUserAcountByPassword = "wxpc/buildUserByState";

        /// <summary>
        /// 验证码绑定
        /// </summary>
        public static readonly string BindUserAcountByVerifyCode = "wxpc/buildUserByStateAndCode";

        /// <summary>
        /// The WeChat actions use the path form "wxpc/..." because they are appended to
        /// WeChatApiUrl. The dotted names are sent as the "method" query value instead.
        /// </summary>
        public static readonly string UserPhoneVerify = "wxpc/userPhoneVerify";

        /// <summary>
        /// 获取打印机型号
        /// </summary>
        public static readonly string GetPrinterInfos = "machine.get";

        /// <summary>
        /// 获取存储信息
        /// </summary>
        public static readonly string GetStorage = "storage.get";

        /// <summary>
        /// 完善用户信息
        /// </summary>
        public static readonly string UserInfoUpdate = "user.info.update";

        /// <summary>
        /// 获取行业及地区信息
        /// </summary>
        public static readonly string GetUserAdditionInfo = "userAdditionInfo.get";

        /// <summary>
        /// 更改用户地区信息
        /// </summary>
        public static readonly string UserAddressUpdate = "userAddress.update";

        /// <summary>
        /// 更改用户公司名称
        /// </summary>
        public static readonly string UserCompanyNameUpdate = "userCompanyName.update";

        /// <summary>
        /// 更改用户行业信息
        /// </summary>
        public static readonly string UserIndustryUpdate = "userIndustry.update";

        /// <summary>
        /// 获取用户完善信息的行业列表
        /// </summary>
        public static readonly string GetUserAdditionIndustry = "userAdditionIndustry.get";

        /// <summary>
        /// 反馈提交
        /// </summary>
        public static readonly string FeedbackUpload = "feedback.upload";

        /// <summary>
        /// 重置手机号码
        /// </summary>
        public static readonly string MobileNew = "mobile.new";

        /// <summary>
        /// 边框分类及边框列表
        /// </summary>
        public static readonly string GetBorderList = "frame.classificationAndFrame.get";

        /// <summary>
        /// 符号分类及符号列表
        /// </summary>
        public static readonly string GetSymbolList = "symbol.classificationAndSymbol.get";

        /// <summary>
        /// 获取耗材型号规格信息列表  PC客户端RFID模块 v3.2.0
        /// </summary>
        public static readonly string GetTubeTemplateTubeConsumablesSpec = "tubeTemplate.TubeConsumablesSpec.get";

        /// <summary>
        /// 增加用户模版文件夹
        /// </summary>
        public static readonly string AddTemplateFolder = "templateFolder.upload";

        /// <summary>
        /// 获取用户模版文件列表/模版文件夹
        /// </summary>
        public static readonly string GetTemplateFolderList = "templateFolder.list";

        /// <summary>
        /// 更改用户模版文件夹
        /// </summary>
        public static readonly string UpdateTemplateFolder = "templateFolder.update";

        /// <summary>
        /// 删除用户模版文件夹
        /// </summary>
        public static readonly string DeleteTemplateFolder = "templateFolder.delete";

        /// <summary>
        /// 移动用户模版文件
        /// </summary>
        public static readonly string MoveTemplateFolder = "templateFolder.move";

    }
}
