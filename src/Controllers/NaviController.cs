/*
 * Reads and maintains navigation items in the table named by GlobalConfig.NaviTb. Both GET actions
 * map the id, name and pic_name columns to Navitem. GetNavis serializes a Navi itself, while
 * GetNaviInfo returns the Navitem for Web API to format. Post, Put and Delete pass their values as
 * SqlParameters and return nothing.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Data.SqlClient;
using Newtonsoft.Json;
using OKPlatform.Domain;
using OKPlatform.Domain.Entity;
namespace OKPlatform.Controllers
{
    public class NaviController : ApiController
    {
        /// <summary>
        /// 获取导航列表
        /// </summary>
        /// <returns>The navis.</returns>
        /// <param name="storeid">Storeid.</param>
        [Route("api/Navi")]
        [HttpGet]
        public string GetNavis(int storeid)
        {
            string strSql = "select * from " + GlobalConfig.NaviTb + " where store_id="+ storeid;
            DataTable dt = DBHelper.GetDataTable(null, strSql);
            // When no rows match, the array is empty and the response still carries StoreId with
            // an empty Navis list instead of an error.
            Navitem[] navis = new Navitem[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count;i++)
            {
                DataRow row = dt.Rows[i];
                Navitem item = new Navitem();
                item.id = Convert.ToInt32(row["id"]);
                item.name = row["name"].ToString();
                item.picname = row["pic_name"].ToString();
                navis[i] = item;
            }
            Navi navi = new Navi()
            {
                StoreId=storeid,
                Navis = navis
            };
            return JsonConvert.SerializeObject(navi);
        }

        /// <summary>
        /// The route default makes a path without an id resolve to id 5. An id with no row returns
        /// null rather than a NotFound result.
        /// </summary>
        [Route("api/Navi/{id=5}")]
        [HttpGet]
        public Navitem GetNaviInfo(int id)
        {
            string strSql = "select * from " + GlobalConfig.NaviTb + " where id=" + id;
            DataTable dt = DBHelper.GetDataTable(null, strSql);
            if (dt.Rows.Count == 0) return null;
            Navitem navitem = new Navitem();
            {
                navitem.id = Convert.ToInt32(dt.Rows[0]["id"]);
                navitem.name = dt.Rows[0]["name"].ToString();
                navitem.picname = dt.Rows[0]["pic_name"].ToString();
            }
            return navitem;
        }

        /// <summary>
        /// Inserts one row per item in Navis, every row under the body's StoreId. Each insert is a
        /// separate ExecuteNonQuery call, so a failure partway leaves the earlier rows inserted,
        /// and an empty Navis inserts nothing.
        /// </summary>
        [Route("api/Navi")]
        public void Post([FromBody]Navi navitems)
        {
            string strSql = "insert into " + GlobalConfig.NaviTb + " (store_id, name, pic_name) values (@storeid, @name, @picname)";
            foreach (Navitem item in navitems.Navis)
            {
                DBHelper.ExecuteNonQuery(null, strSql, new SqlParameter[] { new SqlParameter("@storeid", navitems.StoreId), new SqlParameter("@name", item.name), new SqlParameter("@picname", item.picname) });
            }
        }

        /// <summary>
        /// Changes only name and pic_name and leaves store_id as it was. Because the action returns
        /// void, an id that matches no row gives no signal to the caller.
        /// </summary>
        [Route("api/Navi/{id}")]
        public void Put(int id, [FromBody]Navitem navitem)
        {
            string strSql = "update " + GlobalConfig.NaviTb + " set name=@name, pic_name=@picname where id=@id";
            DBHelper.ExecuteNonQuery(null, strSql, new SqlParameter[] { new SqlParameter("@name", navitem.name), new SqlParameter("@picname", navitem.picname), new SqlParameter("@id", id) });
        }

        /// <summary>
        /// Deletes by id. The void return tells the caller nothing about whether a row existed.
        /// </summary>
        [Route("api/Navi/{id}")]
        public void Delete(int id)
        {
            DBHelper.ExecuteNonQuery(null, "delete from " + GlobalConfig.NaviTb + " where id=@id", new SqlParameter[] { new SqlParameter("@id", id) });
        }
    }
}
