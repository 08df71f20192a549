/*
 * Checks the version, configuration, banner, category, navigation, sample product and admin
 * password actions through Site. Each test seeds rows under its own store id and then asserts on
 * envelope fields. Some actions answer a bare JSON value rather than an envelope string, and those
 * tests read Site.Text instead.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace OKPlatform.Tests
{
    public class SiteTests
    {
        [Fact]
        public void VersionIsTheAppsRelease()
        {
            // The version action answers a JSON string, so the raw body includes the quotes.
            Assert.Equal("\"20190606\"", Site.Text("api/config/version"));
        }

        [Fact]
        public void ConfigNamesTheStoreOfTheWeChatApp()
        {
            // A WeChat app row comes first, then a store that points at it by id. The config
            // lookup goes from AppId to that store.
            long app = Convert.ToInt64(Site.Sql("insert into okmall_wechat_app (app_id) values ('wx-config')"));
            Site.Sql("insert into okmall_store (name, wechat_app_id) values ('Tea House', @p0)", app);

            // key=mallName answers the store's name as data, and key=store answers the whole store
            // object, whose Name is read. An AppId with no app row answers a failure message.
            Assert.Equal("Tea House", (string)Site.Get("api/config/get-value?key=mallName&AppId=wx-config")["data"]);
            Assert.Equal("Tea House", (string)Site.Get("api/config/get-value?key=store&AppId=wx-config")["data"]["Name"]);
            Assert.Equal("Get config info fail", (string)Site.Get("api/config/get-value?key=mallName&AppId=wx-none")["msg"]);
        }

        [Fact]
        public void BannersOfTheIndexPageAndNoneForTheApp()
        {
            Site.Sql("insert into okmall_banner (store_id, title, pic_url) values (103, 'Spring', 's.png')");

            var index = Site.Get("api/banner/list?Type=index&StoreId=103");
            // Type=index lists the banner with count 1, while Type=app for the same store answers
            // code 1, NoData.
            Assert.Equal(1, (int)index["count"]);
            Assert.Equal("s.png", (string)index["data"][0]["PicUrl"]);
            Assert.Equal(1, (int)Site.Get("api/banner/list?Type=app&StoreId=103")["code"]);
        }

        [Fact]
        public void CategoriesAreTheShownTopLevelOnesBySort()
        {
            // Of the five rows, only Veg and Fruit are top-level (parent 0), shown and not
            // deleted. Child, Hidden and Gone each fail one of those conditions.
            Site.Sql("insert into okmall_category (store_id, parent_id, name, sort, is_show, is_delete) values "
                + "(104, 0, 'Veg', 2, 1, 0), (104, 0, 'Fruit', 1, 1, 0), (104, 7, 'Child', 0, 1, 0), (104, 0, 'Hidden', 0, 0, 0), (104, 0, 'Gone', 0, 1, 1)");

            var list = Site.Get("api/Category/list?storeid=104");
            // The list is ordered by ascending sort, so Fruit (1) comes before Veg (2).
            Assert.Equal(new[] { "Fruit", "Veg" }, list["data"].Select(c => (string)c["name"]));
            // A store with no categories answers a failure message.
            Assert.Equal("Get category fail", (string)Site.Get("api/Category/list?storeid=1040")["msg"]);
        }

        [Fact]
        public void DeletedCategoryIsGone()
        {
            long id = Convert.ToInt64(Site.Sql("insert into okmall_category (store_id, name) values (105, 'Old')"));

            // The answer is not checked; the test only requires the row to be gone.
            Site.Send(HttpMethod.Post, "api/Category/delete?id=" + id);

            Assert.Equal(0L, Site.Sql("select count(*) from okmall_category where id=@p0", id));
        }

        [Fact]
        public void NavigationListIsTheAskedStores()
        {
            Site.Sql("insert into okmall_navi (store_id, name, pic_name) values (106, 'Home', 'home.png')");

            var navi = Site.Get("api/Navi?storeid=106");
            // The parsed answer is the Navi object itself, so StoreId and Navis are top-level
            // fields rather than inside data.
            Assert.Equal(106, (int)navi["StoreId"]);
            Assert.Equal("home.png", (string)navi["Navis"][0]["picname"]);
        }

        [Fact]
        public void NavigationItemById()
        {
            long id = Convert.ToInt64(Site.Sql("insert into okmall_navi (store_id, name, pic_name) values (107, 'Cart', 'cart.png')"));

            // The item's JSON text contains its name, and an unknown id answers the literal null.
            Assert.Contains("\"name\":\"Cart\"", Site.Text("api/Navi/" + id));
            Assert.Equal("null", Site.Text("api/Navi/999999"));
        }

        [Fact]
        public void NavigationItemsAreAddedChangedAndRemoved()
        {
            // Items are added by posting a whole Navi with one item. The new row's id is then
            // found by its store and name.
            Site.Send(HttpMethod.Post, "api/Navi", new { StoreId = 108, Navis = new[] { new { name = "Mine", picname = "me.png" } } });
            long id = Convert.ToInt64(Site.Sql("select id from okmall_navi where store_id=108 and name='Mine'"));

            // PUT replaces both name and picname, and the select matches only if both have
            // changed.
            Site.Send(HttpMethod.Put, "api/Navi/" + id, new { name = "Me", picname = "me2.png" });
            Assert.Equal("me2.png", Site.Sql("select pic_name from okmall_navi where id=@p0 and name='Me'", id));

            Site.Send(HttpMethod.Delete, "api/Navi/" + id);
            Assert.Equal(0L, Site.Sql("select count(*) from okmall_navi where id=@p0", id));
        }

        [Fact]
        public void SampleProducts()
        {
            // The product actions answer a raw JSON array of three sample products and a single
            // product by id. An id outside them gives a 404 status.
            Assert.Equal(3, JArray.Parse(Site.Text("api/Product")).Count);
            Assert.Contains("Yo-yo", Site.Text("api/Product/2"));
            Assert.Equal(HttpStatusCode.NotFound, Site.Send(HttpMethod.Get, "api/Product/9").StatusCode);
        }

        [Fact]
        public void AdminPasswordIsDesText()
        {
            // The action answers a JSON string holding Base64 DES output. Decrypting it with the
            // constant used as both key and IV must give the expected plain text, matching
            // DESEncrypt.
            byte[] text = Convert.FromBase64String(JsonConvert.DeserializeObject<string>(Site.Text("api/user/userpaw")));
            byte[] key = Encoding.UTF8.GetBytes("okmall01");
            using (var des = new DESCryptoServiceProvider())
            {
                Assert.Equal("admin", Encoding.UTF8.GetString(des.CreateDecryptor(key, key).TransformFinalBlock(text, 0, text.Length)));
            }
        }
    }
}
