/*
 * Serves products from a fixed in-memory array of three entries, with no database access. Get(id)
 * returns the match through Ok, or a 404 through NotFound, and Get() returns the whole array. The
 * write actions leave the array unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Data.SqlClient;
using OKPlatform.Domain;
using OKPlatform.Domain.Entity;

namespace OKPlatform.Controllers
{
    public class ProductController : ApiController
    {
        /// <summary>
        /// 测试方法
        /// </summary>
        private Product[] products = new Product[]
        {
            new Product { Id = 1, Name = "Tomato Soup", Category = "Groceries", Price = 1, Discount = 0.88, Amount = 1000},
            new Product { Id = 2, Name = "Yo-yo", Category = "Toys", Price = 3.75M, Discount = 0.88, Amount = 1000 },
            new Product { Id = 3, Name = "Hammer", Category = "Hardware", Price = 16.99M, Discount = 0.88, Amount = 1000 }
        };

        public IHttpActionResult Get(int id)
        {
            // Ids are matched exactly. FirstOrDefault yields null for an unknown id, which leads
            // to the NotFound branch.
            var product = products.FirstOrDefault((p) => p.Id == id);
            if (product == null)
            {
                return NotFound();
            }
            return Ok(product);
        }

        public IEnumerable<Product> Get()
        {
            return products;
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
