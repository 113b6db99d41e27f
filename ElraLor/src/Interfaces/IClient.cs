using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Identity.Client;


namespace ElraLor.Interfaces
{
    /// <summary>
    /// Http client to communicate with the API.
    /// </summary>
    public interface IClient
    {
        /// <summary>
        /// Gets the secure resource.
        /// </summary>
        /// <typeparam name="T">The model type.</typeparam>
        /// <param name="apiUrl">The API URL.</param>
        /// <param name="forceRefreshToken">if set to <c>true</c> [force refresh token].</param>
        /// <returns>Task&lt;T&gt;.</returns>
        Task<T> GetSecureAsync<T>(string apiUrl, bool forceRefreshToken = false);
              
        /// <summary>
        /// Posts to the secure API resource.
        /// </summary>
        /// <typeparam name="T">The model type.</typeparam>
        /// <param name="apiUrl">The API URL.</param>
        /// <param name="jString">The j string.</param>
        /// <returns>Task&lt;T&gt;.</returns>
        Task<T> PostSecureAsync<T>(string apiUrl, string jString);

        /// <summary>
        /// Posts to the secure API resource without returning result.
        /// </summary>
        /// <param name="apiUrl">The API URL.</param>
        /// <param name="jString">The j string.</param>
        /// <returns>Task.</returns>
        Task PostSecureAsyncNoRes(string apiUrl, string jString);

        /// <summary>
        /// Gets the secure resource.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="apiUrl">The API URL.</param>
        /// <param name="ar">The <see cref="AuthenticationResult"/>.</param>
        /// <param name="forceRefreshToken">if set to <c>true</c> [force refresh token].</param>
        /// <returns>Task&lt;T&gt;.</returns>
        Task<T> GetSecureAsync<T>(string apiUrl, AuthenticationResult ar, bool forceRefreshToken = false);
    }
}
