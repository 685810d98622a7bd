/*
 * Covers logging and error handling in the typed and untyped Execute extensions. Each call writes
 * exactly one log event. The event is Information on success and Error on an HTTP error status, a
 * canceled request or a thrown exception. Header values appear only masked. When the client is set
 * to throw, the exception still comes back inside the response. A null client or request raises
 * ArgumentNullException.
 */
using Clients.Ixtano.Extensions;
using Clients.Ixtano.Models;
using RestSharp;
using RichardSzalay.MockHttp;
using Serilog.Events;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Clients.Ixtano.Tests
{
    public class ExecuteTests
    {
        private readonly MockHttpMessageHandler server = new MockHttpMessageHandler();
        /// <summary>
        /// One sink gathers the events of every logger made in a test, so counts cover all calls in
        /// that test.
        /// </summary>
        private readonly ListSink sink = new ListSink();

        [Fact]
        public void ExecuteReturnsDataAndLogsInformation()
        {
            this.server.When(Caller.Url + "/products").Respond("application/json", "{\"iikoName\":\"Pizza\"}");
            var client = Caller.Client(this.server);

            var typed = client.Execute<Product>(new RestRequest("products"), Caller.Logger(this.sink));
            var plain = client.Execute(new RestRequest("products"), Caller.Logger(this.sink));

            Assert.Equal("Pizza", typed.Data.Name);
            Assert.Equal("{\"iikoName\":\"Pizza\"}", plain.Content);
            // Two calls give two events, one for each call.
            Assert.Equal(2, this.sink.Events.Count);
            Assert.All(this.sink.Events, e => Assert.Equal(LogEventLevel.Information, e.Level));
            // The message starts with the method and the quoted resource path.
            Assert.StartsWith("Get \"/products\"", this.sink.Events[0].RenderMessage());
        }

        [Fact]
        public void HeaderValueIsLoggedOnlyMasked()
        {
            this.server.When(Caller.Url + "/products").Respond("application/json", "{}");
            var request = new RestRequest("products").AddHeader("Authorization", "secret-token");

            Caller.Client(this.server).Execute<Product>(request, Caller.Logger(this.sink));

            // Assert.Single also checks that the request produced exactly one event.
            var message = Assert.Single(this.sink.Events).RenderMessage();
            Assert.Contains("***", message);
            // The raw token value must not appear anywhere in the rendered message.
            Assert.DoesNotContain("secret-token", message);
        }

        [Fact]
        public void HttpErrorStatusLogsError()
        {
            this.server.When(Caller.Url + "/products").Respond(HttpStatusCode.InternalServerError);

            var response = Caller.Client(this.server).Execute(new RestRequest("products"), Caller.Logger(this.sink));

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Equal(LogEventLevel.Error, Assert.Single(this.sink.Events).Level);
        }

        [Fact]
        public void CanceledRequestLogsResponseTimedOut()
        {
            // Throwing TaskCanceledException from the handler makes the request look canceled.
            this.server.When(Caller.Url + "/products").Throw(new TaskCanceledException());

            Caller.Client(this.server).Execute<Product>(new RestRequest("products"), Caller.Logger(this.sink));

            var logEvent = Assert.Single(this.sink.Events);
            Assert.Equal(LogEventLevel.Error, logEvent.Level);
            // A canceled request is reported with the fixed "Response timed out." text, not the
            // exception's own message.
            Assert.EndsWith("failed: Response timed out.", logEvent.RenderMessage());
        }

        [Fact]
        public void ThrownExceptionComesBackInResponse()
        {
            this.server.When(Caller.Url + "/products").Throw(new HttpRequestException("down"));
            // With throwOnAnyError the client would rethrow; the asserts show Execute returns the
            // error in the response instead.
            var client = Caller.Client(this.server, throwOnAnyError: true);

            var typed = client.Execute<Product>(new RestRequest("products"), Caller.Logger(this.sink));
            var plain = client.Execute(new RestRequest("products"), Caller.Logger(this.sink));

            Assert.IsType<HttpRequestException>(typed.ErrorException);
            // The untyped overload gives the exception message as ErrorMessage.
            Assert.Equal("down", plain.ErrorMessage);
            Assert.All(this.sink.Events, e => Assert.Equal(LogEventLevel.Error, e.Level));
        }

        [Fact]
        public void NullClientOrRequestIsRefused()
        {
            var logger = Caller.Logger(this.sink);

            // The cast gives the null a type, so the call binds to the extension method.
            Assert.Throws<ArgumentNullException>(() => ((RestClient)null).Execute<Product>(new RestRequest("products"), logger));
            Assert.Throws<ArgumentNullException>(() => Caller.Client(this.server).Execute(null, logger));
        }
    }
}
