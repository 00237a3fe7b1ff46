using System;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;
using RenlaVik.Services;
using Xunit;

namespace RenlaVik.Tests
{
    /// <summary>
    /// Signing in: the user name step, then the password step, against the stand-in server.
    /// </summary>
    [Collection(StandInServerCollection.Name)]
    public class SignInTests
    {
        private readonly StandInServerFixture _fixture;

        public SignInTests(StandInServerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// A seeded user gets through both steps with an access token that has not expired; a
        /// wrong password answers a user without id, which the login page refuses.
        /// </summary>
        [Fact]
        public async Task SeededUserSignsInAndAWrongPasswordIsRefused()
        {
            var connector = new APIConnector();

            var details = await connector.LoginDetails("jdoe");
            Assert.Equal("jdoe", details.UserName);
            Assert.Equal("assets/images/sitekey/site-img07.jpg", details.SiteKey);
            Assert.True(details.PasswordSaltBool);

            var refused = await connector.VerifyPassword("jdoe", "not-the-password", false, false);
            Assert.True(string.IsNullOrEmpty(refused.UserId));
            Assert.False(refused.AccountLocked);

            var user = await connector.VerifyPassword("jdoe", "Welcome#2024", false, false);
            Assert.Equal("101", user.UserId);
            Assert.Equal("Employee", user.RoleName);
            Assert.True(new JwtSecurityTokenHandler().ReadJwtToken(user.Token).ValidTo > DateTime.UtcNow);
            Assert.Equal(0, _fixture.Server.State.FindUser("jdoe").FailedAttempts);
        }
    }
}
