/*
 * Exchanges a mini-program login code at the WxApiUrl service for an openid and session key, or
 * for an access token, and deserializes the JSON reply. The session key from that exchange is then
 * used twice. ValidateUserInfo hashes rawData plus the key and compares the result with the
 * client's signature. The decrypt methods use the Base64-decoded key and IV to AES-decrypt the
 * client's payload into user or phone JSON. Callers must get the session key first, because
 * validation and decryption both depend on it.
 */
using System;
using System.Configuration;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using OKPlatform.Domain.Entity;

namespace OKPlatform.Common
{
    /// <summary>
    /// 微信小程序接口：换取 session_key、校验用户数据签名、解密用户数据
    /// 接口地址取 Web.config 的 WxApiUrl
    /// </summary>
    public class WxAppDecrypt
    {
        private static readonly string ApiUrl = ConfigurationManager.AppSettings["WxApiUrl"];
        private readonly string appId;
        private readonly string appSecret;

        public WxAppDecrypt(string appId, string appSecret)
        {
            this.appId = appId;
            this.appSecret = appSecret;
        }

        public WxOpenIdAndSessionKey GetOpenIdAndSessionKeyObj(string code)
        {
            // Get fills {0}, {1} and {2} with the escaped appId, secret and code.
            return Get<WxOpenIdAndSessionKey>("/sns/jscode2session?appid={0}&secret={1}&js_code={2}&grant_type=authorization_code", code);
        }

        public WxAccessToken GetAccessToken(string code)
        {
            return Get<WxAccessToken>("/sns/oauth2/access_token?appid={0}&secret={1}&code={2}&grant_type=authorization_code", code);
        }

        /// <summary>
        /// signature = sha1(rawData + session_key)
        /// </summary>
        public bool ValidateUserInfo(WxLoginUserInfo loginInfo, WxOpenIdAndSessionKey sessionKey)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                // The hash covers the UTF-8 bytes of the concatenation. For example, rawData "{}"
                // with key "k" hashes the three characters "{}k".
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(loginInfo.rawData + sessionKey.session_key));
                // BitConverter yields upper-case pairs such as "0A-1F". Removing the dashes and
                // comparing case-insensitively lets a lower-case hex signature match as well, and
                // a null signature gives false.
                return BitConverter.ToString(hash).Replace("-", "").Equals(loginInfo.signature, StringComparison.OrdinalIgnoreCase);
            }
        }

        public UserInfo DecryptGetUserInfo(string encryptedData, string iv, string sessionKey)
        {
            // Decryption errors, such as bad Base64 or a wrong key that leaves bad padding,
            // surface as exceptions rather than as a null result.
            return JsonConvert.DeserializeObject<UserInfo>(Decrypt(encryptedData, iv, sessionKey));
        }

        public UserPhoneInfo DecryptGetUserPhoneInfo(string encryptedData, string iv, string sessionKey)
        {
            return JsonConvert.DeserializeObject<UserPhoneInfo>(Decrypt(encryptedData, iv, sessionKey));
        }

        // AES-128-CBC，PKCS#7，密钥与向量为 Base64 解码后的 session_key 与 iv
        private static string Decrypt(string encryptedData, string iv, string sessionKey)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                // A session key that decodes to 16 bytes selects AES-128. Other valid AES key
                // lengths also work, and any other length throws.
                aes.Key = Convert.FromBase64String(sessionKey);
                aes.IV = Convert.FromBase64String(iv);
                byte[] data = Convert.FromBase64String(encryptedData);
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // The decrypted bytes must be UTF-8 JSON for the deserializers above.
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
                }
            }
        }

        private T Get<T>(string path, string code)
        {
            // Every query value is URL-escaped, and a null code becomes an empty value.
            string url = ApiUrl + string.Format(path, Uri.EscapeDataString(appId), Uri.EscapeDataString(appSecret), Uri.EscapeDataString(code ?? string.Empty));
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // This is a blocking GET. WebClient throws WebException on a non-success status,
                // while an error JSON sent with status 200 deserializes into T with empty fields.
                return JsonConvert.DeserializeObject<T>(client.DownloadString(url));
            }
        }
    }
}
