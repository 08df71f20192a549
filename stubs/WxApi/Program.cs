// Stand-in for WeChat's mini-program API, a sign-in service that can't be had here. It serves on
// 127.0.0.1 (port from the first argument, 8090 by default) the two calls that
// OKPlatform.Common.WxAppDecrypt makes, and computes each answer from its input:
//   GET /sns/jscode2session?appid&secret&js_code -> {openid, session_key, unionid}
//     openid      = js_code up to its first '.', so "alice" and "alice.2" are one user
//     session_key = Base64 of MD5(UTF-8 bytes of the whole js_code): 16 bytes, the AES-128 key with
//                   which a client encrypts user data (CBC, PKCS#7) and signs rawData (SHA-1 of
//                   rawData + session_key) as WeChat would
//     unionid     = "union-" + openid
//   GET /sns/oauth2/access_token?appid&secret&code -> {access_token, expires_in, openid}
//     access_token = hex of SHA-1(UTF-8 bytes of appid + code)
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

class Program
{
    static void Main(string[] args)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + (args.Length > 0 ? args[0] : "8090") + "/");
        listener.Start();
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            var query = context.Request.QueryString;
            object answer = null;
            switch (context.Request.Url.AbsolutePath)
            {
                case "/sns/jscode2session":
                    string code = query["js_code"] ?? string.Empty;
                    string openid = code.Split('.')[0];
                    answer = new { openid, session_key = Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(code))), unionid = "union-" + openid };
                    break;
                case "/sns/oauth2/access_token":
                    byte[] hash = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(query["appid"] + query["code"]));
                    answer = new { access_token = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant(), expires_in = 7200, openid = (query["code"] ?? string.Empty).Split('.')[0] };
                    break;
            }
            byte[] body = Encoding.UTF8.GetBytes(answer == null ? "{\"errcode\":404,\"errmsg\":\"not found\"}" : JsonConvert.SerializeObject(answer));
            context.Response.StatusCode = answer == null ? 404 : 200;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
