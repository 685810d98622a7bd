/*
 * Checks CachedExecute with MockHttp in place of the server. Two equal requests reach the server
 * once and the second gets the stored data. A 500 response is not stored, so both calls go out. An
 * explicit key stores the returned response object under that key.
 */
using Clients.Ixtano.Extensions;
using Clients.Ixtano.Models;
using LazyCache;
using RestSharp;
using RichardSzalay.MockHttp;
using System;
using System.Net;
using Xunit;

namespace Clients.Ixtano.Tests
{
    public class CachedExecuteTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test counts matches on its own
        /// handler.
        /// </summary>
        private readonly MockHttpMessageHandler server = new MockHttpMessageHandler();
        private readonly IAppCache appCache = new CachingService();

        [Fact]
        public void CachedExecuteSendsSameRequestOnce()
        {
            var request = this.server.When(Caller.Url + "/products").Respond("application/json", "{\"iikoName\":\"Pizza\"}");
            var client = Caller.Client(this.server);
            var logger = Caller.Logger(new ListSink());

            client.CachedExecute<Product>(new RestRequest("products").AddQueryParameter("page", "1"), logger, this.appCache);
            // This is a second, separate RestRequest with the same resource and query. The single
            // match below shows the cache hit does not need the same request instance.
            var response = client.CachedExecute<Product>(new RestRequest("products").AddQueryParameter("page", "1"), logger, this.appCache);

            Assert.Equal("Pizza", response.Data.Name);
            Assert.Equal(1, this.server.GetMatchCount(request));
        }

        [Fact]
        public void UnsuccessfulResponseIsNotKept()
        {
            var request = this.server.When(Caller.Url + "/products").Respond(HttpStatusCode.InternalServerError);
            var client = Caller.Client(this.server);

            // A null logger is accepted here.
            client.CachedExecute<Product>(new RestRequest("products"), null, this.appCache);
            client.CachedExecute<Product>(new RestRequest("products"), null, this.appCache);

            // Two matches mean the failed response was not kept for the second call.
            Assert.Equal(2, this.server.GetMatchCount(request));
        }

        [Fact]
        public void GivenKeyIsUsed()
        {
            this.server.When(Caller.Url + "/products").Respond("application/json", "{\"iikoName\":\"Pizza\"}");

            // The caller-chosen key "menu" and a one-minute lifetime are passed instead of the
            // defaults.
            var response = Caller.Client(this.server).CachedExecute<Product>(new RestRequest("products"), null, this.appCache, "menu", TimeSpan.FromMinutes(1));

            // Assert.Same requires the cached entry to be the very instance that was returned, not
            // a copy.
            Assert.Same(response, this.appCache.Get<RestResponse<Product>>("menu"));
        }
    }
}
