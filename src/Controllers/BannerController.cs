/*
 * Serves store banner data as a JSON string built from an OKResponse. GetBannerList picks a branch
 * by Type, loads banners for one store through OkDBHandle.GetStoreBannersByStoreId when asked for
 * the index page, and serializes the result with Json.NET.
 */
using OKPlatform.Domain;
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Web;
using System.Web.Http;

using Newtonsoft.Json.Linq;
using OKPlatform.Domain.Entity;
using Newtonsoft.Json;

namespace OKPlatform.Controllers
{
    public class BannerController : ApiController
    {
        class bannerRes {
            public string type { get; set;  }
            public string storeid { get; set; }
        }

        // GET: api/banner/list
        [Route("api/banner/list")]
        [HttpGet]
        public string GetBannerList(string Type, string StoreId)
        {
            OKResponse res = new OKResponse();

            // The match is exact and case-sensitive. Any Type other than "app", or "index" with an
            // empty StoreId, skips both branches and returns a fresh OKResponse serialized as is.
            if (Type == "app") {
                res.code = RespneCode.NoData;
                res.count = 0;
                res.data = null;
                res.msg = "No banner info";
            }
            else if (Type == "index" && !string.IsNullOrEmpty(StoreId) ) {
                OkDBHandle okDB = new OkDBHandle();
                // Convert.ToInt32 throws FormatException for a non-numeric StoreId, and that
                // exception leaves the action.
                StoreBanner[] bannerData = okDB.GetStoreBannersByStoreId(Convert.ToInt32(StoreId));

                // The null check is needed because GetStoreBannersByStoreId returns null, not an
                // empty array, when the store has no banners.
                if (bannerData!=null && bannerData.Length > 0)
                {
                    res.code = RespneCode.Success;
                    res.count = bannerData.Length;
                    res.data = bannerData;
                    res.msg = "get success";
                }
                else {
                    res.code = RespneCode.Error;
                    res.count = 0;
                    res.data = null;
                    res.msg = "get fail";

                }
            }

            return JsonConvert.SerializeObject(res);
        }

        // GET: api/Banner/5
        public string Get(int id)
        {
            return "value";
        }

        // POST: api/Banner
        public void Post([FromBody]string value)
        {
        }

        // PUT: api/Banner/5
        public void Put(int id, [FromBody]string value)
        {
        }

        // DELETE: api/Banner/5
        public void Delete(int id)
        {
        }
    }
}
