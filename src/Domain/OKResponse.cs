/*
 * Envelope for API answers: a status code, an item count, a payload object and a message text.
 */
namespace OKPlatform.Domain
{
    public class OKResponse
    {
        public RespneCode code { get; set; }
        public int count { get; set; }
        public object data { get; set; }
        public string msg { get; set; }
    }
}
