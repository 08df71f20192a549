/*
 * Exercises the goods, coupon and shipping-address endpoints end to end. Each test inserts its own
 * rows through Site.Sql, calls the site through Site.Get, Site.Post or Site.Text, and checks the
 * answer. Distinct store ids and tokens keep rows left behind by other tests from matching. User
 * creates a store-1 user together with a login token, and Address attaches addresses to that user.
 * The last test also calls stored procedures directly through DBHelper.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using MySqlConnector;
using Xunit;

namespace OKPlatform.Tests
{
    public class GoodsTests
    {
        /// <summary>
        /// Inserts one goods row in category 5 at price 9.9. An insert returns no row, so Site.Sql
        /// hands back its new id. attr defaults to an empty spec array, and hot sets hot_cakes.
        /// </summary>
        static long Goods(int store, string name, string attr = "[]", int hot = 0)
        {
            return Convert.ToInt64(Site.Sql("insert into okmall_goods (store_id, cat_id, name, price, attr, hot_cakes) values (@p0, 5, @p1, 9.9, @p2, @p3)", store, name, attr, hot));
        }

        // a user of store 1 logged in with this token
        static long User(string token)
        {
            // The token doubles as wechat_open_id, which keeps each test's user row distinct.
            long user = Convert.ToInt64(Site.Sql("insert into okmall_user (store_id, wechat_open_id) values (1, @p0)", token));
            // The auth_login row is what ties the token to this user for the endpoints that take a
            // token.
            Site.Sql("insert into okmall_user_auth_login (store_id, user_id, token, login_time) values (1, @p0, @p1, now())", user, token);
            return user;
        }

        static long Address(long user, string province, int isDefault)
        {
            // Every address shares the same name, mobile, city, district and detail. Only province
            // and is_default vary, so the default address is told apart by its province.
            return Convert.ToInt64(Site.Sql("insert into okmall_address (user_id, name, mobile, province, city, district, detail, is_default) "
                + "values (@p0, 'Li', '138', @p1, 'SZ', 'NS', 'Rd 1', @p2)", user, province, isDefault));
        }

        [Fact]
        public void GoodsPageAndPastTheEnd()
        {
            Goods(211, "Apple");
            Goods(211, "Pear");
            Goods(211, "Plum");

            // Page 2 with pageSize 2 skips two rows and leaves one. With insertion order Apple,
            // Pear, Plum, only Plum remains.
            var page = Site.Get("api/Goods/list?storeid=211&catid=5&page=2&pageSize=2");
            Assert.Equal(new[] { "Plum" }, page["data"].Select(g => (string)g["name"]));
            // Page 3 starts past all three rows, and the empty page is reported as a failure
            // message, not as an empty list.
            Assert.Equal("Get goods list fail", (string)Site.Get("api/Goods/list?storeid=211&catid=5&page=3&pageSize=2")["msg"]);
        }

        [Fact]
        public void PriceOfASpec()
        {
            // Two specs are stored in the attr array, whose index 0 is the first spec.
            long id = Goods(212, "Tea", "[{\"name\":\"50g\",\"price\":8,\"amount\":3},{\"name\":\"100g\",\"price\":15.5,\"amount\":7}]");

            // typeId=1 selects the second spec, 100g at 15.5 with amount 7.
            var price = Site.Get("api/Goods/Price?goodsId=" + id + "&typeId=1");
            Assert.Equal("100g", (string)price["name"]);
            Assert.Equal(15.5m, (decimal)price["price"]);
            Assert.Equal(7m, (decimal)price["amount"]);
            // An unknown goods id yields the JSON string "" as the raw body, not an envelope.
            Assert.Equal("\"\"", Site.Text("api/Goods/Price?goodsId=999999&typeId=0"));
        }

        [Fact]
        public void GoodsDetailWithCommentsAndPictures()
        {
            long id = Goods(213, "Honey");
            // One comment and two pictures are attached to the new goods.
            Site.Sql("insert into okmall_order_comment (goods_id, user_id, content) values (@p0, 1, 'sweet')", id);
            Site.Sql("insert into okmall_goods_pic (goods_id, pic_url) values (@p0, 'h1.png'), (@p0, 'h2.png')", id);

            var info = Site.Get("api/Goods?id=" + id)["data"];
            Assert.Equal("Honey", (string)info["basicInfo"]["name"]);
            Assert.Equal("sweet", (string)info["comment"]["comments"][0]["content"]);
            // The pictures come back in insertion order.
            Assert.Equal(new[] { "h1.png", "h2.png" }, info["pics"].Select(p => (string)p["picurl"]));
            Assert.Equal("get good info fail", (string)Site.Get("api/Goods?id=999999")["msg"]);
            // A MySqlException raised by the database passes through DBHelper.ExecuteSP to the
            // caller; here the call names GoodsInfoGetMissing.
            Assert.Throws<MySqlException>(() => DBHelper.ExecuteSP(null, "", "GoodsInfoGetMissing", new[] { new MySqlParameter("@GoodsID", id) }));
        }

        [Fact]
        public void HotGoodsOfTheStore()
        {
            // Only the row with hot_cakes 1 should be listed as hot.
            Goods(214, "Hot", hot: 1);
            Goods(214, "Cold");

            Assert.Equal(new[] { "Hot" }, Site.Get("api/Goods/Hot?StoreId=214")["data"].Select(g => (string)g["name"]));
        }

        [Fact]
        public void CouponsListAndDetailLeaveOutDeleted()
        {
            long live = Convert.ToInt64(Site.Sql("insert into okmall_coupon (store_id, name) values (215, '5 off')"));
            // live leaves is_delete at its column default, while gone sets it to 1.
            long gone = Convert.ToInt64(Site.Sql("insert into okmall_coupon (store_id, name, is_delete) values (215, 'old', 1)"));

            // The deleted coupon is left out of the list, and its detail answers a failure
            // message.
            Assert.Equal(new[] { "5 off" }, Site.Get("api/Goods/CouponList?StoreId=215")["data"].Select(c => (string)c["Name"]));
            Assert.Equal("5 off", (string)Site.Get("api/Goods/CouponDetail?id=" + live)["data"]["Name"]);
            Assert.Equal("get fail", (string)Site.Get("api/Goods/CouponDetail?id=" + gone)["msg"]);
        }

        [Fact]
        public void FetchedCouponIsTheUsers()
        {
            long user = User("coupon-fetch");
            long coupon = Convert.ToInt64(Site.Sql("insert into okmall_coupon (store_id, name) values (1, '10 off')"));

            // The body carries the coupon id and the login token, and code 0 is Success.
            Assert.Equal(0, (int)Site.Post("api/Goods/CouponFetch", new { id = coupon, token = "coupon-fetch" })["code"]);
            // count(*) comes back as a long, hence 1L.
            Assert.Equal(1L, Site.Sql("select count(*) from okmall_user_coupon where user_id=@p0 and coupon_id=@p1", user, coupon));
            // Posting with no body answers code 3, PARAM_EMPTY.
            Assert.Equal(3, (int)Site.Post("api/Goods/CouponFetch")["code"]);
        }

        [Fact]
        public void MyCouponsInAStatus()
        {
            long user = User("coupon-mine");
            long coupon = Convert.ToInt64(Site.Sql("insert into okmall_coupon (store_id, name) values (1, 'used one')"));
            // A user_coupon row with status 1 links the user to the coupon.
            Site.Sql("insert into okmall_user_coupon (user_id, coupon_id, status) values (@p0, @p1, 1)", user, coupon);

            // Asking for status 1 lists the coupon. Status 0 has no rows and answers code 2
            // (Error), not NoData.
            Assert.Equal("used one", (string)Site.Get("api/Goods/MyCoupons?token=coupon-mine&status=1")["data"][0]["Name"]);
            Assert.Equal(2, (int)Site.Get("api/Goods/MyCoupons?token=coupon-mine&status=0")["code"]);
        }

        [Fact]
        public void DefaultAddress()
        {
            long user = User("address-default");
            Address(user, "BJ", 0);
            Address(user, "GD", 1);

            // The default is the address with is_default 1. Its address field joins province,
            // city, district and detail with no separator: GD, SZ, NS and Rd 1.
            Assert.Equal("GDSZNSRd 1", (string)Site.Get("api/user/shopaddress/default?token=address-default")["data"]["address"]);
        }

        [Fact]
        public void AddressList()
        {
            long user = User("address-list");
            Address(user, "BJ", 0);
            Address(user, "GD", 1);

            // count covers both addresses, whether default or not.
            Assert.Equal(2, (int)Site.Get("api/user/shopaddress/list?token=address-list")["count"]);
        }

        [Fact]
        public void OnlyTheUsersOwnAddressIsDeleted()
        {
            // Two users with one address each; the token address-delete belongs to the owner of
            // mine.
            long mine = Address(User("address-delete"), "GD", 1);
            long theirs = Address(User("address-other"), "GD", 1);

            // Deleting another user's address with this token fails and leaves that address in
            // place.
            Assert.Equal("delete fail", (string)Site.Post("api/user/shopaddress/delete?id=" + theirs + "&token=address-delete")["msg"]);
            Assert.Equal("delete success", (string)Site.Post("api/user/shopaddress/delete?id=" + mine + "&token=address-delete")["msg"]);
            // Only theirs remains, so the count over both ids is 1.
            Assert.Equal(1L, Site.Sql("select count(*) from okmall_address where id in (@p0, @p1)", mine, theirs));
            // ExecuteSPNoQuery also lets a MySqlException reach the caller.
            Assert.Throws<MySqlException>(() => DBHelper.ExecuteSPNoQuery(null, "DeleteUserAddressMissing", new[] { new MySqlParameter("@ID", theirs) }));
            // An InputOutput @ID parameter is accepted. With the owner's token, the call deletes
            // the row and returns 1.
            var id = new MySqlParameter("@ID", theirs) { Direction = ParameterDirection.InputOutput };
            Assert.Equal(1, DBHelper.ExecuteSPNoQuery(null, "DeleteUserAddress", new[] { id, new MySqlParameter("@Token", "address-other") }));
        }
    }
}
