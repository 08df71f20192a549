/*
 * Status codes. success and FAIL are aliases equal to Success (0) and Error (2), so each
 * serializes as the same number as its original.
 */
namespace OKPlatform.Domain
{
    public enum RespneCode
    {
        Success = 0,
        success = Success,
        NoData = 1,
        Error = 2,
        FAIL = Error,
        PARAM_EMPTY = 3,
        CONNECT_FAIL = 4,
        NEED_UPDATE = 5,
        UNBIND_USER = 6,
        MOBILE_BIND = 7
    }
}
