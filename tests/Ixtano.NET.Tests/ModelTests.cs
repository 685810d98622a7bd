/*
 * Turns sample API JSON into DTOs and checks the field mapping. It checks which ProductDto fields
 * count for Distinct. It also checks that IxtanoConfig reads snake_case JSON names and survives an
 * XmlSerializer round trip.
 */
using Clients.Ixtano.Interfaces;
using Clients.Ixtano.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;

namespace Clients.Ixtano.Tests
{
    public class ModelTests
    {
        [Fact]
        public void OrganizationBecomesDto()
        {
            var payload = JObject.Parse(@"{""data"":[{""id"":7,""iikoId"":""5d1c3a2e-8f3b-4c1a-9e2d-1f0a6b7c8d9e"",""name"":""Chilonzor"",
                ""inn"":""301234567"",""restaurantAddress"":""Bunyodkor 1"",""deliveryFiscalTimes"":{""monday"":[""10:00"",""23:00""]},
                ""pickUpFiscalTimes"":{""sunday"":[""11:00"",""22:00""]}}],""status"":200,""success"":true}");

            // The "data" array is read as Organization models, and then the single item is wrapped
            // in a DTO.
            var dto = new OrganizationDto(payload["data"].ToObject<Organization[]>().Single());

            // Id comes from iikoId, the GUID, not from the numeric id 7.
            Assert.Equal(Guid.Parse("5d1c3a2e-8f3b-4c1a-9e2d-1f0a6b7c8d9e"), dto.Id);
            Assert.Equal("Bunyodkor 1", dto.Address);
            // Fiscal times are kept per weekday as an array of strings.
            Assert.Equal(new[] { "10:00", "23:00" }, dto.DeliveryFiscalTimes.Monday);
            Assert.Equal(new[] { "11:00", "22:00" }, dto.PickUpFiscalTimes.Sunday);
        }

        [Fact]
        public void ProductsBecomeDistinctDtos()
        {
            // There are three rows with one product id. Row two differs from row one only in
            // units. Row three differs only in classCode.
            var payload = JObject.Parse(@"{""data"":[
                {""IikoProductId"":""0b7f4c1e-1a2b-4c3d-8e9f-0a1b2c3d4e5f"",""iikoName"":""Cola"",""classCode"":""02202001"",""barcode"":""1"",""units"":""pcs""},
                {""IikoProductId"":""0b7f4c1e-1a2b-4c3d-8e9f-0a1b2c3d4e5f"",""iikoName"":""Cola"",""classCode"":""02202001"",""barcode"":""1"",""units"":""l""},
                {""IikoProductId"":""0b7f4c1e-1a2b-4c3d-8e9f-0a1b2c3d4e5f"",""iikoName"":""Cola"",""classCode"":""02202002"",""barcode"":""1"",""units"":""pcs""}
                ],""message"":null,""success"":true}");

            var products = payload["data"].ToObject<Product[]>().Select(item => new ProductDto(item)).Distinct().ToList();

            // Only two DTOs remain. This shows that units do not take part in equality, while
            // classCode, exposed as Ikpu, does.
            Assert.Equal(new[] { "02202001", "02202002" }, products.Select(item => item.Ikpu));
            // Distinct keeps the first of the equal items, so "pcs" wins over "l".
            Assert.Equal("pcs", products[0].Units);
        }

        [Fact]
        public void SettingsReadFromJsonAndXml()
        {
            // Keys are snake_case, so this checks the JSON property names mapped onto
            // IxtanoConfig.
            var json = JsonConvert.DeserializeObject<IxtanoConfig>(
                @"{""organization_token"":""o"",""organization_url"":""http://org"",""menu_token"":""m"",""menu_url"":""http://menu"",""terminal_id"":""t1""}");
            var serializer = new XmlSerializer(typeof(IxtanoConfig));
            var writer = new StringWriter();
            // The object read from JSON is written to XML and then read back, so each value must
            // survive both formats.
            serializer.Serialize(writer, json);

            IIxtanoConfig config = (IxtanoConfig)serializer.Deserialize(new StringReader(writer.ToString()));

            // The values are compared in order through the interface, which covers all five
            // settings.
            Assert.Equal(new[] { "o", "http://org", "m", "http://menu", "t1" },
                new[] { config.OrganizationToken, config.OrganizationUrl, config.MenuToken, config.MenuUrl, config.TerminalId });
        }
    }
}
