/*
 * Holds process-wide settings as public static fields: table names built from a shared prefix, the
 * connection string, app credentials and token settings.
 */
using OKPlatform.Domain.Entity;
using System.Configuration;

namespace OKPlatform
{
    public class GlobalConfig
    {
        /// <summary>
        /// Static fields initialize in textual order, so AddTb must stay above every table name
        /// built from it, or those names lose the prefix.
        /// </summary>
        public static string AddTb = "okmall_";
        /// <summary>
        /// Read once at type initialization. A missing okmall entry makes ToString throw, which
        /// surfaces as TypeInitializationException on first use of GlobalConfig.
        /// </summary>
        public static string ConnStr = ConfigurationManager.ConnectionStrings["okmall"].ToString();
        public static string GoodsTb = AddTb + "goods";
        public static string UserTb = AddTb + "user";  
        public static string AddressTb = AddTb + "address";
        public static string CategoryTb = AddTb + "category";
        public static string StoreTb = AddTb + "store";

        public static string WxAPPTb = AddTb + "wechat_app";

        public static string UserLoginTb = AddTb + "user_auth_login";

        public static string StoreBannerTb = AddTb + "banner";

        public static string CouponTb = AddTb + "coupon";
        public static string NaviTb = AddTb + "navi";

        public static string AppId = "YOUR_WECHAT_APP_ID";
        public static string AppSecret = "YOUR_WECHAT_APP_SECRET";
        //主播登录账户保留字
        public static string currentUser = "admin";
        public static string currentUserId = "1";
        public static string allChar = "1,2,3,4,5,6,7,8,9,A,B,C,D,E,F,G,H,i,J,K,L,M,N,O,P,Q,R,S,T,U,V,W,X,Y,Z";

        public static int TokenExpireTime = 7200;
        public static int TokenLen = 98;
    }
}
