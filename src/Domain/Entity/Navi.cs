/*
 * Data shapes for one store's navigation list and its items; the property names are the JSON keys
 * that clients read.
 */
namespace OKPlatform.Domain.Entity
{
    public class Navi
    {
        public int StoreId { get; set; }
        public Navitem[] Navis { get; set; }
    }

    public class Navitem
    {
        public int id { get; set; }
        public string name { get; set; }
        public string picname { get; set; }
    }
}
