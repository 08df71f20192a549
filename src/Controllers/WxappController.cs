/*
 * Handles WeChat mini-program sign-up, login, profile update, token check and phone binding. Each
 * POST action takes the body as object and re-parses its ToString text with Json.NET into a
 * request type. It then uses WxAppDecrypt, built from GlobalConfig.AppId and AppSecret, either to
 * exchange the client's code for an openid and session key or to decrypt payloads. Login compares
 * that session key with the user's stored AuthKey, and issues or reuses an access token through
 * OkDBHandle. CheckToken and BindMobile look users up by that token, and BindMobile decrypts with
 * the stored AuthKey, so the key saved at the latest login is the one it relies on.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using OKPlatform.Common;
using OKPlatform.Domain;
using OKPlatform.Domain.Entity;
using System.Collections;
using System.Data;

namespace OKPlatform.Controllers
{
    public class WxappController : ApiController
    {
        /// <summary>
        /// user register
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Route("api/user/wxapp/register/complex")]
        [HttpPost]
        public string UserRegister(object value)
        {
            OKResponse okresponse = new OKResponse();
            {
                WxLoginUserInfo logInfo = JsonConvert.DeserializeObject<WxLoginUserInfo>(value.ToString());
                WxAppDecrypt wxAppDecrypt = new WxAppDecrypt(GlobalConfig.AppId, GlobalConfig.AppSecret);
                // The client's code is exchanged here for openid and session_key, and the same
                // code is passed to GetAccessToken further down.
                WxOpenIdAndSessionKey wxSessionKeyOpenId = wxAppDecrypt.GetOpenIdAndSessionKeyObj(logInfo.code);
                // If validation fails, the response is CONNECT_FAIL with the illegal-user message,
                // and neither decryption nor registration takes place.
                if (wxAppDecrypt.ValidateUserInfo(logInfo, wxSessionKeyOpenId))
                {
                    UserInfo result = wxAppDecrypt.DecryptGetUserInfo(logInfo.encryptedData, logInfo.iv, wxSessionKeyOpenId.session_key);
                    WxAccessToken wxToken = wxAppDecrypt.GetAccessToken(logInfo.code);
                    OkDBHandle okhandle = new OkDBHandle();
                    // RegisterUser receives the decrypted profile, the openid and session key, and
                    // the token object. Any positive return counts as registered.
                    if (okhandle.RegisterUser(result, wxSessionKeyOpenId, wxToken) > 0)
                    {
                        okresponse.code = RespneCode.success;
                        okresponse.count = 1;
                        okresponse.data = 1;
                        okresponse.msg = "Register successful";
                    }
                    else
                    {
                        okresponse.code = RespneCode.CONNECT_FAIL;
                        okresponse.count = 0;
                        okresponse.data = null;
                        okresponse.msg = "Register fail";
                    }
                }
                else
                {
                    okresponse.code = RespneCode.CONNECT_FAIL;
                    okresponse.count = 0;
                    okresponse.data = null;
                    okresponse.msg = "Illegal User Information";
                }
                return JsonConvert.SerializeObject(okresponse);
            }
        }

        /// <summary>
        /// user login
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Route("api/user/wxapp/login")]
        [HttpPost]
        public string Userlogin(object value)
        {
            OKResponse okresponse = new OKResponse();
            string wxToken = string.Empty;
            WxappLoginInfo wxloginForm = JsonConvert.DeserializeObject<WxappLoginInfo>(value.ToString());
            WxAppDecrypt wxAppDecrypt = new WxAppDecrypt(GlobalConfig.AppId, GlobalConfig.AppSecret);
            // Only Type 2 is handled. Any other value returns FAIL before
            // GetOpenIdAndSessionKeyObj is called.
            if (wxloginForm.Type == 2)
            {
                WxOpenIdAndSessionKey wxSessionKeyOpenId = wxAppDecrypt.GetOpenIdAndSessionKeyObj(wxloginForm.Code);
                OkDBHandle okhandle = new OkDBHandle();
                WxUser user = okhandle.GetUserInfoByOpenId(wxSessionKeyOpenId.openid);
                if (user != null)
                {
                    // A changed session key means the stored AuthKey is out of date. The new key
                    // is saved, but the call answers NEED_UPDATE with no token even when the save
                    // succeeds. A token is issued only when the stored key already matches.
                    if (user.AuthKey != wxSessionKeyOpenId.session_key)//sessionkey变更
                    {
                        // If the save returns 0, the in-memory user keeps the old key; the
                        // response is NEED_UPDATE either way.
                        if (okhandle.UpdateUserSessionkey(user.Id, wxSessionKeyOpenId.session_key) > 0)
                        {
                            user.AuthKey = wxSessionKeyOpenId.session_key;
                        }
                        okresponse.code = RespneCode.NEED_UPDATE;
                        okresponse.count = 0;
                        okresponse.data = null;
                        okresponse.msg = "userinfo need update";
                    }
                    else
                    {
                        // An age of -1, or one above GlobalConfig.TokenExpireTime, issues a new
                        // token; anything else reuses the stored one. For example, if
                        // TokenExpireTime were 7200, an age of 7300 would get a new token and 3600
                        // would reuse the old one.
                        int existSeconds = okhandle.GetUseSecondOfToken(user);
                        if (existSeconds == -1 || existSeconds > GlobalConfig.TokenExpireTime)
                        {

                            RandomOperate rom = new RandomOperate();
                            // The new token is GlobalConfig.TokenLen characters drawn from
                            // GlobalConfig.allChar. It is only returned after InsertIntoLoginTb
                            // stores it with a positive result.
                            wxToken = rom.GetRandomCode(GlobalConfig.allChar, GlobalConfig.TokenLen);
                            if (okhandle.InsertIntoLoginTb(user, wxToken) > 0)
                            {
                                okresponse.code = RespneCode.success;
                                okresponse.count = 3;
                                // Both success branches send the same shape: the token, the
                                // openid, the unionId and the WxUser object.
                                var wxloginInfo = new { token = wxToken, openId = wxSessionKeyOpenId.openid, unionId = user.WxUnionId, UserInfo = user };
                                okresponse.data = wxloginInfo;
                                okresponse.msg = "login success";
                            }
                            else
                            {
                                okresponse.code = RespneCode.CONNECT_FAIL;
                                okresponse.count = 0;
                                okresponse.data = null;
                                okresponse.msg = "login fail";
                            }
                        }
                        else
                        {
                            // The reused token comes from the first login row for this user and
                            // store. If no row comes back, the login fails with CONNECT_FAIL even
                            // though the token age was in range.
                            DataTable tokenDataTb = okhandle.GetUserLoginInfo(user.Id, user.StoreId);
                            if (tokenDataTb != null && tokenDataTb.Rows.Count > 0)
                            {
                                wxToken = tokenDataTb.Rows[0]["token"].ToString();
                                okresponse.code = RespneCode.success;
                                okresponse.count = 3;
                                var wxloginInfo = new { token = wxToken, openId = wxSessionKeyOpenId.openid, unionId = user.WxUnionId, UserInfo = user };
                                okresponse.data = wxloginInfo;
                                okresponse.msg = "login success";
                            }
                            else
                            {
                                okresponse.code = RespneCode.CONNECT_FAIL;
                                okresponse.count = 0;
                                okresponse.data = null;
                                okresponse.msg = "login fail";
                            }
                        }
                    }
                }
                else
                {
                    // An openid with no user row gets UNBIND_USER, which sets it apart from the
                    // FAIL and CONNECT_FAIL outcomes.
                    okresponse.code = RespneCode.UNBIND_USER;
                    okresponse.count = 0;
                    okresponse.data = null;
                    okresponse.msg = "login fail";
                }

            }
            else
            {
                okresponse.code = RespneCode.FAIL;
                okresponse.count = 0;
                okresponse.data = null;
                okresponse.msg = "login fail";
            }
            return JsonConvert.SerializeObject(okresponse);
        }

        /// <summary>
        /// user info update
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Route("api/user/wxapp/update")]
        [HttpPost]
        public string UserInfoUpdate(object value)
        {
            OKResponse okresponse = new OKResponse();
            {
                WxLoginUserInfo logInfo = JsonConvert.DeserializeObject<WxLoginUserInfo>(value.ToString());
                WxAppDecrypt wxappUtl = new WxAppDecrypt(GlobalConfig.AppId, GlobalConfig.AppSecret);
                WxOpenIdAndSessionKey wxSessionKeyOpenId = wxappUtl.GetOpenIdAndSessionKeyObj(logInfo.code);
                if (wxappUtl.ValidateUserInfo(logInfo, wxSessionKeyOpenId))
                {
                    UserInfo result = wxappUtl.DecryptGetUserInfo(logInfo.encryptedData, logInfo.iv, wxSessionKeyOpenId.session_key);
                    OkDBHandle okhandle = new OkDBHandle();
                    WxUser user = okhandle.GetUserInfoByOpenId(wxSessionKeyOpenId.openid);
                    if (user != null)
                    {
                        // cols holds ready-made SQL assignment fragments for UpdateUserInfo. Text
                        // values have single quotes doubled so they stay inside their literals,
                        // while gender is appended as is, without quotes.
                        ArrayList cols = new ArrayList();
                        // A null nickname, avatarUrl or unionId leaves that column untouched.
                        // Gender has no null test and is written whenever it differs.
                        if (result.nickname != null && result.nickname != user.NickName)
                        {
                            cols.Add(" nickname='" + result.nickname.Replace("'", "''") + "' ");
                        }
                        if (result.avatarUrl != null && result.avatarUrl != user.AvatarUrl)
                        {
                            cols.Add(" avatar_url='" + result.avatarUrl.Replace("'", "''") + "' ");
                        }
                        if (result.gender != user.Gender)
                        {
                            cols.Add(" gender=" + result.gender + " ");
                        }
                        if (result.unionId != null && result.unionId != user.WxUnionId)
                        {
                            cols.Add(" wechat_union_id='" + result.unionId.Replace("'", "''") + "' ");
                        }
                        // Any positive return from UpdateUserInfo is success; 0 or less reports
                        // CONNECT_FAIL.
                        if (okhandle.UpdateUserInfo(user.Id, cols) > 0)
                        {
                            okresponse.code = RespneCode.success;
                            okresponse.count = 1;
                            okresponse.data = 1;
                            okresponse.msg = "Update successful";
                        }
                        else
                        {
                            okresponse.code = RespneCode.CONNECT_FAIL;
                            okresponse.count = 0;
                            okresponse.data = null;
                            okresponse.msg = "Update fail";
                        }
                    }
                    else
                    {
                        okresponse.code = RespneCode.UNBIND_USER;
                        okresponse.count = 0;
                        okresponse.data = null;
                        okresponse.msg = "Update fail";
                    }
                }
                else
                {
                    okresponse.code = RespneCode.CONNECT_FAIL;
                    okresponse.count = 0;
                    okresponse.data = null;
                    okresponse.msg = "Illegal User Information";
                }
            }
            return JsonConvert.SerializeObject(okresponse);
        }


        /// <summary>
        /// check token
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        [Route("api/user/check-token")]
        [HttpGet]
        public string CheckToken(string token)
        {
            OKResponse okresponse = new OKResponse();
            OkDBHandle okhandle = new OkDBHandle();
            DataTable dt = okhandle.GetUserLoginInfo(token);
            if (dt != null && dt.Rows.Count > 0)
            {

                // store_id and user_id are converted with ToString, so the JSON carries them as
                // strings. count stays 0 even on success.
                string storeId = dt.Rows[0]["store_id"].ToString();
                string userId = dt.Rows[0]["user_id"].ToString();
                {
                    okresponse.code = RespneCode.success;
                    okresponse.count = 0;
                    okresponse.data = new { storeId = storeId, userId = userId };
                    okresponse.msg = "check pass";
                }
            }
            else
            {
                okresponse.code = RespneCode.FAIL;
                okresponse.count = 0;
                okresponse.data = null;
                okresponse.msg = "check fail";
            }
            return JsonConvert.SerializeObject(okresponse);
        }

        /// <summary>
        /// Request body for BindMobile: the login token, plus the encrypted phone payload and its
        /// iv.
        /// </summary>
        private class bindMobileEntity
        {
            public string token { get; set; }

            public string encryptedData { get; set; }

            public string iv { get; set; }
        }
        [Route("api/user/wxapp/bindMobile")]
        [HttpPost]
        public string BindMobile(object value)
        {
            OKResponse okresponse = new OKResponse();
            {
                // A null body gets PARAM_EMPTY, and nothing is parsed or looked up.
                if (value == null)
                {
                    okresponse.code = RespneCode.PARAM_EMPTY;
                    okresponse.count = 0;
                    okresponse.data = null;
                    okresponse.msg = "传递参数为空";
                }
                else
                {
                    // get bind json
                    bindMobileEntity bindMo = JsonConvert.DeserializeObject<bindMobileEntity>(value.ToString());
                    OkDBHandle okhandle = new OkDBHandle();
                    // The token, not a fresh login code, identifies the user. Decryption therefore
                    // uses the AuthKey saved at login, not a new session key.
                    DataTable dtUserInfo = okhandle.GetUserInfoByToken(bindMo.token);
                    // token is pass
                    if (dtUserInfo != null && dtUserInfo.Rows.Count > 0)
                    {
                        WxUser wxUser = new WxUser(dtUserInfo.Rows[0]);
                        WxAppDecrypt wxappUtl = new WxAppDecrypt(GlobalConfig.AppId, GlobalConfig.AppSecret);
                        UserPhoneInfo result = wxappUtl.DecryptGetUserPhoneInfo(bindMo.encryptedData, bindMo.iv, wxUser.AuthKey);
                        #region 开始绑定用户手机号码
                        // 判断是否重复绑定同一个号码
                        if (wxUser.BangDing == result.phoneNumber)
                        {
                            // Binding the number already stored returns MOBILE_BIND with the
                            // current user and skips the database write.
                            okresponse.code = RespneCode.MOBILE_BIND;
                            okresponse.count = 1;
                            okresponse.data = wxUser;
                            okresponse.msg = "电话号码已存在";
                        }
                        else
                        {
                            // BangDing is set on the in-memory user before the update, so a
                            // successful response carries the new number. On failure data is null,
                            // so the changed object is not sent.
                            wxUser.BangDing = result.phoneNumber;
                            int bindNum = okhandle.UpdateUserPhone(wxUser.Id, result.phoneNumber);
                            if (bindNum > 0)
                            {
                                okresponse.code = RespneCode.success;
                                okresponse.count = bindNum;
                                okresponse.data = wxUser;
                                okresponse.msg = "绑定成功";
                            }
                            else
                            {
                                okresponse.code = RespneCode.CONNECT_FAIL;
                                okresponse.count = 0;
                                okresponse.data = null;
                                okresponse.msg = "绑定失败";
                            }
                        }
                        #endregion

                    }
                    else
                    {
                        // A token that finds no user answers CONNECT_FAIL, not PARAM_EMPTY or
                        // UNBIND_USER.
                        okresponse.code = RespneCode.CONNECT_FAIL;
                        okresponse.count = 0;
                        okresponse.data = null;
                        okresponse.msg = "无此用户信息";
                    }
                }
            }
            return JsonConvert.SerializeObject(okresponse);
        }

        /// <summary>
        /// Has no route attribute and an empty body; it deletes nothing.
        /// </summary>
        public void Delete(int id)
        {
        }


    }
}
