/*
 * Exposes a fixed version string and looks up the store tied to a WeChat app id. It returns either
 * the store's name or the whole Store in a JSON OKResponse.
 */
using OKPlatform.Domain;
using OKPlatform.Domain.Entity;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;

using Newtonsoft.Json;

namespace OKPlatform.Controllers
{
    public class ConfigController : ApiController
    {
        [Route("api/config/version")]
        [HttpGet]
        public string GetVersion() {
            return "20190606";
        }

        [Route("api/config/get-value")]
        [HttpGet]
        public string GetMallName(string key,string AppId)
        {
            OKResponse res = new OKResponse();

            object resultValue = "";
   
            // The store is found through its wechat_app_id, which must equal the id of the app row
            // whose app_id matches the bound @appId. The = comparison needs that subquery to yield
            // at most one id; SQL Server raises an error if it yields more.
            String strCommand = "select * from " + GlobalConfig.StoreTb + " where wechat_app_id=( select id  from " + GlobalConfig.WxAPPTb + " where app_id=@appId)";

            DataTable dt = DBHelper.GetDataTable(null, strCommand, new SqlParameter[] { new SqlParameter("@appId", AppId ?? string.Empty) });
            if (dt!=null && dt.Rows.Count>0) {
                Store store = new Store(dt.Rows[0]);

                // Only "mallName" narrows the result to the name. "store", any other key and a
                // null key all fall through to returning the whole Store.
                switch (key) {
                    case "mallName":
                        resultValue = store.Name; //MallName
                        break;
                    case "store":
                        resultValue = store;
                        break;
                    default:
                        resultValue = store;
                        break;
                }

                res.code = RespneCode.Success;
                res.count = 1;
                res.data = resultValue;
                res.msg = "Get config info success";
            }
            else
            {
                res.code = RespneCode.Error;
                res.count = 0;
                res.data = null;
                res.msg = "Get config info fail";
            }

            return JsonConvert.SerializeObject(res);
        }
    }
}
