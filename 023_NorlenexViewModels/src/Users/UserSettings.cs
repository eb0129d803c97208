/*
 * Holds user input limits as public constants, grouped as account and nickname, password,
 * verification code and personal settings.
 */
namespace Norlenex.ViewModels.Users
{
    public static class UserSettings
    {
        #region 账户和昵称
        /// <summary>
        /// Being const, these values are copied into calling assemblies at compile time, so
        /// changing one needs those callers rebuilt.
        /// </summary>
        public const int MaxAccountLength = 20;
        public const int MinAccountLength = 3;
        public const int MaxNickLength = 20;
        public const int MinNickLength = 1;
        #endregion
        #region 密码
        public const int MaxPasswordLength = 20;
        public const int MinPasswordLength = 6;
        #endregion
        #region 验证码
        public const int MaxVerifyCodeLength = 6;
        public const int MinVerifyCodeLength = 4;
        #endregion
        #region 个性化设置
        public const int MaxCompanyAddressLength = 200;
        public const int MinCompanyAddressLength = 1;
        public const int MaxCompanyNameLength = 200;
        public const int MinCompanyNameLength = 1;
        /// <summary>
        /// Head icon width and height are each capped at 300.
        /// </summary>
        public const int MaxHeadIconWidth = 300;
        public const int MaxHeadIconHeight = 300;
        #endregion
    }
}
