/*
 * Wraps the account endpoints: registration, login and logout, verification codes, password
 * changes, profile updates, and the WeChat login and account-binding flow. Requests are plain
 * string dictionaries sent through ApiBase's Get and Post, or through WeChatApiGet and
 * WeChatApiPost. Login and GetWeChatUserInfo write the static CurrentUserID and Session on
 * success, and Logout clears both; no other method here changes that shared state. The WeChat-side
 * calls rewrite server error codes into local negative codes before returning.
 */
using System;
using System.Collections.Generic;
using norlenex.Util;
using Norlenex.WebApi.Model;

namespace Norlenex.WebApi
{
    public class UserApi : ApiBase
    {
        #region 更改密匙
        /// <summary>
        /// RSA public key in .NET XML form, used only by GetWeChatLoginUrl to encrypt the signed
        /// value.
        /// </summary>
        private static readonly string PublicKeyXml = @"<RSAKeyValue><Modulus>xMZkB+F8CQnwU2vQRTd3Cjnt2ODG1zrNDoNGGNUxkXdAVQtgMGRlSP8Y7IlNRpVwLrMiLoiH4YtXDRqzvkafLBvwt6hYRc3UqBo6BfZHacsxx/YXMPGqO9x+3xj9qf8B9RGzMMn8I5UprP8Nv3X4oxpD7uugRZpJwiO+slJYuls=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// Prefix that GetWeChatLoginUrl joins with a timestamp before encrypting.
        /// </summary>
        private static readonly string SignString = "<SIGN_STRING>";
        #endregion

        public static Response<UserInfo> Regist(string mobile, string password, string verifyCode, int region, ClientType clientType = ClientType.PC)
        {
            var parameters = new Dictionary<string, string>();

            parameters["mobile"] = mobile;
            parameters["verification_code"] = verifyCode;
            parameters["password"] = password;
            // On an int-based enum, GetHashCode returns the numeric value, giving the same text as
            // the int cast used in GetWeChatUserInfo.
            parameters["client_type"] = clientType.GetHashCode().ToString();
            parameters["regions"] = region.ToString();

            return Post<UserInfo>(Actions.Regist, parameters);
        }

        public static Response<UserInfo> Login(string mobile, string password, int region, ClientType clientType = ClientType.PC)
        {
            var parameters = new Dictionary<string, string>();

            parameters["mobile"] = mobile;
            parameters["password"] = password;
            parameters["client_type"] = clientType.GetHashCode().ToString();
            parameters["regions"] = region.ToString();
            // Like Regist, login is sent as a POST, but only login stores session state.
            var response = Post<UserInfo>(Actions.Login, parameters);

            // A successful response is expected to carry Data; its user_id and session become the
            // shared login state.
            if (response.IsSuccess)
            {
                CurrentUserID = response.Data.user_id;
                Session = response.Data.session;
            }

            return response;
        }

        public static Response Logout()
        {
            // Local state is cleared before the request, so the client counts as logged out even
            // if the Logout call fails.
            Session = string.Empty;
            CurrentUserID = string.Empty;

            return Get(Actions.Logout);
        }
        #region 微信登录
        public static Response<string> GetWeChatLoginUrl(string state)
        {
            // Uses local time, and the format has m rather than mm, so minutes are not
            // zero-padded: 09:05:07 is written as 09:5:07.
            var signValue = SignString + "&" + DateTime.Now.ToString("yyyy-MM-dd HH:m:ss");
            string signStr = RSAUtil.Encrypt(PublicKeyXml, signValue);
            var parameters = new Dictionary<string, string>();
            parameters["state"] = state;
            parameters["signStr"] = signStr;
            return WeChatApiPost<string>(Actions.GetWeChatLoginUrl, parameters);
        }

        public static Response<UserInfo> GetWeChatUserInfo(string state, int clientType = (int)ClientType.PC)
        {
            var parameters = new Dictionary<string, string>();

            parameters["state"] = state;
            parameters["client_type"] = clientType.ToString();
            Response<UserInfo> response = WeChatApiGet<UserInfo>(Actions.GetWeChatUserInfo, parameters);

            // Same session handling as Login.
            if (response.IsSuccess)
            {
                CurrentUserID = response.Data.user_id;
                Session = response.Data.session;
            }
            else
            {
                // Only failed responses are rewritten: 32 becomes -15, 31 becomes -200001, and
                // anything above 32, such as 40, becomes -200000. Codes below 31, like 5, pass
                // through unchanged.
                if (response.Code == 32)
                {
                    response.Code = -15;
                }
                else if (response.Code == 31)
                {
                    response.Code = -200001;
                }
                else if (response.Code > 32)
                {
                    response.Code = -200000; //服务器异常
                }

                return response;
            }

            return response;
        }

        /// <summary>
        /// Region is a string here, unlike the int region of Regist and Login, and the request goes
        /// through WeChatApiGet.
        /// </summary>
        public static Response IsAccountExisted(string region, string account)
        {
            var parameters = new Dictionary<string, string>();

            parameters["regions"] = region;
            parameters["userName"] = account;

            return WeChatApiGet(Actions.UserPhoneVerify, parameters);
        }

