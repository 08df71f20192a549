/*
 * Maps goods rows. The goods constructor reads a single row. The three-argument goodsList
 * constructor wraps a store id, a category id and every row of a result into an array in row
 * order. The parameterless constructor leaves goodsdata null.
 */
using System;
using System.Data;

namespace OKPlatform.Domain.Entity
{
    public class goods
    {
        public goods(DataRow row)
        {
            id = Convert.ToInt32(row["id"]);
            storeid = Convert.ToInt32(row["store_id"]);
            catid = Convert.ToInt32(row["cat_id"]);
            name = row["name"].ToString();
            price = Convert.ToDecimal(row["price"]);
            picurl = row["pic_url"].ToString();
        }

        public int id { get; set; }
        public int storeid { get; set; }
        public int catid { get; set; }
        public string name { get; set; }
        public decimal price { get; set; }
        public string picurl { get; set; }
    }

    public class goodsList
    {
        public goodsList()
        {
        }

        public goodsList(int storeid, int catid, DataRowCollection rows)
        {
            storeId = storeid;
            catId = catid;
            // The array is sized from rows.Count, so an empty result gives an empty array rather
            // than null.
            goodsdata = new goods[rows.Count];
            for (int i = 0; i < rows.Count; i++)
            {
                goodsdata[i] = new goods(rows[i]);
            }
        }

        public int storeId { get; set; }
        public int catId { get; set; }
        public goods[] goodsdata { get; set; }
    }
}
