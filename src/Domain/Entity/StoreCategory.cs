/*
 * A plain category record; its lower-case property names, such as name, are the JSON keys clients
 * read.
 */
namespace OKPlatform.Domain.Entity
{
    public class StoreCategory
    {
        public int id { get; set; }
        public string name { get; set; }
        public int storeid { get; set; }
        public int pid { get; set; }
        public int sort { get; set; }
    }
}
