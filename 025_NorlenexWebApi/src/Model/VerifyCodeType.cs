namespace Norlenex.WebApi.Model
{
	/// <summary>
	/// Purpose sent with a verification-code request; values start at 1, so 0 is not a valid
	/// purpose.
	/// </summary>
	public enum VerifyCodeType
	{
		Login = 1,
		Regist = 2,
		ResetPassword = 3,
		RemovePhoneNumber = 4,
		UpdatePhoneNumber = 5,
        /// <summary>
        /// 注销
        /// </summary>
        Cancellation = 6,
        /// <summary>
        /// Names the editor uses: finding a lost password, registering, moving to a new phone
        /// number share the codes above; binding a sign-in to an account has its own.
        /// </summary>
        FindPassword = ResetPassword,
        Registration = Regist,
        MobilePhone2New = UpdatePhoneNumber,
        Binding = 7,
	}

}
