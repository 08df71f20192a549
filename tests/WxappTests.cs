/*
 * Drives registration, login, profile update, token check, mobile binding and user detail through
 * Site. Each test fetches the session key for its code from the WxApiUrl service. It AES-encrypts
 * payloads under that key, signs rawData with SHA-1, posts the form, and then checks the envelope
 * and the okmall_user row. Each test uses its own code. The service takes the part of a code
 * before a dot as the openid, so "rekey.2" reaches the same user as "rekey" but with a different
 * session key.
 */
using System;
using System.Configuration;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace OKPlatform.Tests
{
    // The test acts as the mini-program: it encrypts and signs with the session key that WeChat's API
    // (the stand-in in stubs/WxApi) gives for its code.
    public class WxappTests
    {
        /// <summary>
        /// Makes the same jscode2session exchange that WxAppDecrypt performs, but sends only
        /// js_code.
        /// </summary>
        static string SessionKey(string code)
        {
            using (WebClient client = new WebClient())
            {
                return (string)JObject.Parse(client.DownloadString(ConfigurationManager.AppSettings["WxApiUrl"] + "/sns/jscode2session?js_code=" + code))["session_key"];
            }
        }

        static string Encrypt(string sessionKey, object data, out string iv)
        {
            // Aes.Create defaults to CBC with PKCS#7, which the site's Decrypt sets explicitly. A
            // fresh random IV is generated and returned as Base64 through iv.
            using (Aes aes = Aes.Create())
            {
                // The service's key is Base64 of a 16-byte MD5 hash, so this is AES-128.
                aes.Key = Convert.FromBase64String(sessionKey);
                iv = Convert.ToBase64String(aes.IV);
                byte[] plain = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data));
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// Builds a register or update form. rawData is JSON without unionId, while the encrypted
        /// payload adds unionId "union-" plus the code. The signature is the hex SHA-1 of rawData
        /// plus the Base64 session key, unless a signature is passed in to force a mismatch.
        /// </summary>
        static object UserForm(string code, string nickName, string signature = null)
        {
            string key = SessionKey(code);
            string rawData = JsonConvert.SerializeObject(new { nickName, gender = 1, avatarUrl = "a.png" });
            string encryptedData = Encrypt(key, new { nickName, gender = 1, avatarUrl = "a.png", unionId = "union-" + code }, out string iv);
            using (SHA1 sha1 = SHA1.Create())
            {
                // Lower-case hex still matches the site's upper-case hash, because
                // ValidateUserInfo compares without regard to case.
                signature = signature ?? BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(rawData + key))).Replace("-", "").ToLowerInvariant();
            }
            return new { code, encryptedData, iv, rawData, signature };
        }

        static JObject Register(string code, string nickName = "Ann") => Site.Post("api/user/wxapp/register/complex", UserForm(code, nickName));

        /// <summary>
        /// Type 2 is the login kind that succeeds here; Type 1 answers login fail in the rekey
        /// test.
        /// </summary>
        static JObject Login(string code) => Site.Post("api/user/wxapp/login", new { Type = 2, Code = code });

        /// <summary>
        /// Registers, then logs in, and returns the token from the login answer.
        /// </summary>
        static string RegisteredToken(string code)
        {
            Register(code);
            return (string)Login(code)["data"]["token"];
        }

        [Fact]
        public void RegisterAddsTheUserOnceWhenSigned()
        {
            // A bad signature is refused, and no user row is created.
            Assert.Equal("Illegal User Information", (string)Site.Post("api/user/wxapp/register/complex", UserForm("reg", "Ann", "bad"))["msg"]);
            Assert.Equal(0L, Site.Sql("select count(*) from okmall_user where wechat_open_id='reg'"));

            // The first valid registration adds the user to store 1, and a second registration
            // with the same code answers Register fail.
            Assert.Equal("Register successful", (string)Register("reg")["msg"]);
            Assert.Equal("Ann", Site.Sql("select nickname from okmall_user where wechat_open_id='reg' and store_id=1"));
            Assert.Equal("Register fail", (string)Register("reg")["msg"]);
        }

        [Fact]
        public void LoginKeepsItsTokenUntilItExpires()
        {
            string token = RegisteredToken("login");

            Assert.Equal(98, token.Length);
            // A repeated login returns the same token.
            Assert.Equal(token, (string)Login("login")["data"]["token"]);
            // Backdating login_time by 7201 seconds makes the next login issue a different token.
            Site.Sql("update okmall_user_auth_login set login_time = now() - interval 7201 second where token=@p0", token);
            Assert.NotEqual(token, (string)Login("login")["data"]["token"]);
        }

        [Fact]
        public void LoginWithANewSessionKeyNeedsUpdateAndAnUnknownUserIsUnbound()
        {
            Register("rekey");

            // rekey.2 is the same user with a new session key. Login answers code 5 (NEED_UPDATE)
            // and stores the new key in auth_key.
            Assert.Equal(5, (int)Login("rekey.2")["code"]);
            Assert.Equal(SessionKey("rekey.2"), Site.Sql("select auth_key from okmall_user where wechat_open_id='rekey'"));
            // A code with no registered user answers 6 (UNBIND_USER), and Type 1 answers a failure
            // message.
            Assert.Equal(6, (int)Login("nobody")["code"]);
            Assert.Equal("login fail", (string)Site.Post("api/user/wxapp/login", new { Type = 1, Code = "rekey" })["msg"]);
        }

        [Fact]
        public void UpdateWritesTheChangedNickname()
        {
            Register("update");

            // A trailing backslash in the nickname must survive the JSON and SQL round trip
            // unchanged.
            Assert.Equal("Update successful", (string)Site.Post("api/user/wxapp/update", UserForm("update", "Ann\\"))["msg"]);
            Assert.Equal("Ann\\", Site.Sql("select nickname from okmall_user where wechat_open_id='update'"));
            // A bad signature is refused, and a code with no user answers UNBIND_USER.
            Assert.Equal("Illegal User Information", (string)Site.Post("api/user/wxapp/update", UserForm("update", "Anna", "bad"))["msg"]);
            Assert.Equal(6, (int)Site.Post("api/user/wxapp/update", UserForm("nobody", "Anna"))["code"]);
        }

        [Fact]
        public void CheckTokenNamesStoreAndUser()
        {
            string token = RegisteredToken("check");

            var data = Site.Get("api/user/check-token?token=" + token)["data"];
            // storeId and userId come back as strings, and userId must equal the id of the user's
            // row.
            Assert.Equal("1", (string)data["storeId"]);
            Assert.Equal(Site.Sql("select id from okmall_user where wechat_open_id='check'").ToString(), (string)data["userId"]);
            Assert.Equal("check fail", (string)Site.Get("api/user/check-token?token=unknown")["msg"]);
        }

        [Fact]
        public void BindMobileOnceAndNotWithoutBody()
        {
            string token = RegisteredToken("mobile");
            // The phone payload is encrypted under the session key of the code the user registered
            // with, and the form carries the login token.
            var form = new { token, encryptedData = Encrypt(SessionKey("mobile"), new { phoneNumber = "13800001111" }, out string iv), iv };

            // The first bind answers 0 and writes the number into bangding. Binding again answers
            // 7 (MOBILE_BIND), and a post with no body answers 3 (PARAM_EMPTY).
            Assert.Equal(0, (int)Site.Post("api/user/wxapp/bindMobile", form)["code"]);
            Assert.Equal("13800001111", Site.Sql("select bangding from okmall_user where wechat_open_id='mobile'"));
            Assert.Equal(7, (int)Site.Post("api/user/wxapp/bindMobile", form)["code"]);
            Assert.Equal(3, (int)Site.Post("api/user/wxapp/bindMobile")["code"]);
        }

        [Fact]
        public void DetailOfTheUserWithThatAccessToken()
        {
            Register("detail", "Dee");
            // Detail is looked up by the access_token stored on the user row at registration, not
            // by the login token.
            string accessToken = (string)Site.Sql("select access_token from okmall_user where wechat_open_id='detail'");

            Assert.Equal("Dee", (string)Site.Get("api/user/detail?token=" + accessToken)["data"]["NickName"]);
            Assert.Equal("get user info fail", (string)Site.Get("api/user/detail?token=unknown")["msg"]);
        }
    }
}
