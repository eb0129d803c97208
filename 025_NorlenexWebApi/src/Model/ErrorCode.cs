namespace Norlenex.WebApi.Model
{
	/// <summary>
	/// Service result codes: zero is success and every failure is negative, so a code below zero
	/// marks an error.
	/// </summary>
	public enum ErrorCode
	{
		// params error
		InvalidArgument = -1,

		// success
		Success = 0,

		// common error
		ServerError = -2,
		/// <summary>
		/// Common request failures share the small negative range -2 to -5 next to the argument
		/// error.
		/// </summary>
		SignError = -3,
		TimeError = -4,
		LanguageError = -5,

		/// <summary>
		/// Client-side network failures use -100000 and below, far from the codes the service
		/// itself returns.
		/// </summary>
		NetworkError = -100000,//网络错误
		TimeOut = -100001, //访问超时
		/// <summary>
		/// Client-side failures the editor reports itself: no connection, a network error, a
		/// request or operation that ran out of time, an unknown error, and new passwords that
		/// differ.
		/// </summary>
		ConnectFailed = -100002,
		NetWorkError = -100003,
		HttpTimeOut = -100004,
		REQUEST_TIMEOUT = -100005,
		Unknown_TimeOut = -100006,
		Unknow = -100007,
		PasswordNotSame = -100008,

		// account.login error
		LoginError = -6,
		/// <summary>
		/// Account and login failures run from -6 to -23 in steps of one.
		/// </summary>
		LoginFailed = -7,
		VerifyCodeExpired = -8, // 验证码过期
		ImageNoFound = -9, // when authcode return 404
		ExistedAccount = -10, // account is existed
		ExistedEmail = -11, // email is existed
		ExistedPhoneNumber = -12,// phone number is existed
		InvalidVerifyCode = -13, // verify code was error
		PrivateTemplateCountOutOfLimit = -14, // out the limit of private template count
		AccountNoExist = -15,//please use email or phone number to regist
		AccountLocked = -16, //the user account was locked
		AccountExpired = -17, //user account expired
		WrongPassword = -18, //user account password is wrong
		NoTheSamePassword = -19, //the new password and confirm new password texbox input text is no the same
		ExistedFile = -20,

		TheNewAndOldPasswordAreTheSame = -21, //reset password error.the new password and old password input text box input the same.
		NoFoundUser = -22, //when forgot password, input account but can not find user
		NoFoundTemplateID = -23, //provided template id this is not exist.

		//user file's important error code 
		TemplateConvertFailed = -24,
		FileAnalysisFailed = -25,
		FileInfoLose = -26,
		UploadFileFailed = -27,
		NecessaryArgumentLose = -28,
		UpdateTemplateFailed = -29,
		AddTemplateFailed = -30,
		NoFoundTemplate = -31,

		//微信登录
		EmptyWeChatID = -32,

		//删除用户操作，修改数据库出错
		InvalidDataOpreation = -33,
		DeviceTypeLose = -34,

		/// <summary>
		/// Codes -32 to -40 go on in sequence, so a new code in this run should take the next free
		/// value.
		/// </summary>
		InstallPackageLost = -35,
		//删除文件失败
		DeleteFileFailed = -36,

		//文件已删除，请从列表中删除该文件
		FileDeleted = -37,
		//字符串没有Emoji
		EmojiNoSupported = -38,
		/// <summary>
		/// Codes -401 to -409 form a separate block for verification-code and registration
		/// failures.
		/// </summary>
		NoPermission = -39,
		NoSupportedClientType = -40,

		#region 2.70 升级

		/// <summary>
		/// 无效的验证码类型
		/// </summary>
		InvalidVerifyType = -401,
		/// <summary>
		/// 地区缺失
		/// </summary>
		RegionLose = -402,
		/// <summary>
		/// 账号和验证码不能为空
		/// </summary>
        AccountAndVerifyCodeCoundNoEmpty = -403,
		/// <summary>
		/// 未注册帐号
		/// </summary>
        NoRegistedAccount = -404,
        /// <summary>
        /// 已注册账号
        /// </summary>
        RegistedAccount = -405,
        /// <summary>
        /// 无效的账户
        /// </summary>
        InvalidAccount = -406,
        /// <summary>
        /// 发送验证码过于频繁
        /// </summary>
        SendVerifyCodeTooFrequently = -407,
        /// <summary>
        /// 发送验证码失败
        /// </summary>
        SendVerifyCodeFailed = -408,
        /// <summary>
		/// 账号、密码和验证码不能为空
		/// </summary>
        AccountAndPasswordAndVerifyCodeCoundNoEmpty = -409,
		#endregion

		//微信登录失败
		WeChatLoginFailure = -200000,
		//微信登录凭证过期
		WeChatLoginTokenExpired = -200001,

		/// <summary>
		/// User profile field errors sit in their own range around -510000, apart from every other
		/// block.
		/// </summary>
		UserIdError = -510204,
		UserAddressError = -510305,
		UserCompanyNameError = -510306,
		UserIndustryNameError = -510307,
	}

	/// <summary>
	/// 微信状态码
	/// </summary>
	public static class WeChatLoginErrorCode
	{
		/// <summary>
		/// 未绑定用户
		/// </summary>
		public const int NoBindedAccount = 30;
	}
}
