/*
 * Serves address and profile data for the user identified by the token the client sends. The
 * address and delete actions go through OkDBHandle, while GetDetail queries the user table
 * directly. Each of these wraps its result in OKResponse and returns it as a JSON string.
 * reAddress flattens a stored Address into a contact name, a mobile number, one address line and
 * the region ids for the default-address response.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using OKPlatform.Common;
using OKPlatform.Domain;
using OKPlatform.Domain.Encrypt;
using OKPlatform.Domain.Entity;
using System.Data;
using Newtonsoft.Json;

namespace OKPlatform.Controllers
{
    public class UserController : ApiController
    {
        /// <summary>
        /// 用于在浏览器输入，生成明文加密密码
        /// </summary>
        /// <returns></returns>
        [Route("api/user/userpaw")]
        [HttpGet]
        public string GetUserPawByName()
        {
            return DESEncrypt.Encrypt("admin");
        }

        /// <summary>
        /// Response shape for the default address. Contact fields are copied, the region names are
        /// joined into one string, and the numeric region ids stay separate.
        /// </summary>
        public class reAddress
        {
            public reAddress(Address userAddress)
            {
                this.linkMan = userAddress.Name;
                this.mobile = userAddress.Mobile;
                this.address = "";
                // Province is skipped when it equals City, so that name is not written twice. With
                // no separators, Province P, City C, District D and Detail X give PCDX, while
                // Province C and City C give CDX.
                if (userAddress.Province != userAddress.City)
                {
                    this.address = userAddress.Province;
                }
                this.address = this.address + userAddress.City + userAddress.District + userAddress.Detail;
                this.ProvinceId = userAddress.ProvinceId;
                this.CityId = userAddress.CityId;
                this.DistrictId = userAddress.DistrictId;
            }
            public reAddress()
            {

            }
            public string linkMan { get; set; }
            public string mobile { get; set; }
            public string address { get; set; }

            public int ProvinceId { get; set; }
            public int CityId { get; set; }
            public int DistrictId { get; set; }
        }
        [Route("api/user/shopaddress/default")]
        [HttpGet]
        public string GetUserAddressDefault(string token)
        {
            OKResponse okresponse = new OKResponse();
            OkDBHandle okhandle = new OkDBHandle();
            {
                Address[] userAddress = okhandle.GetUserAddress(token, 1);
                if (userAddress!=null && userAddress.Length>0)
                {
                    // format the address
                    Address address = userAddress[0];
                    reAddress addressInfo = new reAddress(address);
                    okresponse.code = RespneCode.success;
                    okresponse.count = 1;
                    okresponse.data = addressInfo;
                    okresponse.msg = "get address success";
                }
                else
                {
                    okresponse.code = RespneCode.FAIL;
                    okresponse.count = 0;
                    okresponse.data = null;
                    okresponse.msg = "get address fail";
                }
            }
            return JsonConvert.SerializeObject(okresponse);
        }

        [Route("api/user/shopaddress/list")]
        [HttpGet]
        public string GetAddress(string token)
        {
            OKResponse okresponse = new OKResponse();
            OkDBHandle okhandle = new OkDBHandle();
            {
                Address[] userAddress = okhandle.GetUserAddress(token,2);
                if (userAddress!=null && userAddress.Length>0)
                {
                    okresponse.code = RespneCode.success;
                    okresponse.count = userAddress.Length;
                    okresponse.data = userAddress;
                    okresponse.msg = "get address info success";
                }
                else
                {
                    okresponse.code = RespneCode.FAIL;
                    okresponse.count = 0;
                    okresponse.data = null;
                    okresponse.msg = "get address info fail";
                }
            }
            return JsonConvert.SerializeObject(okresponse);
        }

        [Route("api/user/detail")]
        [HttpGet]
        public string GetDetail(string token)
        {
            OKResponse okresponse = new OKResponse();
            {
                // A null token becomes the empty string, and each single quote is doubled so the
                // value stays inside the quoted SQL literal. For example, ab'c becomes ab''c.
                string safeToken = (token ?? string.Empty).Replace("'", "''");
                // Only rows with is_delete=0 match, so a user marked deleted gets FAIL even with a
                // known token. If several rows match, the first is used.
                string strSql = "select * from " + GlobalConfig.UserTb + " where access_token='" + safeToken + "' and is_delete=0";
                DataTable dt = DBHelper.GetDataTable(null, strSql);
                if (dt!=null && dt.Rows.Count > 0)
                {
                    WxUser user = new WxUser(dt.Rows[0]);
                    okresponse.code = RespneCode.success;
                    okresponse.count = 1;
                    okresponse.data = user;
                    okresponse.msg = "get user info success";
                }
                else
                {
                    okresponse.code = RespneCode.FAIL;
                    okresponse.count = 0;
                    okresponse.data = null;
                    okresponse.msg = "get user info fail";
                }
            }
            return JsonConvert.SerializeObject(okresponse);
        }

        [Route("api/user/shopaddress/delete")]
        [HttpPost]
        public string DeleteUserAddress(int id, string token)
        {
            OKResponse okresponse = new OKResponse();
            {
                OkDBHandle okhandle = new OkDBHandle();
                int deleteNum = okhandle.DeleteUserAddress(id, token);
                if (deleteNum>0)
                {
                    okresponse.code = RespneCode.success;
                    okresponse.count = deleteNum;
                    okresponse.data = deleteNum;
                    okresponse.msg = "delete success";
                }
                else
                {
                    // Any result of 0 or less returns CONNECT_FAIL, not the FAIL code the read
                    // actions use. On success the deleted count is sent as both count and data.
                    okresponse.code = RespneCode.CONNECT_FAIL;
                    okresponse.count = 0;
                    okresponse.data = null;
                    okresponse.msg = "delete fail";
                }
            }
            return JsonConvert.SerializeObject(okresponse);
        }
    }

}
