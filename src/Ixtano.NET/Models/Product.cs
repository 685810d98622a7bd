/*
 * Maps product records from JSON, whose field names carry an iiko prefix, onto Product.
 * ProductsData wraps them in an envelope, and each converts into ProductDto. ProductDto defines
 * value equality and a matching hash code, so equal products collapse in hash-based collections.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Clients.Ixtano.Models
{
    public sealed class Product
    {
        [JsonProperty("IikoProductId")] public Guid ProductId { get; set; }

        [JsonProperty("IikoProductParentId")] public Guid? ParentId { get; set; }

        [JsonProperty("iikoNumber")] public string Number { get; set; }

        [JsonProperty("iikoCode")] public string Code { get; set; }

        [JsonProperty("iikoName")] public string Name { get; set; }

        [JsonProperty("iikoProductType")] public string ProductType { get; set; }

        [JsonProperty("iikoCookingPlaceType")] public string CookingPlaceType { get; set; }

        [JsonProperty("iikoMainUnit")] public string MainUnit { get; set; }

        [JsonProperty("iikoProductCategoryName")] public string CategoryName { get; set; }

        [JsonProperty("classCode")] public string ClassCode { get; set; }

        [JsonProperty("barcode")] public string Barcode { get; set; }

        [JsonProperty("units")] public string Units { get; set; }
    }

    public sealed class ProductDto
    {
        public Guid Id { get; set; }

        public string Ikpu { get; set; }

        public string PackageCode { get; set; }

        public string Name { get; set; }

        public string Units { get; set; }

        /// <summary>
        /// ClassCode becomes Ikpu and Barcode becomes PackageCode; the other Product fields are
        /// dropped.
        /// </summary>
        public ProductDto(Product item)
        {
            this.Id = item.ProductId;
            this.Ikpu = item.ClassCode;
            this.Name = item.Name;
            this.PackageCode = item.Barcode;
            this.Units = item.Units;
        }

        /// <summary>
        /// Anything that is not a ProductDto, including null, casts to null and compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as ProductDto);
        }

        /// <summary>
        /// Units is left out, so products differing only in Units are equal. GetHashCode combines
        /// the same four fields, keeping equal objects on equal hashes.
        /// </summary>
        private bool Equals(ProductDto that)
        {
            // General equality check
            return that != null &&
                   Object.Equals(this.Id, that.Id)
                   && this.Ikpu == that.Ikpu
                   && this.PackageCode == that.PackageCode
                   && this.Name == that.Name;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return HashCode.Combine(this.Id, this.Name, this.Ikpu, this.PackageCode);
            }
        }
    }

    internal class ProductsData
    {
        [JsonProperty("data")]
        public List<Product> Products { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }
    }
}
