// Stand-in for the phone's network as MSAL sees it: requests to the B2C host go to the stand-in cloud instead.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace ElraLor.Host
{
    public sealed class PhoneNetwork : IMsalHttpClientFactory
    {
        const string B2CHost = "login.microsoftonline.com";

        /// <summary>The stand-in cloud's address: the ELRALOR_SERVER_URL setting, by default http://localhost:5080.</summary>
        public static Uri ServerUrl => new Uri(Environment.GetEnvironmentVariable("ELRALOR_SERVER_URL") ?? "http://localhost:5080");

        readonly HttpClient client = new HttpClient(new ToServer());

        public HttpClient GetHttpClient() => client;

        /// <summary>The address a request for the B2C host really goes to; other addresses stay as they are.</summary>
        public static Uri Rewrite(Uri uri)
        {
            if (!string.Equals(uri.Host, B2CHost, StringComparison.OrdinalIgnoreCase))
                return uri;
            var server = ServerUrl;
            return new UriBuilder(uri) { Scheme = server.Scheme, Host = server.Host, Port = server.Port }.Uri;
        }

        sealed class ToServer : DelegatingHandler
        {
            public ToServer() : base(new HttpClientHandler())
            {
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                request.RequestUri = Rewrite(request.RequestUri);
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
