// Stand-in for the phone's browser on the B2C sign-in pages: asks on the text screen what a page asks, then follows the redirect.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;

namespace ElraLor.Host
{
    public sealed class PhoneBrowser : ICustomWebUi
    {
        readonly Func<string, Task<string>> prompt;
        readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        /// <param name="prompt">Asks the person a question on the screen; null as the answer closes the browser.</param>
        public PhoneBrowser(Func<string, Task<string>> prompt)
        {
            this.prompt = prompt;
        }

        public async Task<Uri> AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken)
        {
            var page = PhoneNetwork.Rewrite(authorizationUri);
            while (true)
            {
                using var response = await client.GetAsync(page, cancellationToken);
                var location = response.Headers.Location;
                if (location != null)
                {
                    location = location.IsAbsoluteUri ? location : new Uri(page, location);
                    if (location.AbsoluteUri.StartsWith(redirectUri.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
                        return location;
                    page = PhoneNetwork.Rewrite(location);
                    continue;
                }
                if (!response.IsSuccessStatusCode)
                    throw new MsalServiceException("sign_in_page_error", $"The sign-in page answered {(int)response.StatusCode}: {await response.Content.ReadAsStringAsync()}");

                // The page asks for values, one "field|question" a line; the answers go back in the query.
                var query = HttpUtility.ParseQueryString(page.Query);
                foreach (var line in (await response.Content.ReadAsStringAsync()).Split('\n', StringSplitOptions.RemoveEmptyEntries))
                {
                    var field = line.Split('|', 2);
                    var answer = await prompt(field[1]);
                    if (answer == null)
                        throw new MsalClientException(MsalError.AuthenticationCanceledError, "The sign-in page was closed.");
                    query[field[0]] = answer.Trim();
                }
                page = new UriBuilder(page) { Query = query.ToString() }.Uri;
            }
        }
    }
}
