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
        /// <returns>The nvis.</returns>
        /// <param name="storeid">Storeid.</param>
        [Route("api/Navi")]
        [HttpGet]
        public string GetNvis(int storeid)
        {
            string strSql = "select * from " + GlobalConfig.NaviTb + " where store_id="+ storeid;
            DataTable dt = DBHelper.GetDataTable(null, strSql);
            Navitem[] nvis = new Navitem[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count;i++)
            {
                DataRow row = dt.Rows[i];
                Navitem item = new Navitem();
                item.id = Convert.ToInt32(row["id"]);
                item.name = row["name"].ToString();
                item.picname = row["pic_name"].ToString();
                nvis[i] = item;
            }
            Navi navi = new Navi()
            {
                StoreId=1,
                Navis = nvis
            };
            return JsonConvert.SerializeObject(navi);
        }

        [Route("api/Navi/{id=5}")]
        [HttpGet]
        public Navitem GetNaviInfo(int id)
        {
            string strSql = "select * from " + GlobalConfig.NaviTb + " where id=" + id;
            DataTable dt = DBHelper.GetDataTable(null, strSql);
            Navitem navitem = new Navitem();
            {
                navitem.id = Convert.ToInt32(dt.Rows[0]["id"]);
                navitem.name = dt.Rows[0]["name"].ToString();
                navitem.picname = dt.Rows[0]["pic_name"].ToString();
            }
            return navitem;
        }

        public void Post([FromBody]Navi navitems)
        {
        }

        public void Put(int id, [FromBody]Navitem navitem)
        {
        }

        public void Delete(int id)
        {
        }
    }
}
