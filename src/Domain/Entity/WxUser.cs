/*
 * Maps one user row into a WxUser. Tests compare auth_key with the current session key and read
 * the bound mobile number from bangding. The id, store_id and gender columns must be non-null
 * numbers, or Convert throws.
 */
using System;
using System.Data;

namespace OKPlatform.Domain.Entity
{
    public class WxUser
    {
        public WxUser(DataRow row)
        {
            Id = Convert.ToInt32(row["id"]);
            StoreId = Convert.ToInt32(row["store_id"]);
            AuthKey = row["auth_key"].ToString();
            WxUnionId = row["wechat_union_id"].ToString();
            NickName = row["nickname"].ToString();
            AvatarUrl = row["avatar_url"].ToString();
            Gender = Convert.ToInt32(row["gender"]);
            BangDing = row["bangding"].ToString();
        }

        public int Id { get; set; }
        public int StoreId { get; set; }
        public string AuthKey { get; set; }
        public string WxUnionId { get; set; }
        public string NickName { get; set; }
        public string AvatarUrl { get; set; }
        public int Gender { get; set; }
        public string BangDing { get; set; }
    }
}