        public static Response BindWeChatAccountByPassword(string state, string region, string userAccount, string password)
        {
            var parameters = new Dictionary<string, string>();

            parameters["state"] = state;
            parameters["regions"] = region;
            parameters["userName"] = userAccount;
            parameters["password"] = password;
            var response = WeChatApiPost(Actions.BindUserAcountByPassword, parameters);
            // Rewritten regardless of IsSuccess: 32 becomes -15, 31 becomes -200001, and every
            // other positive code, such as 5 or 40, becomes -200000. This is broader than the
            // above-32 rule in GetWeChatUserInfo; zero and negative codes pass through.
            if (response.Code == 32)
            {
                response.Code = -15;
            }
            else if (response.Code == 31)
            {
                response.Code = -200001;
            }
            else if (response.Code > 0)
            {
                response.Code = -200000; //服务器异常
            }
            return response;
        }

        public static Response BindWeChatAccountByVerifyCode(string state, string region, string userAccount, string verifyCode)
        {
            var parameters = new Dictionary<string, string>();

            parameters["state"] = state;
            parameters["regions"] = region;
            parameters["userName"] = userAccount;
            parameters["verifyCode"] = verifyCode;
            Response response = WeChatApiPost(Actions.BindUserAcountByVerifyCode, parameters);
            // Same code rewriting as BindWeChatAccountByPassword.
            if (response.Code == 32)
            {
                response.Code = -15;
            }
            else if (response.Code == 31)
            {
                response.Code = -200001;
            }
            else if (response.Code > 0)
            {
                response.Code = -200000; //服务器异常
            }
            return response;
        }
        #endregion
        public static Response SendVerifyCode(string mobile, VerifyCodeType type, int region)
        {
            var parameters = new Dictionary<string, string>();

            parameters["mobile"] = mobile;
            // The verification code type is sent as the enum's numeric value.
            parameters["type"] = ((int)type).ToString();
            parameters["regions"] = region.ToString();

            return Get(Actions.SendVerifyCode, parameters);
        }

        public static Response CheckVerifyCode(string account, string verifyCode, int region)
        {
            var parameters = new Dictionary<string, string>();

            // The account is sent under the mobile key.
            parameters["mobile"] = account;
            parameters["verification_code"] = verifyCode;
            parameters["regions"] = region.ToString();

            return Get(Actions.CheckVerifyCode, parameters);
        }

        public static Response ResetPassword(string oldPassword, string newPassword)
        {
            var parameters = new Dictionary<string, string>();

            parameters["password"] = oldPassword;
            // The new password fills both confirmation fields, so the two always match.
            parameters["new_password1"] = newPassword;
            parameters["new_password2"] = newPassword;

            return Post(Actions.ResetPassword, parameters);
        }

        public static Response FindPassword(string account, string newPassword)
        {
            var parameters = new Dictionary<string, string>();

            parameters["mobile"] = account;
            // Same double fill as ResetPassword, but keyed by mobile and with no old password.
            parameters["new_password1"] = newPassword;
            parameters["new_password2"] = newPassword;

            return Post(Actions.FindPassword, parameters);
        }

        public static Response<StorageData> GetStorage()
        {
            var parameters = new Dictionary<string, string>();
            // Posts an empty parameter set and returns the template limit and usage as
            // StorageData.
            return Post<StorageData>(Actions.GetStorage, parameters);
        }

        public static Response UpdateUserHeadImg(string headImgCloudUrl)
        {
            var parameters = new Dictionary<string, string>();
            // UpdateUserHeadImg and UpdateUserNickName share the UserInfoUpdate action, each
            // sending only its own field.
            parameters["head_img_url"] = headImgCloudUrl;

            return Post(Actions.UserInfoUpdate, parameters);
        }

        public static Response UpdateUserNickName(string nickName)
        {
            var parameters = new Dictionary<string, string>();
            parameters["nick_name"] = nickName;

            return Post(Actions.UserInfoUpdate, parameters);
        }
        public static Response<UserAdditionInfoData> GetUserAdditionInfo()
        {
            var parameters = new Dictionary<string, string>();
            // Posts an empty parameter set and returns the profile as UserAdditionInfoData.
            return Post<UserAdditionInfoData>(Actions.GetUserAdditionInfo, parameters);
        }

        public static Response UpdateUserAddress(string address)
        {
            var parameters = new Dictionary<string, string>();

            parameters["address"] = address;

            return Post(Actions.UserAddressUpdate, parameters);
        }

        public static Response UpdateUserCompanyName(string companyName)
        {
            var parameters = new Dictionary<string, string>();

            parameters["companyName"] = companyName;

            return Post(Actions.UserCompanyNameUpdate, parameters);
        }

        public static Response UpdateUserIndustry(string industryid)
        {
            var parameters = new Dictionary<string, string>();
            
            parameters["industry"] = industryid;

            return Post(Actions.UserIndustryUpdate, parameters);
        }

        public static Response MobileNew(string mobile, int region, string verifyCode)
        {
            var parameters = new Dictionary<string, string>();
            
            parameters["mobile"] = mobile;
            parameters["regions"] = region.ToString();
            parameters["verification_code"] = verifyCode;
            // Mobile, region and verification code travel together in one POST.
            return Post(Actions.MobileNew, parameters);
        }

    }
}
