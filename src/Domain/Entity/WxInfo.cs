/*
 * Shapes exchanged with WeChat: API replies carrying a session key or an access token, decrypted
 * user and phone payloads, and login forms posted by the client. Json.NET matches names
 * case-insensitively by default, so a payload key nickName still fills nickname.
 */
namespace OKPlatform.Domain.Entity
{
    /// <summary>
    /// 微信解密后的用户信息
    /// </summary>
    public class UserInfo
    {
        public string nickname { get; set; }
        public int gender { get; set; }
        public string unionId { get; set; }
        public string avatarUrl { get; set; }
    }

    public class WxLoginUserInfo
    {
        public string code { get; set; }
        public string encryptedData { get; set; }
        public string iv { get; set; }
        /// <summary>
        /// rawData is hashed exactly as received, so it must be the same string the client signed.
        /// </summary>
        public string rawData { get; set; }
        public string signature { get; set; }
    }

    public class WxappLoginInfo
    {
        public int Type { get; set; }
        public string Code { get; set; }
    }

    public class UserPhoneInfo
    {
        public string phoneNumber { get; set; }
    }

    public class WxOpenIdAndSessionKey
    {
        public string openid { get; set; }
        public string session_key { get; set; }
    }

    public class WxAccessToken
    {
        public string access_token { get; set; }
    }
}
