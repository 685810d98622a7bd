using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using RichardSzalay.MockHttp;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System.Collections.Generic;

namespace Clients.Ixtano.Tests
{
    /// <summary>
    /// Keeps the logged events in a list.
    /// </summary>
    public sealed class ListSink : ILogEventSink
    {
        public List<LogEvent> Events { get; } = new List<LogEvent>();

        public void Emit(LogEvent logEvent)
        {
            this.Events.Add(logEvent);
        }
    }

    /// <summary>
    /// A caller's RestClient and logger, with MockHttp in place of the Ixtano servers.
    /// </summary>
    internal static class Caller
    {
        /// <summary>
        /// The .test domain never resolves, and ConfigureMessageHandler sends every request to
        /// MockHttp instead of the network.
        /// </summary>
        public const string Url = "http://ixtano.test";

        /// <summary>
        /// throwOnAnyError lets tests check that thrown errors still come back inside the response.
        /// </summary>
        public static RestClient Client(MockHttpMessageHandler server, bool throwOnAnyError = false)
        {
            var client = new RestClient(new RestClientOptions(Url)
            {
                ConfigureMessageHandler = _ => server,
                ThrowOnAnyError = throwOnAnyError,
            });
            // Same serializer as the example program, so tests deserialize the way callers do.
            client.UseNewtonsoftJson();
            return client;
        }

        public static ILogger Logger(ListSink sink)
        {
            return new LoggerConfiguration().WriteTo.Sink(sink).CreateLogger();
        }
    }
}
