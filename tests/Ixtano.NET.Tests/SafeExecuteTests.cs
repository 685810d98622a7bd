/*
 * Checks the retry loop in SafeExecute. A thrown request is retried until a good response arrives.
 * When retries run out, the last failure is returned, and the number of attempts is the retry
 * count plus one. The untyped overload returns an HTTP error status at once, without retrying.
 */
using Clients.Ixtano.Extensions;
using Clients.Ixtano.Models;
using RestSharp;
using RichardSzalay.MockHttp;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Clients.Ixtano.Tests
{
    public class SafeExecuteTests
    {
        private readonly MockHttpMessageHandler server = new MockHttpMessageHandler();
        private readonly ListSink sink = new ListSink();

        [Fact]
        public void SafeExecuteRetriesUntilGoodResponse()
        {
            // Expect queues responses in order, so the first two attempts throw and the third
            // succeeds.
            this.server.Expect(Caller.Url + "/products").Throw(new HttpRequestException("down"));
            this.server.Expect(Caller.Url + "/products").Throw(new HttpRequestException("down"));
            this.server.Expect(Caller.Url + "/products").Respond("application/json", "{\"iikoName\":\"Pizza\"}");

            var response = Caller.Client(this.server).SafeExecute<Product>(new RestRequest("products"), Caller.Logger(this.sink), 5, 0);

            Assert.Equal("Pizza", response.Data.Name);
            // This fails unless all three queued responses were used.
            this.server.VerifyNoOutstandingExpectation();
            // One "Request failed." event is logged for each failed attempt, two here.
            Assert.Equal(2, this.sink.Events.Count(e => e.MessageTemplate.Text.StartsWith("Request failed.")));
        }

        [Fact]
        public void LastFailureComesBackWhenRetriesRunOut()
        {
            var request = this.server.When(Caller.Url + "/products").Throw(new HttpRequestException("down"));

            var response = Caller.Client(this.server).SafeExecute<Product>(new RestRequest("products"), Caller.Logger(this.sink), 2, 0);

            Assert.IsType<HttpRequestException>(response.ErrorException);
            // A retry count of 2 gives 3 attempts: the first call plus two retries.
            Assert.Equal(3, this.server.GetMatchCount(request));
        }

        [Fact]
        public void UntypedSafeExecuteDoesNotRetryHttpErrorStatus()
        {
            var request = this.server.When(Caller.Url + "/products").Respond(HttpStatusCode.BadGateway);

            var response = Caller.Client(this.server).SafeExecute(new RestRequest("products"), Caller.Logger(this.sink), 3, 0);

            Assert.Equal(HttpStatusCode.BadGateway, response.StatusCode);
            // A single match shows that a 502 status alone does not trigger a retry in the untyped
            // overload.
            Assert.Equal(1, this.server.GetMatchCount(request));
        }
    }
}
