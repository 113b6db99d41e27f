/*
 * Sends authenticated GET and POST calls to the API at the configured base URL and turns the JSON
 * replies into typed objects. A token is first obtained through the authentication service, with a
 * small retry loop, unless the caller passes one in. Every request carries the same bearer token
 * and app headers. Failing status codes become specific exception types, and transport failures
 * become NoInternetException. Each call builds and disposes its own HttpClient, so no connection
 * state is shared between calls and the methods can be called in any order.
 */
using ElraLor.Common.DependancyService;
using ElraLor.Common.Utils;
using ElraLor.Configuration;
using ElraLor.Interfaces;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Logger = ElraLor.Common.Utils.Logger;

namespace ElraLor.Services
{
    /// <summary>
    /// Holds only the configuration and authentication service given at construction; every request
    /// reads the base URL from the configuration at call time.
    /// </summary>
    internal class Client : IClient
    {
        private IConfiguration _configuration;
        private IAuthenticationService _authenticationService;

        /// <summary>
        /// Neither argument is checked for null, so a missing dependency only shows up as a
        /// NullReferenceException on the first request.
        /// </summary>
        public Client(IConfiguration configuration, IAuthenticationService authenticationService)
        {
            _configuration = configuration;
            _authenticationService = authenticationService;
        }

