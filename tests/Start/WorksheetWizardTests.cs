/*
 * Drives the worksheet wizard through its real verb, as a teacher, and checks what it produces.
 * Each test starts a fresh document and switches the global user to Teacher. A finally block puts
 * the user back to User so later tests in the shared "App" collection start from the default.
 * StartPageTests.Answering runs the verb and hands the open frmWizard to a callback, which fills
 * in the pages and moves through them with btnNext. The second test then saves the result as a
 * .splat file, reopens it and checks that the protection, palette, tool and typed-answer choices
 * carried across.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;
using Xunit;

namespace Splash.Tests
{
    /// <summary>
    /// Tests in the "App" collection share one AppFixture and do not run in parallel, which matters
    /// because they all change Globals.Root.
    /// </summary>
    [Collection("App")]
    public class WorksheetWizardTests
    {
        private readonly AppFixture m_Fixture;

        public WorksheetWizardTests(AppFixture fixture)
        {
            m_Fixture = fixture;
        }

        /// <summary>
        /// Searches every nested control of the form by name. Single throws if the name is missing
        /// or appears twice, so a renamed wizard control fails the test here.
        /// </summary>
        private static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        [Fact]
        public void WizardPagesShowTheirTexts()
        {
            VerbTestSupport.NewDocument();
            Globals.Root.User = Users.Teacher;
            try
            {
                StartPageTests.Answering<frmWizard>(() => VerbTestSupport.Perform(Codes.WorksheetWizard), form =>
                {
                    Assert.Equal(Strings.Item("Worksheet_A4"), Find<Label>(form, "lblA4").Text);
                    // Two Next clicks move from the page holding the A4 label to the page holding
                    // the protect checkbox.
                    form.btnNext.PerformClick();
                    form.btnNext.PerformClick();
                    Assert.Equal(Strings.Item("Worksheet_Protect"), Find<WrappingCheckBox>(form, "chkProtect").Text);
                });
            }
            finally
            {
                Globals.Root.User = Users.User;
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WizardMakesAProtectedWorksheetWithHiddenPalettesAndTypedAnswers(bool a4)
        {
            VerbTestSupport.NewDocument();
            Globals.Root.User = Users.Teacher;
            try
            {
                // The test relies on the first checkbox in pnlTools belonging to this first user
                // shape, whose enable key is checked as false after reopening.
                Shape.Shapes disabledTool = Shape.UserShapes[0];
                StartPageTests.Answering<frmWizard>(() => VerbTestSupport.Perform(Codes.WorksheetWizard), form =>
                {
                    // The theory runs once with an A4 page and once with a page sized to the view.
                    Find<IconRadio2>(form, a4 ? "rdoA4" : "rdoScreen").Selected = true;
                    form.btnNext.PerformClick();
                    Find<FlowLayoutPanel>(form, "pnlTools").Controls.OfType<CheckBox>().First().Checked = false;
                    form.btnNext.PerformClick();
                    Find<WrappingCheckBox>(form, "chkPalettes").Checked = false;
                    Find<WrappingCheckBox>(form, "chkTypedAnswers").Checked = true;
                    // This third Next, pressed on the last page, finishes the wizard.
                    form.btnNext.PerformClick();
                });

                Document document = Globals.Root.CurrentDocument;
                // For the screen case, the view's client size in pixels is converted to document
                // units with ApproxUnitScale. For example, a 1000 × 600 client area at a scale of
                // 0.25 expects 250 × 150. The checks below compare to one decimal place.
                SizeF expected = a4 ? Page.A4 : new SizeF(m_Fixture.View.ClientSize.Width * document.ApproxUnitScale, m_Fixture.View.ClientSize.Height * document.ApproxUnitScale);
                Assert.Equal(expected.Width, document.Page(0).PhysicalSize.Width, 1);
                Assert.Equal(expected.Height, document.Page(0).PhysicalSize.Height, 1);

                // Appending the bool gives "sheetTrue.splat" or "sheetFalse.splat", so the two
                // theory cases write separate files.
                string file = Path.Combine(m_Fixture.Folder, "sheet" + a4 + ".splat");
                document.Filename = file;
                VerbTestSupport.Perform(Codes.Save);
                Assert.True(m_Fixture.Root.OpenFile(file, false, false));
                Document worksheet = Globals.Root.CurrentDocument;
                Assert.NotSame(document, worksheet);
                Assert.True(worksheet.DerivedFromWorksheet);
                Assert.Equal(Document.ProtectionModes.Protected, worksheet.ProtectionMode);
                // The palette and tool choices made in the wizard are read back from the reopened
                // document's user settings, not from the global config.
                Assert.False(worksheet.UserSettings.ReadBoolean(Config.ShowPaletteKey(Parameters.FillColour)));
                Assert.False(worksheet.UserSettings.ReadBoolean(Config.ShapeEnableKey(disabledTool)));
                Assert.True(worksheet.Page(0).TypedAnswers);
            }
            finally
            {
                Globals.Root.User = Users.User;
            }
        }
    }
}
