/*
 * Maps one shipping-address row into an Address by column name. Convert.ToInt32 throws on DBNull,
 * so id and the three region id columns must be non-null numbers. Text columns use ToString, which
 * turns DBNull into an empty string.
 */
using System;
using System.Data;

namespace OKPlatform.Domain.Entity
{
    public class Address
    {
        public Address(DataRow row)
        {
            Id = Convert.ToInt32(row["id"]);
            Name = row["name"].ToString();
            Mobile = row["mobile"].ToString();
            Province = row["province"].ToString();
            City = row["city"].ToString();
            District = row["district"].ToString();
            Detail = row["detail"].ToString();
            ProvinceId = Convert.ToInt32(row["province_id"]);
            CityId = Convert.ToInt32(row["city_id"]);
            DistrictId = Convert.ToInt32(row["district_id"]);
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string District { get; set; }
        public string Detail { get; set; }
        public int ProvinceId { get; set; }
        public int CityId { get; set; }
        public int DistrictId { get; set; }
    }
}