        /// <summary>
        /// With the default retry of 2 the loop makes up to three token attempts (x = 0, 1, 2)
        /// before giving up.
        /// </summary>
        public async Task<AuthenticationResult> GetAuthenticationResult(int retry = 2)
        {
            try
            {
                AuthenticationResult result = null;

                for (int x = 0; x <= retry; x++)
                {
                    try
                    {
                        var userContext = await _authenticationService.AcquireToken();
                        // A null user context counts as success here: the loop stops and the
                        // method returns null, which callers then treat as no token.
                        result = userContext?.AuthenticationResult;
                        break;
                    }
                    catch
                    {
                        // Earlier failures are swallowed so the loop can try again; only the
                        // exception from the last attempt reaches the caller.
                        if (x >= retry)
                            throw;
                    }
                }

                // Null is returned if the service returned no context, or if retry is negative and
                // the loop never ran.
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Gets a token itself, then sends a GET and deserializes the body into T; the overload
        /// further down does the same with a token the caller supplies.
        /// </summary>
        public async Task<T> GetSecureAsync<T>(string apiUrl, bool forceRefreshToken = false)
        {
            try
            {
                AuthenticationResult ar = null;

                try
                {
                    // Any token failure is logged and dropped here, so it ends up as the
                    // TokenFetchException below instead of the original error.
                    ar = await GetAuthenticationResult();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(GetSecureAsync), typeof(Client).ToString());
                }

                if (ar != null)
                {

                    // The 50000 ms timeout gives each request 50 seconds; when HttpClient times
                    // out it throws TaskCanceledException, which falls through to the general
                    // catch and is rethrown as it is.
                    using (HttpClient client = new HttpClient
                    {
                        Timeout = TimeSpan.FromMilliseconds(50000)
                    })
                    {
                        // The URL is plain string concatenation, so the base URL or apiUrl must
                        // supply the separating slash: "/api/" plus "items" gives "/api/items".
                        using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, _configuration.ApiBaseUrl + apiUrl))
                        {
                            // These headers are set on the request message; the device header
                            // below goes on the client's default headers, and both sets are merged
                            // when the request is sent.
                            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", ar.AccessToken);
                            request.Headers.Add("app_name", "ElraLor");
                            request.Headers.Add("api_version", "1.0");
                            request.Headers.Add("lang_code", DependencyService.Get<ILocalize>().GetCurrentCultureInfo().TwoLetterISOLanguageName);
                            request.Headers.Add("app_version", AppInfo.VersionString);
                            request.Headers.Add("Connection", "close");

                            // On any platform other than iOS or Android no app_device_os header is
                            // sent.
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                client.DefaultRequestHeaders.Add("app_device_os", "iOS");
                            }
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                client.DefaultRequestHeaders.Add("app_device_os", "Android");

                            }

                            using (var response = await client.SendAsync(request))
                            {
                                // Only 410, 403 and 504 get their own exception types; every other
                                // failure, 401 included, becomes a plain Exception carrying the
                                // reason phrase.
                                if (!response.IsSuccessStatusCode)
                                {
                                    switch (response.StatusCode)
                                    {
                                        case HttpStatusCode.Gone:
                                            throw new ItemNoLongerExistsException(response.ReasonPhrase);

                                        case HttpStatusCode.Forbidden:
                                            throw new NoAccessException(response.ReasonPhrase);

                                        case HttpStatusCode.GatewayTimeout:
                                            throw new DeviceDidNotReplyException(response.ReasonPhrase);

                                        default:
                                            throw new Exception(response.ReasonPhrase);

                                    }
                                }

                                // The body is read in full as a string before deserialization, so
                                // a body that does not fit T throws from JsonConvert inside the
                                // general catch.
                                var result = await response.Content.ReadAsStringAsync();
                                return JsonConvert.DeserializeObject<T>(result);

                            }
                        }
                    }
                }
                else
                {
                    // This is thrown inside the outer try, but it is neither a WebException nor an
                    // HttpRequestException, so it reaches the caller unchanged.
                    throw new TokenFetchException("Not Able to acquire token - Ask user to login");
                }

            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                // DNS, connection and socket failures from SendAsync lose their original details
                // here; callers only see the fixed message.
                throw new NoInternetException("Could not contact API - No Internet");
            }
            catch (Exception ex)
            {
                // Rethrowing with a bare throw keeps the original stack trace for the status and
                // token exceptions raised above.
                var message = ex.Message;
                throw;
            }

        }

        /// <summary>
        /// jString is sent as the raw UTF-8 JSON body; the caller must serialize it, and the reply
        /// is deserialized into T.
        /// </summary>
        public async Task<T> PostSecureAsync<T>(string apiUrl, string jString)
        {
            try
            {
                AuthenticationResult ar = null;

                try
                {
                    ar = await GetAuthenticationResult();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(PostSecureAsync), typeof(Client).ToString());
                }

                if (ar != null)
                {

                    using (HttpClient client = new HttpClient
                    {
                        Timeout = TimeSpan.FromMilliseconds(50000)
                    })
                    {
                        // PostAsync takes no request message, so all headers go on the client's
                        // default headers instead; this works only because the client lives for a
                        // single call.
                        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", ar.AccessToken);
                        client.DefaultRequestHeaders.Add("app_name", "ElraLor");
                        client.DefaultRequestHeaders.Add("api_version", "1.0");
                        client.DefaultRequestHeaders.Add("lang_code", DependencyService.Get<ILocalize>().GetCurrentCultureInfo().TwoLetterISOLanguageName);
                        client.DefaultRequestHeaders.Add("app_version", AppInfo.VersionString);
                        client.DefaultRequestHeaders.Add("Connection", "close");

                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            client.DefaultRequestHeaders.Add("app_device_os", "iOS");
                        }
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            client.DefaultRequestHeaders.Add("app_device_os", "Android");

                        }


                        var content = new StringContent(jString, Encoding.UTF8, "application/json");
                        // Uses the same base URL concatenation and status-code mapping as the GET
                        // path.
                        using (var response = await client.PostAsync(_configuration.ApiBaseUrl + apiUrl, content))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                switch (response.StatusCode)
                                {
                                    case HttpStatusCode.Gone:
                                        throw new ItemNoLongerExistsException(response.ReasonPhrase);

                                    case HttpStatusCode.Forbidden:
                                        throw new NoAccessException(response.ReasonPhrase);

                                    case HttpStatusCode.GatewayTimeout:
                                        throw new DeviceDidNotReplyException(response.ReasonPhrase);

                                    default:
                                        throw new Exception(response.ReasonPhrase);
                                }
                            }

                            var result = await response.Content.ReadAsStringAsync();
                            return JsonConvert.DeserializeObject<T>(result);
                        }
                    }

                }
                else
                {
                    throw new TokenFetchException("Not Able to acquire token - Ask user to login");
                }

            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                throw new NoInternetException("Could not contact API - No Internet");
            }
            catch (Exception ex)
            {
                // The message goes only to the console before the exception is rethrown; it is not
                // sent to Logger.
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Works like PostSecureAsync, but a success status is the only result: the response body
        /// is never read.
        /// </summary>
        public async Task PostSecureAsyncNoRes(string apiUrl, string jString)
        {
            try
            {
                AuthenticationResult ar = null;

                try
                {
                    ar = await GetAuthenticationResult();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(PostSecureAsyncNoRes), typeof(Client).ToString());
                }

                if (ar != null)
                {

                    using (HttpClient client = new HttpClient
                    {
                        Timeout = TimeSpan.FromMilliseconds(50000)
                    })
                    {
                        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", ar.AccessToken);
                        client.DefaultRequestHeaders.Add("app_name", "ElraLor");
                        client.DefaultRequestHeaders.Add("api_version", "1.0");
                        client.DefaultRequestHeaders.Add("lang_code", DependencyService.Get<ILocalize>().GetCurrentCultureInfo().TwoLetterISOLanguageName);
                        client.DefaultRequestHeaders.Add("app_version", AppInfo.VersionString);
                        client.DefaultRequestHeaders.Add("Connection", "close");

                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            client.DefaultRequestHeaders.Add("app_device_os", "iOS");
                        }
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            client.DefaultRequestHeaders.Add("app_device_os", "Android");

                        }


                        var content = new StringContent(jString, Encoding.UTF8, "application/json");
                        using (var response = await client.PostAsync(_configuration.ApiBaseUrl + apiUrl, content))
                        {
                            // A failing status still throws the same mapped exceptions, so
                            // completing without an exception means the server returned a 2xx
                            // code.
                            if (!response.IsSuccessStatusCode)
                            {
                                switch (response.StatusCode)
                                {
                                    case HttpStatusCode.Gone:
                                        throw new ItemNoLongerExistsException(response.ReasonPhrase);

                                    case HttpStatusCode.Forbidden:
                                        throw new NoAccessException(response.ReasonPhrase);

                                    case HttpStatusCode.GatewayTimeout:
                                        throw new DeviceDidNotReplyException(response.ReasonPhrase);

                                    default:
                                        throw new Exception(response.ReasonPhrase);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Reached when token acquisition failed or returned null; the failure was
                    // already logged in the catch above.
                    throw new TokenFetchException("Not Able to acquire token - Ask user to login");
                }

            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                // Same mapping as the other methods: network-level failures become
                // NoInternetException, and everything else is rethrown below.
                throw new NoInternetException("Could not contact API - No Internet");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Skips GetAuthenticationResult and uses the token the caller passes, so the caller is
        /// responsible for its expiry; the request logic otherwise matches the first GET overload.
        /// </summary>
        public async Task<T> GetSecureAsync<T>(string apiUrl, AuthenticationResult ar, bool forceRefreshToken = false)
        {
            try
            {
                // A null token is treated the same way as a failed fetch and ends in
                // TokenFetchException.
                if (ar != null)
                {

                    using (HttpClient client = new HttpClient
                    {
                        Timeout = TimeSpan.FromMilliseconds(50000)
                    })
                    {
                        using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, _configuration.ApiBaseUrl + apiUrl))
                        {
                            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", ar.AccessToken);
                            request.Headers.Add("app_name", "ElraLor");
                            request.Headers.Add("api_version", "1.0");
                            request.Headers.Add("lang_code", DependencyService.Get<ILocalize>().GetCurrentCultureInfo().TwoLetterISOLanguageName);
                            request.Headers.Add("app_version", AppInfo.VersionString);
                            request.Headers.Add("Connection", "close");

                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                // As in the first GET overload, the device header is added on the
                                // client while the other headers go on the request.
                                client.DefaultRequestHeaders.Add("app_device_os", "iOS");
                            }
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                client.DefaultRequestHeaders.Add("app_device_os", "Android");

                            }

                            using (var response = await client.SendAsync(request))
                            {
                                if (!response.IsSuccessStatusCode)
                                {
                                    switch (response.StatusCode)
                                    {
                                        case HttpStatusCode.Gone:
                                            throw new ItemNoLongerExistsException(response.ReasonPhrase);

                                        case HttpStatusCode.Forbidden:
                                            throw new NoAccessException(response.ReasonPhrase);

                                        case HttpStatusCode.GatewayTimeout:
                                            throw new DeviceDidNotReplyException(response.ReasonPhrase);

                                        default:
                                            throw new Exception(response.ReasonPhrase);

                                    }
                                }

                                var result = await response.Content.ReadAsStringAsync();
                                return JsonConvert.DeserializeObject<T>(result);

                            }
                        }
                    }
                }
                else
                {
                    // This exception leaves through the general catch unchanged; only WebException
                    // and HttpRequestException are translated.
                    throw new TokenFetchException("Not Able to acquire token - Ask user to login");
                }

            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                // Timeouts surface as TaskCanceledException and are not caught by this filter, so
                // they are not reported as NoInternetException.
                throw new NoInternetException("Could not contact API - No Internet");
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
