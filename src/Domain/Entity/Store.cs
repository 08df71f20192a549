/*
 * Maps database rows to a store and to its WeChat app. Store's row constructor fills only Id and
 * Name, so wxApp stays null until a caller sets it.
 */
using System;
using System.Data;

namespace OKPlatform.Domain.Entity
{
    public class Store
    {
        public Store(DataRow row)
        {
            Id = Convert.ToInt32(row["id"]);
            Name = row["name"].ToString();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public WxApp wxApp { get; set; }
    }

    public class WxApp
    {
        public WxApp(DataRow row)
        {
            Id = Convert.ToInt32(row["id"]);
            AppId = row["app_id"].ToString();
        }

        public int Id { get; set; }
        public string AppId { get; set; }
    }
}
