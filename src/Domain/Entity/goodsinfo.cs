/*
 * Shapes for a goods detail: the basic goods, its comments held as a whole DataTable, and its
 * pictures. Tests read comments[0].content, so the table serializes as an array of row objects.
 * goodsattrinfo turns the attr JSON text into an array of specs.
 */
using System.Data;
using Newtonsoft.Json;

namespace OKPlatform.Domain.Entity
{
    public class goodsinfo
    {
        public int goodsid { get; set; }
        public goods basicInfo { get; set; }
        public goodsCommentlist comment { get; set; }
        public picInfo[] pics { get; set; }
    }

    public class goodsCommentlist
    {
        public goodsCommentlist(DataTable comments)
        {
            this.comments = comments;
        }

        public DataTable comments { get; set; }
    }

    public class picInfo
    {
        public int id { get; set; }
        public int goodsid { get; set; }
        public string picurl { get; set; }
    }

    /// <summary>
    /// 商品规格：attr 字段是规格的 JSON 数组，下标即 typeId
    /// </summary>
    public class goodsattrinfo
    {
        /// <summary>
        /// goodsId is not kept. A null attr makes Json.NET throw, and "[]" gives an empty array.
        /// </summary>
        public goodsattrinfo(int goodsId, string attr)
        {
            goodsattrs = JsonConvert.DeserializeObject<goodsattr[]>(attr);
        }

        public goodsattr[] goodsattrs { get; set; }
    }

    public class goodsattr
    {
        public string name { get; set; }
        public decimal price { get; set; }
        public int amount { get; set; }
    }
}
