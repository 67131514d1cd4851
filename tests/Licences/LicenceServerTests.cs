/*
 * Calls the local licence server directly, through the SOAP client at Server.TechURL and through
 * Server.LicenceService, checking that signature checks and storing are refused and that
 * initialising and listing return empty strings.
 */
using Splash.Repo2;
using Xunit;

namespace Splash.Tests
{
    public class LicenceServerTests : IClassFixture<LicenceServerFixture>
    {
        [Fact]
        public void ServerRefusesEveryLicence()
        {
            Repo2SoapClient client = new Repo2SoapClient("Repo2Soap", Server.TechURL + "repo2.asmx");
            Assert.StartsWith("Licence refused", client.CheckLicenceSignature("##name##data##signature##"));
            using (var service = Server.LicenceService())
            {
                Assert.Equal("", service.Initialise());
                Assert.Equal("", service.GetAll());
                Assert.StartsWith("Licence refused", service.Store("contact", "creator", "en", "licence", false));
            }
        }
    }
}
