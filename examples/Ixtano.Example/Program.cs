using Clients.Ixtano.Extensions;
using Clients.Ixtano.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;
using System;
using System.IO;
using System.Linq;

namespace Clients.Ixtano.Example
{
    /// <summary>
    /// A caller's part: reads the settings, gets the products from the menu API and prints the distinct ones.
    /// Usage: dotnet run --project examples/Ixtano.Example -- &lt;settings file&gt; &lt;resource&gt;
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // args[0] is the settings file path and args[1] the resource; with fewer than two
            // arguments indexing throws IndexOutOfRangeException.
            var config = JsonConvert.DeserializeObject<IxtanoConfig>(File.ReadAllText(args[0]));
            var logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
            var client = new RestClient(config.MenuUrl);
            client.UseNewtonsoftJson();

            // The menu token goes into Authorization exactly as stored, with no scheme prefix
            // added.
            var request = new RestRequest(args[1]).AddHeader("Authorization", config.MenuToken);
            var response = client.SafeExecute<JObject>(request, logger);
            // Exit code 1 on any failure, with nothing printed.
            if (response.IsSuccessful == false)
                return 1;

            // ModelTests shows that rows differing only in units collapse here, and the first row
            // is kept.
            foreach (var product in response.Data["data"].ToObject<Product[]>().Select(item => new ProductDto(item)).Distinct())
                Console.WriteLine($"{product.Id} {product.Name} {product.Ikpu} {product.PackageCode} {product.Units}");
            return 0;
        }
    }
}
