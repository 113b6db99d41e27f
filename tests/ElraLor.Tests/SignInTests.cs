// Sign up and sign in with Azure AD B2C (the stand-in cloud's sign-in pages).
using Xunit;

namespace ElraLor.Tests
{
    public class SignInTests
    {
        [Fact]
        public void ANewEmailSignsUpAcceptsTheTermsAndOpensTheSitesTab()
        {
            using var phone = new PhoneDriver();
            var screen = phone.SignUp();
            Assert.Contains("== SitesPage ==", screen);
        }
    }
}
