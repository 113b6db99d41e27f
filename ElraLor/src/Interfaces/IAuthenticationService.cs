using System.Threading.Tasks;
using ElraLor.Model;

namespace ElraLor.Interfaces
{
    /// <summary>
    /// Sign-in flows; each returns a UserContext describing the resulting sign-in state.
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>
        /// Returns AuthenticationResult from IdentityService Tenant
        /// represent a users authentication result.
        /// </summary>
        /// <returns></returns>
        Task<UserContext> SignInAsync();

        /// <summary>
        /// Returns AquireToken result from IdentityService Tenant
        /// </summary>
        /// <returns></returns>
        Task<UserContext> AcquireToken();

        /// <summary>
        /// Signs out the user.
        /// </summary>
        /// <returns></returns>
        Task<UserContext> SignOutAsync();

        /// <summary>
        /// Edits profile.
        /// </summary>
        /// <returns></returns>
        Task<UserContext> EditProfileAsync();

        /// <summary>
        /// Resets password.
        /// </summary>
        /// <returns></returns>
        Task<UserContext> ResetPasswordAsync();
    }
}
