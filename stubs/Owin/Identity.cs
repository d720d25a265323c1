// Stand-in for Microsoft.AspNet.Identity and Microsoft.AspNet.Identity.Owin (not served here): the user
// interface, the authentication type names, GetUserId and the external login information.
using System.Security.Claims;
using System.Security.Principal;

namespace Microsoft.AspNet.Identity
{
    public interface IUser
    {
        string Id { get; }
        string UserName { get; set; }
    }

    public static class DefaultAuthenticationTypes
    {
        public const string ApplicationCookie = "ApplicationCookie";
        public const string ExternalCookie = "ExternalCookie";
    }

    public static class IdentityExtensions
    {
        public static string GetUserId(this IIdentity identity)
        {
            // A null identity gives null in this stub, unlike Microsoft.AspNet.Identity, which
            // throws ArgumentNullException.
            return (identity as ClaimsIdentity)?.FindFirst(ClaimTypes.NameIdentifier)?.Value;
        }
    }

    public sealed class UserLoginInfo
    {
        public UserLoginInfo(string loginProvider, string providerKey)
        {
            LoginProvider = loginProvider;
            ProviderKey = providerKey;
        }

        public string LoginProvider { get; }
        public string ProviderKey { get; }
    }
}

namespace Microsoft.AspNet.Identity.Owin
{
    public sealed class ExternalLoginInfo
    {
        public UserLoginInfo Login { get; set; }
        public string DefaultUserName { get; set; }
        public string Email { get; set; }
        public ClaimsIdentity ExternalIdentity { get; set; }
    }
}
