/*
 * Checks the state the application reaches after start-up through the shared AppFixture: a valid
 * licence, the visible editor, profiles, config files and the log on disk, and a blank first
 * document. One test rewrites the current profile file as another copy of the program would. It
 * then simulates a pupil returning after two minutes away, showing the outside change is applied.
 * The profile file and setting are restored in a finally. The last test builds a licence straight
 * from text to check that it is refused.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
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
            // The teacher's profile file must exist under the config folder, in addition to every
            // loaded profile's own main file, which is checked next.
            Assert.True(File.Exists(Path.Combine(m_Fixture.Root.ConfigFolder, "Profile_Teacher" + Profile.EXTENSION)));
            Assert.True(Profile.Profiles.All(profile => File.Exists(profile.MainFilePath)));
            Assert.True(Directory.Exists(Path.Combine(m_Fixture.Root.ConfigFolder, "Activities")));
            // The log is expected in the fixture's folder, not in the config folder.
            Assert.True(File.Exists(Path.Combine(m_Fixture.Folder, "log.txt")));
        }

        [Fact]
        public void ANewDocumentHasOneBlankPageShownInTheView()
        {
            // Reset gives a fresh current document, so pages left by earlier tests do not affect
            // the count.
            m_Fixture.Reset();
            Document document = m_Fixture.Root.CurrentDocument;
            Assert.Equal(1, document.Count);
            Assert.True(document.Page(0).IsEmpty);
            Assert.Same(document.Page(0), m_Fixture.View.CurrentPage);
        }

        [Fact]
        public void SettingsChangedOutsideTheProgramApplyWhenTheUserReturns()
        {
            m_Fixture.Reset();
            string file = Profile.CurrentUserProfile.MainFilePath;
            // The original bytes are kept so the finally block can restore the profile file
            // exactly.
            byte[] original = File.ReadAllBytes(file);
            // another copy of the program (the teacher's, say) hides the pupil's prompts
            Profile changed = Profile.FromProfileFile(file);
            changed.Config.Write(Config.Show_Prompts, false);
            using (MemoryStream stream = new MemoryStream())
            {
                // The changed profile is serialised with the Profile file marker and written over
                // the real file.
                using (DataWriter writer = new DataWriter(stream, FileMarkers.Profile, 149))
                    writer.Write(changed);
                // The next line clears m_OurSettingsWrites by reflection, so the program does not
                // treat this write as one of its own.
                File.WriteAllBytes(file, stream.ToArray());
            }
            ((IDictionary)typeof(RootApplication).GetField("m_OurSettingsWrites", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_Fixture.Root)).Clear(); // the program's own writes long past
            try
            {
                FlowLayoutPanel prompts = ModalDialogs.Find<FlowLayoutPanel>(m_Fixture.Editor, "pnlPrompts");
                // The loop is capped at ten seconds, so the test fails instead of hanging if the
                // prompts never hide.
                DateTime limit = DateTime.Now.AddSeconds(10);
                while (prompts.Visible && DateTime.Now < limit)
                {
                    // the pupil clicks after more than a minute away
                    System.Threading.Thread.Sleep(100);
                    // Backdating m_LastUserActiveTime by two minutes before each click makes that
                    // click count as a return after being away.
                    typeof(RootApplication).GetField("m_LastUserActiveTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m_Fixture.Root, DateTime.Now.AddMinutes(-2));
                    m_Fixture.View.MouseDownAt(new System.Drawing.Point(), MouseButtons.Left, 1);
                    m_Fixture.View.MouseUpAt(new System.Drawing.Point(), MouseButtons.Left);
                    // DoEvents lets queued messages run, so prompts.Visible can change before the
                    // loop tests it again.
                    Application.DoEvents();
                }
                // The default of true means a missing key would fail this check, so the value must
                // really have been read as false.
                Assert.False(Globals.Root.CurrentConfig.ReadBoolean(Config.Show_Prompts, true));
                Assert.False(prompts.Visible);
            }
            finally
            {
                // Restores the file, removes the value from the user config and raises
                // SettingsChanged, so later tests see the prompts as before.
                File.WriteAllBytes(file, original);
                Config.UserUser.RemoveValue(Config.Show_Prompts);
                Globals.Notify(Globals.Notifications.SettingsChanged);
            }
        }

        [Fact]
        public void ALicenceWithoutAValidSignatureIsRefused()
        {
            // A refused licence must give both Valid false and a non-empty error message.
            Licence licence = new Licence("##x##AAAA##BBBB##", false);
            Assert.False(licence.Valid);
            Assert.False(string.IsNullOrEmpty(licence.ErrorMessage));
        }
    }
}
