/*
 * Maps the application's data operations onto SQL queries and stored procedures through DBHelper,
 * turning result rows into entities such as Store, WxUser, goods, StoreCoupon and Address. It
 * keeps no state of its own. Each call opens and closes its own connection with
 * GlobalConfig.ConnStr and uses table names from GlobalConfig. Lookups that find nothing generally
 * return null rather than an empty array, so callers must check for null. Several methods pass a
 * login token to stored procedures instead of a user id.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using OKPlatform.Domain.Entity;
using OKPlatform.Domain.Encrypt;

namespace OKPlatform
{
    public class OkDBHandle
    {
        //用户更新登录时的session_key
        public int UpdateUserSessionkey(int userid, string session_key)
        {
            // userid is concatenated as an int while session_key is bound, and a null session_key
            // is stored as an empty string. Returns the number of rows updated.
            string strSQLQuery = " update "+ GlobalConfig.UserTb + " set auth_key=@auth_key where id=" + userid;
            return DBHelper.ExecuteNonQuery(string.Empty, strSQLQuery, new SqlParameter[] { new SqlParameter("@auth_key", session_key ?? string.Empty) });
        }

        //更新手机
        public int UpdateUserPhone(int userid,string phoneNumber)
        {
            string strSQLQuery = " update " + GlobalConfig.UserTb + " set bangding=@bangding where id=" + userid ;
            // Same pattern as UpdateUserSessionkey: the phone number goes into the bangding
            // column, and null becomes an empty string.
            return DBHelper.ExecuteNonQuery(string.Empty, strSQLQuery, new SqlParameter[] { new SqlParameter("@bangding", phoneNumber ?? string.Empty) });
        }

        //更新用户信息
        public int UpdateUserInfo(int userid, ArrayList aryValue)
        {
            int count = 0;
            // Each list entry is inserted verbatim as a complete assignment, joined by commas. For
            // example ["nickname='a'", "gender=1"] with userid 5 gives "update okmall_user set
            // nickname='a',gender=1 where id=5". An empty list runs nothing and returns 0, and a
            // null list throws.
            if (aryValue.Count > 0)
            {
                string strSQLQuery = " update " + GlobalConfig.UserTb + " set ";
                for (int i=0;i< aryValue.Count;i++)
                {
                    strSQLQuery += aryValue[i].ToString() ;
                    if (i != aryValue.Count - 1) {
                        strSQLQuery += ",";
                    }
                }


                strSQLQuery = strSQLQuery + " where id=" + userid;
                count = DBHelper.ExecuteNonQuery(string.Empty, strSQLQuery);
            }
            return count;
        }
        /// <summary>
        /// 获取banner图片数据
        /// </summary>
        /// <returns></returns>
        public StoreBanner[] GetStoreBannersByAppId(string AppId)
        {
            // Resolves the store through the GetStoreInfo procedure, then loads banners by the
            // resulting store id.
            int StoreId = GetStoreIDByAppId(AppId);
            return GetStoreBannersByStoreId(StoreId);
        }

        public StoreBanner[] GetStoreBannersByStoreId(int StoreId)
        {
            StoreBanner[] storeBanners = null;
            string strCommand = "select * from " + GlobalConfig.StoreBannerTb + " where store_id=" + StoreId;

            DataTable table = DBHelper.GetDataTable(null, strCommand);
            // No banners yields null rather than an empty array, which is why BannerController
            // checks for null.
            if (table.Rows.Count > 0)
            {
                storeBanners = new StoreBanner[table.Rows.Count];
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    StoreBanner banner = new StoreBanner(table.Rows[i]);
                    storeBanners[i] = banner;
                }
            }

            return storeBanners;
        }

        public int GetStoreIDByAppId(String appId)
        {

            // GetStoreObjByAppId returns null when nothing matches, so this line throws
            // NullReferenceException for an unknown app id.
            return GetStoreObjByAppId(appId).Id;
        }

        public Store GetStoreObjByAppId(String appId) {
            SqlParameter[] paras = new SqlParameter[1];
            paras[0] = new SqlParameter("@WechatAppId", appId);
            // The table name passed as dataSetName only names the result table. Only the first row
            // of the first result set is read.
            DataTable tab = DBHelper.ExecuteSP(null, GlobalConfig.StoreTb, "GetStoreInfo", paras).Tables[0];

            if (tab.Rows.Count == 0) {
                return null;
            }

            return new Store(tab.Rows[0]);
        }

        public Store GetStoreWithAppByAppId(String appId)
        {
            SqlParameter[] paras = new SqlParameter[1];
            paras[0] = new SqlParameter("@WechatAppId", appId);
            DataTable tab = DBHelper.ExecuteSP(null, GlobalConfig.StoreTb, "GetStoreandAppInfo", paras).Tables[0];

            if (tab.Rows.Count == 0){
                return null;
            }


            Store store = new Store(tab.Rows[0]);

            // Row 0 is read as the store and row 1, when present, as its WxApp, so the procedure
            // must return them in that order within one result set. Any further rows are ignored.
            if (tab.Rows.Count > 1) {
                WxApp app = new WxApp(tab.Rows[1]);
                store.wxApp = app;
            }

            return store;
        }


        //用户登录后相关信息写入login表
        public int InsertIntoLoginTb(WxUser wxUser, String strSession)
        {
            SqlParameter[] paras = new SqlParameter[3];
            paras[0] = new SqlParameter("@StoreID", wxUser.StoreId);
            paras[1] = new SqlParameter("@UserID", wxUser.Id);
            paras[2] = new SqlParameter("@Token", strSession);

            // Returns the rows affected by UserAuthLoginUpdate. A null token is sent as SQL NULL
            // by ExecuteSPNoQuery.
            return DBHelper.ExecuteSPNoQuery(null, "UserAuthLoginUpdate", paras);
        }






        /// <summary>
        /// 获取Token剩余可用时间
        /// </summary>
        /// <returns></returns>
        public int GetUseSecondOfToken(WxUser wxUser)
        {
            SqlParameter[] paras = new SqlParameter[2];
            paras[0] = new SqlParameter("@StoreID", wxUser.StoreId);
            paras[1] = new SqlParameter("@UserID", wxUser.Id);

            // Assumes one row with a UseSecond column. An empty result throws
            // IndexOutOfRangeException, and a NULL value makes Convert.ToInt32 throw
            // InvalidCastException.
            return Convert.ToInt32(DBHelper.ExecuteSP(null, "", "GetTokenExpriseSeconds", paras).Tables[0].Rows[0]["UseSecond"]);
        }


        


        /// <summary>
        /// 获取登录信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetUserLoginInfo(int UserId,int StoreId)
        {
            // Returns every login row for the user in that store, possibly none.
            string strCommand = "select * from " + GlobalConfig.UserLoginTb + " where user_id=" + UserId+ " and store_id="+ StoreId;
            return DBHelper.GetDataTable(null, strCommand);
        }

        /// <summary>
        /// 获取登录信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetUserLoginInfo(string token)
        {
            string strCommand = "select * from " + GlobalConfig.UserLoginTb + " where token=@token";
            // Matches on the exact token. A null token becomes an empty string, so it matches only
            // rows whose token is empty.
            return DBHelper.GetDataTable(null, strCommand, new SqlParameter[] { new SqlParameter("@token", token ?? string.Empty) });
        }
        /// <summary>
        /// 根据Token获取User Info
        /// </summary>
        /// <returns></returns>
        public DataTable GetUserInfoByToken(string token)
        {
            // The join pairs a user with login rows for the same user and store, so the result
            // carries columns from both tables for the token's owner.
            string strCommand = "select * from " + GlobalConfig.UserTb + " a," + GlobalConfig.UserLoginTb 
                + " b where a.id =b.user_id and a.store_id=b.store_id  and b.token=@token";
            return DBHelper.GetDataTable(null, strCommand, new SqlParameter[] { new SqlParameter("@token", token ?? string.Empty) });
        }


        public WxUser GetUserInfoByOpenId(string OpenId)
        {
            string strCommand = "select * from " + GlobalConfig.UserTb  + " where wechat_open_id=@openId";
            DataTable dtTable = DBHelper.GetDataTable(null, strCommand, new SqlParameter[] { new SqlParameter("@openId", OpenId ?? string.Empty) });
            // Only the first matching user is returned; null means no user has this openId.
            if (dtTable.Rows.Count == 0) {
                return null;
            }
            return new WxUser(dtTable.Rows[0]);
        }

        /// <summary>
        /// 用户登录
        /// </summary>
        /// <returns></returns>
        public WxUser RegisterUserWithUser(UserInfo userInfo, WxOpenIdAndSessionKey wxOpenId, WxAccessToken wxAccessToken)
        {
            // The openId is DES-encrypted into the password parameter, while the raw openId is
            // also passed as wxOpenId.
            string openID = DESEncrypt.Encrypt(wxOpenId.openid);
            // The store comes from GlobalConfig.AppId, not from the caller, and an unknown app id
            // throws before anything is written.
            string storeID = GetStoreIDByAppId(GlobalConfig.AppId).ToString();


            SqlParameter[] paras = new SqlParameter[]
            {
                new SqlParameter ("@type",1),
                new SqlParameter ("@username",userInfo.nickname),
                new SqlParameter ("@password",openID),   //注意：唯一性来自openID，为了与之前的网站兼容，采用password字段当作密码生成唯一性的字符串，加密之后存储
                new SqlParameter ("@Gender",userInfo.gender),
                new SqlParameter ("@auth_key",wxOpenId.session_key),
                new SqlParameter ("@Token",wxAccessToken.access_token),
                new SqlParameter ("@wxOpenId",wxOpenId.openid),
                new SqlParameter ("@wxUnionId",userInfo.unionId),
                new SqlParameter ("@NickName",userInfo.nickname),
                new SqlParameter ("@AvatarUrl",userInfo.avatarUrl),
                new SqlParameter ("@StoreId",storeID)
            };

            // UserInsert runs through ExecuteSP so the row it returns can be read back as the
            // user. Null is returned when it returns no rows.
            DataTable dt = DBHelper.ExecuteSP(null, "", "UserInsert", paras).Tables[0];
            WxUser user = null;
            if (dt.Rows.Count > 0) {
                user = new WxUser(dt.Rows[0]);  
            }

            return user;
        }

        /// <summary>
        /// 用户注册
        /// </summary>
        /// <returns></returns>
        public int RegisterUser(UserInfo userInfo, WxOpenIdAndSessionKey wxOpenId, WxAccessToken wxAccessToken)
        {
            string openID = DESEncrypt.Encrypt(wxOpenId.openid);
            string storeID = GetStoreIDByAppId(GlobalConfig.AppId).ToString();


            SqlParameter[] paras = new SqlParameter[]
            {
                new SqlParameter ("@type",1),
                 new SqlParameter ("@username",userInfo.nickname),
                new SqlParameter ("@password",openID),   //注意：唯一性来自openID，为了与之前的网站兼容，采用password字段当作密码生成唯一性的字符串，加密之后存储
                new SqlParameter ("@Gender",userInfo.gender),
                new SqlParameter ("@auth_key",wxOpenId.session_key),
                new SqlParameter ("@Token",wxAccessToken.access_token),
                new SqlParameter ("@wxOpenId",wxOpenId.openid),
                new SqlParameter ("@wxUnionId",userInfo.unionId),
                new SqlParameter ("@NickName",userInfo.nickname),
                new SqlParameter ("@AvatarUrl",userInfo.avatarUrl),
                new SqlParameter ("@StoreId",storeID)
            };

            // Same parameters as RegisterUserWithUser, but run through ExecuteSPNoQuery, so null
            // values go out as DBNull and only the affected-row count comes back.
            return DBHelper.ExecuteSPNoQuery(null, "UserInsert", paras);
        }

        /// <summary>
        /// 查询热销商品详情
        /// </summary>
        /// <param name="storeId"></param>
        public goods[] GetHotGoodsById(int StoreId)
        {
            goods[] hotGoods = null;

            // Loads every goods row of the store flagged hot_cakes=1. The result is null when no
            // row matches either query.
            var strCommand = "select * from " + GlobalConfig.GoodsTb
                + " where hot_cakes=1 and store_id=" + StoreId;


            DataTable table = DBHelper.GetDataTable(null, strCommand);
            if (table.Rows.Count > 0)
            {
                hotGoods = new goods[table.Rows.Count];

                for (var i = 0; i < table.Rows.Count; i++)
                {
                    goods good = new goods(table.Rows[i]);
                    hotGoods[i] = good;
                }
            }
            else
            {
                strCommand = "select top 1 * from " + GlobalConfig.GoodsTb
                               + " where hot_cakes=1 and store_id=" + StoreId;

                table = DBHelper.GetDataTable(null, strCommand);

                if (table.Rows.Count > 0)
                {
                    hotGoods = new goods[table.Rows.Count];
                    for (int i = 0; i < table.Rows.Count; i++) {
                        goods good = new goods(table.Rows[i]);
                        hotGoods[i] = good;
                    }
                }
            }

            return hotGoods;
        }

        public goodsList  GetGoodListByPages(int storeid, int catid, int page, int pageSize) {
            goodsList goodsAll=null;

            SqlParameter[] paras = new SqlParameter[]
            {
                new SqlParameter ("@StoreID",storeid),
                new SqlParameter ("@CatID",catid),
                new SqlParameter ("@Page",page),
                new SqlParameter ("@PageSize",pageSize)
            };

            DataTable goodsDT = DBHelper.ExecuteSP(null, GlobalConfig.GoodsTb, "GoodsListPageGet", paras).Tables[0];
            if (goodsDT.Rows.Count > 0)
            {
               // goodsList receives the raw rows plus the store and category ids. An empty page
               // returns null instead of an empty list.
               goodsAll= new goodsList(storeid,catid,goodsDT.Rows);
            }

            return goodsAll;
        }

        public goodsList GetHotGoodList(int storeid, int type) {
            goodsList goodsAll=null;

            SqlParameter[] _paras = new SqlParameter[]
              {
            new SqlParameter ("@StoreID",storeid),
            new SqlParameter ("@Type",type)
                };
            //根据类型取出某个类别的热销产品
            DataTable goodsDT = DBHelper.ExecuteSP(null, GlobalConfig.GoodsTb, "GoodsListHotGet", _paras).Tables[0];
            if (goodsDT.Rows.Count > 0)
            {
                goodsAll = new goodsList();
                goodsAll.storeId = storeid;
                // The list's catId is fixed at -1, and its goods are built row by row from the
                // GoodsListHotGet result.
                goodsAll.catId = -1;

                goods[] goodsArray = new goods[goodsDT.Rows.Count];
                for (int k = 0; k < goodsDT.Rows.Count; k++)
                {
                    goods good = new goods(goodsDT.Rows[k]);
                    goodsArray[k] = good;
                }

                goodsAll.goodsdata = goodsArray;
            }

            return goodsAll;
        }

        /// <summary>
        /// Runs the same GoodsListHotGet call as GetHotGoodList but returns the bare goods array,
        /// or null when empty.
        /// </summary>
        public goods[] GetHotGoodsList(int storeid, int type)
        {
            goods[] goodsAll=null;

            SqlParameter[] _paras = new SqlParameter[]
              {
            new SqlParameter ("@StoreID",storeid),
            new SqlParameter ("@Type",type)
                };
            //根据类型取出某个类别的热销产品
            DataTable goodsDT = DBHelper.ExecuteSP(null, GlobalConfig.GoodsTb, "GoodsListHotGet", _paras).Tables[0];
            if (goodsDT.Rows.Count > 0)
            {
                goodsAll = new goods[goodsDT.Rows.Count];
                for (int k = 0; k < goodsDT.Rows.Count; k++)
                {
                    goods good = new goods(goodsDT.Rows[k]);
                    goodsAll[k] = good;
                }

            }

            return goodsAll;

        }
        //获取类目信息 
        public DataTable GetCategoryList(string storeid)
        {

            // Returns only top-level categories (parent_id=0) that are neither deleted nor hidden,
            // ordered by sort. storeid is bound as a string, and null becomes an empty string.
            string strCommand = "select * from " + GlobalConfig.CategoryTb + " where store_id=@storeid and parent_id=0 and is_delete=0 and is_show=1 order by sort ";

            return DBHelper.GetDataTable(null, strCommand, new SqlParameter[] { new SqlParameter("@storeid", storeid ?? string.Empty) });

        }

        /// <summary>
        /// 获取店铺优惠券
        /// </summary>
        /// <param name="storeid"></param>
        /// <returns></returns>
        public StoreCoupon[] GetCouponList(int storeid)
        {
            StoreCoupon[] Coupons = null;
            DataTable dt = null;

            // Returns every non-deleted coupon of the store, or null when there are none.
            String strCommand = "select * from " + GlobalConfig.CouponTb + " where store_id=" + storeid + " and is_delete=0 ";

            dt = DBHelper.GetDataTable(null, strCommand);
            if (dt.Rows.Count > 0)
            {
                Coupons = new StoreCoupon[dt.Rows.Count];
                for (int i = 0;i< dt.Rows.Count;i++) {
                    StoreCoupon info = new StoreCoupon(dt.Rows[i]);
                    Coupons[i] = info;
                }

            }

            return Coupons;
        }

        public StoreCoupon GetCouponsDetail(int ID)
        {
            StoreCoupon Coupon = null;
            DataTable dt = null;

            // Returns one coupon by id, ignoring deleted ones; null when absent or deleted.
            String strCommand = "select * from " + GlobalConfig.CouponTb + " where id=" + ID + " and is_delete=0 ";

            dt = DBHelper.GetDataTable(null, strCommand);
            if (dt.Rows.Count > 0)
            {
                Coupon = new StoreCoupon(dt.Rows[0]);
            }

            return Coupon;
        }

        public int FetchCoupons(int ID, string token)
        {
            SqlParameter[] paras = new SqlParameter[]
            {
                new SqlParameter ("@ID",ID),
                new SqlParameter ("@Token",token)
            };

            // The procedure receives the coupon id and the caller's login token; the return value
            // is its affected-row count.
            return DBHelper.ExecuteSPNoQuery(null, "UserCouponInsertByToken", paras);

        }

        public StoreCoupon[] GetUserCoupons(string token, int Status)
        {
            StoreCoupon[] couponsByStatus = null;
           
            SqlParameter[] paras = new SqlParameter[]
           {
                new SqlParameter ("@Token",token),
                new SqlParameter ("@Status",Status)

           };

            // The procedure returns the user's coupon rows for this status. Their coupon_id values
            // are then joined into an IN list, for example 3, 7 and 9 giving "id in(3,7,9)".
            var tab = DBHelper.ExecuteSP(null, GlobalConfig.CouponTb, "UserCouponGetByToken", paras).Tables[0];

            if (tab.Rows.Count >0) {
                string strIDs = "";
                for (int i = 0; i < tab.Rows.Count; i++) {
                    strIDs = strIDs + tab.Rows[i]["coupon_id"].ToString();
                    if (i != tab.Rows.Count - 1) {
                        strIDs = strIDs + ",";
                    }
                }
                string strRelCommand = "select * from " + GlobalConfig.CouponTb + " where id in(" + strIDs + ")";
                // The detail query returns each coupon row once, however often its id repeats, and
                // in no guaranteed order.
                DataTable relTab = DBHelper.GetDataTable(null, strRelCommand);

                if (relTab.Rows.Count> 0)
                {
                    couponsByStatus = new StoreCoupon[relTab.Rows.Count];
                    for (int i = 0;i< relTab.Rows.Count;i++) {
                        StoreCoupon info = new StoreCoupon(relTab.Rows[i]);
                        couponsByStatus[i] = info;
                    }
                }
            }

            return couponsByStatus;
        }

        //获取用户地址列表

        public Address[] GetUserAddress(string Token, int Type)
        {

            Address[] Addresses = null;

            SqlParameter[] paras = new SqlParameter[]
            {
                new SqlParameter ("@Token",Token),
                new SqlParameter("@Type",Type)
            };

            // Token and Type pass straight to GetUserAddress. Each returned row becomes an
            // Address, and no rows gives null.
            var tab = DBHelper.ExecuteSP(null, GlobalConfig.AddressTb, "GetUserAddress", paras).Tables[0];

            if (tab.Rows.Count > 0)
            {
                //取出off的联系人信息
                Addresses = new Address[tab.Rows.Count];
                for (int i =0;i< tab.Rows.Count;i++) {
                    Address info = new Address(tab.Rows[i]);
                    Addresses[i] = info;
                }
            }

            return Addresses;
        }


        //删除地址
        public int DeleteUserAddress(int ID, string Token) {

            SqlParameter[] paras = new SqlParameter[2];
            paras[0] = new SqlParameter("@ID", ID);
            paras[1] = new SqlParameter("@Token", Token);
            // Returns the affected-row count from DeleteUserAddress, which receives both the
            // address id and the token.
            return DBHelper.ExecuteSPNoQuery(null, "DeleteUserAddress", paras);

        }
    }
}
