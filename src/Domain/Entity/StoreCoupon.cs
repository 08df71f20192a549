/*
 * Maps one coupon row. MinPrice and SubPrice come from min_price and sub_price through
 * Convert.ToDecimal, which throws on DBNull. The tests read Name as a JSON key.
 */
using System;
using System.Data;

namespace OKPlatform.Domain.Entity
{
    public class StoreCoupon
    {
        public StoreCoupon(DataRow row)
        {
            Id = Convert.ToInt32(row["id"]);
            StoreId = Convert.ToInt32(row["store_id"]);
            Name = row["name"].ToString();
            MinPrice = Convert.ToDecimal(row["min_price"]);
            SubPrice = Convert.ToDecimal(row["sub_price"]);
        }

        public int Id { get; set; }
        public int StoreId { get; set; }
        public string Name { get; set; }
        public decimal MinPrice { get; set; }
        public decimal SubPrice { get; set; }
    }
}
