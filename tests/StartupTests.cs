using System.IO;
using System.Linq;
using Xunit;

namespace Splash.Tests
{
    /// <summary>J1: the start, behind the licence gate</summary>
    [Collection("App")]
    public class StartupTests
    {
        private readonly AppFixture m_Fixture;

        public StartupTests(AppFixture fixture)
        {
            m_Fixture = fixture;
        }

        [Fact]
        public void StartReachesTheMainWindowWithTheUsersAndTheirSettingsWritten()
        {
            Assert.True(Licence.CurrentApplication.Valid);
            Assert.True(m_Fixture.Editor.Visible);
            Assert.NotNull(Config.SystemConfig);
            Assert.NotEmpty(Profile.Profiles);
            Assert.True(File.Exists(Path.Combine(m_Fixture.Root.ConfigFolder, "Profile_Teacher" + Profile.EXTENSION)));
            Assert.True(Profile.Profiles.All(profile => File.Exists(profile.MainFilePath)));
            Assert.True(Directory.Exists(Path.Combine(m_Fixture.Root.ConfigFolder, "Activities")));
            Assert.True(File.Exists(Path.Combine(m_Fixture.Folder, "log.txt")));
        }

        [Fact]
        public void ANewDocumentHasOneBlankPageShownInTheView()
        {
            m_Fixture.Reset();
            Document document = m_Fixture.Root.CurrentDocument;
            Assert.Equal(1, document.Count);
            Assert.True(document.Page(0).IsEmpty);
            Assert.Same(document.Page(0), m_Fixture.View.CurrentPage);
        }

        [Fact]
        public void ALicenceWithoutAValidSignatureIsRefused()
        {
            Licence licence = new Licence("##x##AAAA##BBBB##", false);
            Assert.False(licence.Valid);
            Assert.False(string.IsNullOrEmpty(licence.ErrorMessage));
        }
    }
}
