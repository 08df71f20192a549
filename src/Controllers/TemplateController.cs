/*
 * Template-message routes that return fixed strings. GetMsgTem is bound to a literal path whose
 * last segment is the text formId, so the formId value comes from the query string. The
 * conventional Get, Post, Put and Delete actions do no work.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
namespace OKPlatform.Controllers
{
    public class TemplateController : ApiController
    {
        [Route("api/template-msg/wxa/formId")]
        [HttpGet]
        public string GetMsgTem(int formId)
        {
            return "valueTEST";
        }
        public IEnumerable<string> Get()
        {
            return new string[] { "value1", "value2" };
        }

        public string Get(int id)
        {
            return "value";
        }

        public void Post([FromBody]string value)
        {
        }

        public void Put(int id, [FromBody]string value)
        {
        }

        public void Delete(int id)
        {
        }
    }
}
