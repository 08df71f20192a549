/*
 * Returns a store's top-level categories as a JSON OKResponse and deletes a category by id.
 * GetCategoryList takes the DataTable from OkDBHandle.GetCategoryList and maps each row to a
 * StoreCategory by column name. It reports Success or Error depending on whether any rows came
 * back. Delete runs its statement directly through DBHelper.
 */
using OKPlatform.Domain;
using OKPlatform.Domain.Entity;
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Web;
using System.Web.Http;

using Newtonsoft.Json;


namespace OKPlatform.Controllers
{
    public class CategoryController : ApiController
    {
        [Route("api/Category/list")]
        [HttpGet]
        public string GetCategoryList(string storeid) {
            OKResponse res = new OKResponse();

            //获取类目信息         
            OkDBHandle okDB = new OkDBHandle();
            DataTable dtCategory = okDB.GetCategoryList(storeid);

            //检查返回结果
            if (dtCategory != null && dtCategory.Rows.Count > 0)
            {
                StoreCategory[] catData = new StoreCategory[dtCategory.Rows.Count];

                // Each row must carry id, name, store_id, parent_id and sort. Convert.ToInt32
                // throws on a DBNull or non-numeric value, so one bad row fails the whole request.
                for (int i = 0; i < dtCategory.Rows.Count; i++)
                {
                    DataRow row = dtCategory.Rows[i];
                    StoreCategory catInfo = new StoreCategory();
                    catInfo.id = Convert.ToInt32(row["id"]);
                    catInfo.name = row["name"].ToString();
                    catInfo.storeid = Convert.ToInt32(row["store_id"]);
                    catInfo.pid = Convert.ToInt32(row["parent_id"]);
                    catInfo.sort = Convert.ToInt32(row["sort"]);
                    catData[i] = catInfo;
                }

                res.code = RespneCode.Success;
                res.count = catData.Length;
                res.data = catData;
                res.msg = "Get category success";

            }
            else
            {
                res.code = RespneCode.Error;
                res.count = 0;
                res.data = null;
                res.msg = "Get category fail";

            }

            return JsonConvert.SerializeObject(res);
        }

     
        [Route("api/Category/delete")]
        [HttpPost]
        public void Delete(int id)
        {
            string cmdText = "delete from " + GlobalConfig.CategoryTb + " where id=" + id;
            // An empty connection string makes DBHelper use GlobalConfig.ConnStr. The affected-row
            // count is discarded, so callers cannot tell whether a row was removed.
            DBHelper.ExecuteNonQuery(string.Empty, cmdText);
        }
    }




}
