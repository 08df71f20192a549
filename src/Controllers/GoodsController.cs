/*
 * Serves goods and coupon data for a store, and most actions return their result as a JSON string.
 * Most actions follow one pattern. They fetch through OkDBHandle or DBHelper, fill an OKResponse
 * with code, count, data and msg, and serialize it with Json.NET. Every failure branch sets count
 * to 0 and data to null, so clients tell the outcomes apart by code and msg. GetPrice does not use
 * OKResponse: it returns a bare serialized goodsPrice, or an empty string when nothing matches.
 * Each action creates its own handles, and no state is shared between requests.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using OKPlatform.Domain;
using OKPlatform.Domain.Entity;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Web.Http;

namespace OKPlatform.Controllers
{
    public class GoodsController : ApiController
    {
        /// <summary>
        /// Passes storeid, catid, page and pageSize to GetGoodListByPages as given. The reported
        /// count is the length of the goodsdata array returned for this call.
        /// </summary>
        [Route("api/Goods/list/")]
        [HttpGet]
        public string Getlist(int storeid, int catid, int page,int pageSize)
        {
            OKResponse okresponse = new OKResponse();
            OkDBHandle okhandle = new OkDBHandle();
            
            goodsList myList = okhandle.GetGoodListByPages(storeid,catid,page,pageSize);
            // Only a null list counts as failure. A non-null list whose goodsdata is empty still
            // reports success with count 0.
            if (myList != null)
            {
                {
                    okresponse.code = RespneCode.success;
                    okresponse.count = myList.goodsdata.Length;
                    okresponse.data = myList.goodsdata;
                    okresponse.msg = "Get goods list success";
                }
            }
            else
            {
                okresponse.code = RespneCode.FAIL;
                okresponse.count = 0;
                okresponse.data = null;
                okresponse.msg = "Get goods list fail";
            }
            return JsonConvert.SerializeObject(okresponse);
        }

        /// <summary>
        /// Response shape for GetPrice: one attribute entry of a goods item, picked out by typeId
        /// and returned together with the ids that selected it.
        /// </summary>
        private class goodsPrice
        {
            public int goodsId { get; set; }
            public int typeId { get; set; }
            public string name { get; set; }
            public decimal price { get; set; }
            public decimal amount { get; set; }
        }
        [Route("api/Goods/Price")]
        [HttpGet]
        public string GetPrice(int goodsId,int typeId)
        {
            string strSql = "select * from " + GlobalConfig.GoodsTb + " where id=" + goodsId;
            DataTable dt = DBHelper.GetDataTable(null, strSql);
            // Every miss returns this empty string, whether the row is missing or the index is out
            // of range, so callers must test for an empty body rather than a response code.
            string strPrice = string.Empty;
            if (dt.Rows.Count > 0)
            {
                // Only the first row is used, and from it only the attr column, which
                // goodsattrinfo turns into the goodsattrs array read below.
                goodsattrinfo goodsInfo = new goodsattrinfo(goodsId, dt.Rows[0]["attr"].ToString());
                // typeId is a zero-based index into goodsattrs. With three attributes, typeId 0 to
                // 2 are accepted, while 3 or -1 return the empty string, the same as a missing
                // goods row.
                if (typeId < 0 || typeId >= goodsInfo.goodsattrs.Length) return strPrice;
                strPrice = JsonConvert.SerializeObject(new goodsPrice {
                    goodsId = goodsId,
                    typeId = typeId,
                    price = goodsInfo.goodsattrs[typeId].price,
                    name = goodsInfo.goodsattrs[typeId].name,
                    amount = goodsInfo.goodsattrs[typeId].amount
                });
              
            }
            return strPrice;
        }

        /// <summary>
        /// Builds the goods detail from one GoodsInfoGet stored procedure call. The code reads the
        /// result tables by position: table 0 for basic info, 1 for comments and 2 for scroll
        /// pictures.
        /// </summary>
        [Route("api/Goods")]
        [HttpGet]
        public string Get(int id)
        {
            OKResponse okresponse = new OKResponse();
            {
                // set params
                SqlParameter[] arrParams = new SqlParameter[]
                {
                   new SqlParameter("@GoodsID",id),
            };
                // get full api data & get Info form datasets
                DataSet ds = DBHelper.ExecuteSP(null, GlobalConfig.GoodsTb, "GoodsInfoGet", arrParams);
                // Table 0 alone decides success, and only its first row is used. Tables 1 and 2
                // are read only after it has at least one row.
                DataTable goodInfo = ds.Tables[0];
                goodsinfo goodsinfo = new goodsinfo();
                goodsinfo.goodsid = id;

                if (goodInfo!=null && goodInfo.Rows.Count > 0)
                {
                    // basic info
                    goodsinfo.basicInfo = new goods(goodInfo.Rows[0]);

                    // goods comment list
                    DataTable comment = ds.Tables[1];
                    // comment and pics are left unassigned when their tables are empty, so a goods
                    // item with no comments or pictures still succeeds.
                    if (comment.Rows.Count > 0)
                    {
                        goodsinfo.comment = new goodsCommentlist(comment);
                    }

                    // get scroll pic
                    DataTable pics = ds.Tables[2];
                    if (pics.Rows.Count > 0)
                    {
                        // The array is sized to the row count and filled by index, keeping the
                        // table's row order. id and goods_id go through Convert.ToInt32, which
                        // throws on a DBNull value.
                        goodsinfo.pics = new picInfo[pics.Rows.Count];
                        for (int i = 0; i < pics.Rows.Count; i++)
                        {
                            picInfo pic = new picInfo();
                            pic.id = Convert.ToInt32(pics.Rows[i]["id"]);
                            pic.goodsid = Convert.ToInt32(pics.Rows[i]["goods_id"]);
                            pic.picurl = pics.Rows[i]["pic_url"].ToString();
                            goodsinfo.pics[i] = pic;
                        }
                    }
                    okresponse.code = RespneCode.success;
                    // count is 1 because data is a single goodsinfo object, however many pictures
                    // or comments it holds.
                    okresponse.count = 1;
                    okresponse.data = goodsinfo;
                    okresponse.msg = "get good info success";
                }
                else
                {
                    okresponse.code = RespneCode.FAIL;
                    okresponse.count = 0;
                    okresponse.data = null;
                    okresponse.msg = "get good info fail";
                }
            }
            return JsonConvert.SerializeObject(okresponse);
        }

        /// <summary>
        /// Unlike Getlist, an empty array is treated as failure here. A store with no hot goods
        /// gets FAIL rather than success with count 0.
        /// </summary>
        [Route("api/Goods/Hot")]
        [HttpGet]
        public string GetHotGoods(int StoreId)
        {
            OkDBHandle okhandle = new OkDBHandle();
            {
                OKResponse okresponse = new OKResponse();
                goods[] hotGoods = okhandle.GetHotGoodsList(StoreId, 1);
                if (hotGoods != null && hotGoods.Length>0)
                {
                    okresponse.code = RespneCode.success;
                    okresponse.count = hotGoods.Length;
                    okresponse.data = hotGoods;
                    okresponse.msg = "get hot goods list success";
                }
                else
                {
                    okresponse.code = RespneCode.FAIL;
                    okresponse.count = 0;
                    okresponse.data = null;
                    okresponse.msg = "get hot goods list fail";
                }
                return JsonConvert.SerializeObject(okresponse);
            }
        }

        /// <summary>
        /// Same rule as GetHotGoods: a null result and an empty coupon array both return FAIL.
        /// </summary>
        [Route("api/Goods/CouponList")]
        [HttpGet]
        public string GetCouponsList(int StoreId)
        {
            OKResponse okresponse = new OKResponse();
            OkDBHandle okhandle = new OkDBHandle();
            StoreCoupon[] CouponList = okhandle.GetCouponList(StoreId);
            if (CouponList != null && CouponList.Length>0)
            {
                okresponse.code = RespneCode.success;
                okresponse.count = CouponList.Length;
                okresponse.data = CouponList;
                okresponse.msg = "get suuccess ";
            }
            else
            {
                okresponse.code = RespneCode.FAIL;
                okresponse.count = 0;
                okresponse.data = null;
                okresponse.msg = "get fail";
            }
            return JsonConvert.SerializeObject(okresponse);
        }

        /// <summary>
        /// Looks up one coupon by its id. Only a null result from GetCouponsDetail is reported as
        /// failure.
        /// </summary>
        [Route("api/Goods/CouponDetail")]
        [HttpGet]
        public string GetCouponsDetail(int id)
        {
            OKResponse okresponse = new OKResponse();
            OkDBHandle okhandle = new OkDBHandle();
            StoreCoupon coupons = okhandle.GetCouponsDetail(id);
            if (coupons!=null)
            {
                okresponse.code = RespneCode.success;
                okresponse.count = 1;
                okresponse.data = coupons;
                okresponse.msg = "get success";
            }
            else
            {
                okresponse.code = RespneCode.FAIL;
                okresponse.count = 0;
                okresponse.data = null;
                okresponse.msg = "get fail";
            }
            return JsonConvert.SerializeObject(okresponse);
        }

        /// <summary>
        /// Request body for CouponFetch: the coupon id and the caller's token.
        /// </summary>
        private class couponGet
        {
            public int id { get; set; }
            public string token { get; set; }
        }
        [Route("api/Goods/CouponFetch")]
        [HttpPost]
        public string CouponFetch([FromBody]object value)
        {
            OKResponse okresponse = new OKResponse();
            // A null body gets PARAM_EMPTY rather than FAIL, so clients can tell missing input
            // apart from a fetch that failed.
            if (value!=null)
            {
                couponGet getCoupon = JsonConvert.DeserializeObject<couponGet>(value.ToString());
                OkDBHandle okhandle = new OkDBHandle();
                // FetchCoupons returns a number. Any value above 0 is success, and 0 or less is
                // failure with no further distinction.
                if(okhandle.FetchCoupons(getCoupon.id, getCoupon.token)>0)
                {
                    okresponse.code = RespneCode.success;
                    okresponse.count = 1;
                    okresponse.data = null;
                    okresponse.msg = "领取成功";
                }   
                else
                {
                    okresponse.code = RespneCode.FAIL;
                    okresponse.count = 0;
                    okresponse.data = null;
                    okresponse.msg = "领取失败";
                }
            }
            else
            {
                okresponse.code = RespneCode.PARAM_EMPTY;
                okresponse.count = 0;
                okresponse.data = null;
                okresponse.msg = "传递参数为空";
            }
            return JsonConvert.SerializeObject(okresponse);
        }

        private class myCoupon
        {
            public int status { get; set; }
            public string token { get; set; }
        }
        [Route("api/Goods/MyCoupons")]
        [HttpGet]
        public string GetMyCoupons(string token, int status)
        {
            OKResponse okresponse = new OKResponse();
            {
                // Only a null token is rejected with PARAM_EMPTY; an empty string is still passed
                // on to GetUserCoupons.
                if (token != null)
                {
                    OkDBHandle okhandle = new OkDBHandle();
                    StoreCoupon[] coupons = okhandle.GetUserCoupons(token, status);
                    if (coupons != null && coupons.Length>0)
                    {
                        okresponse.code = RespneCode.success;
                        okresponse.count = coupons.Length;
                        okresponse.data = coupons;
                        okresponse.msg = "get success";
                    }
                    else
                    {
                        okresponse.code = RespneCode.FAIL;
                        okresponse.count = 0;
                        okresponse.data = null;
                        okresponse.msg = "获取失败";
                    }
                }
                else
                {
                    okresponse.code = RespneCode.PARAM_EMPTY;
                    okresponse.count = 0;
                    okresponse.data = null;
                    okresponse.msg = "传入参数为空";
                }
            }
            return JsonConvert.SerializeObject(okresponse);
        }
    }
}
