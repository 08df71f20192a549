/*
 * Maps one banner row into a StoreBanner. Every named column must be present, and id, store_id and
 * sort must be non-null numbers, or the constructor throws.
 */
using System;
using System.Data;

namespace OKPlatform.Domain.Entity
{
    public class StoreBanner
    {
        public StoreBanner(DataRow row)
        {
            Id = Convert.ToInt32(row["id"]);
            StoreId = Convert.ToInt32(row["store_id"]);
            Title = row["title"].ToString();
            PicUrl = row["pic_url"].ToString();
            PageUrl = row["page_url"].ToString();
            Sort = Convert.ToInt32(row["sort"]);
        }

        public int Id { get; set; }
        public int StoreId { get; set; }
        public string Title { get; set; }
        public string PicUrl { get; set; }
        public string PageUrl { get; set; }
        public int Sort { get; set; }
    }
}
