/*
 * Tests the palettes against the shapes and the document. It covers the colour, pattern and tool
 * palettes, the protection palette and what it then lets a pupil do, the password dialogs, how
 * palettes show, float and dock, and the toolbar. Controls are driven as a user would drive them:
 * their protected On methods are raised by reflection, and clicks given in data coordinates are
 * converted to the view's pixels. Modal dialogs are answered from a timer. ProtectionEnabled
 * leaves the teacher as user, and several tests start and end with the fixture's Reset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Splash.Functions;
using Xunit;

namespace Splash.Tests
{
    /// <summary>
    /// Shares the AppFixture with the App collection and doesn't run in parallel with its other
    /// tests.
    /// </summary>
    [Collection("App")]
    public class PaletteTests
    {
        private readonly AppFixture m_Fixture;

        public PaletteTests(AppFixture fixture)
        {
            m_Fixture = fixture;
        }

        /// <summary>A new shape on the current page, selected</summary>
        private PolyPath AddSelectedShape()
        {
            PolyPath shape = new PolyPath();
            Page page = Globals.Root.CurrentPage;
            page.AddNew(shape, null);
            // Made the only selection, so a palette change reaches just this shape.
            page.SelectOnly(shape);
            return shape;
        }

        /// <summary>
        /// Depth first: each child, then its own descendants, so buttons in nested panels are found
        /// too.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control control) => control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child)));

        /// <summary>Raises the protected event method of the control, as the user's mouse would</summary>
        private static void Raise(Control control, string method, EventArgs e)
        {
            // Looks up a non-public instance method taking exactly e's runtime type, for example
            // OnMouseDown(MouseEventArgs). A wrong name gives null, and the call then throws.
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        /// <summary>Answers the modal dialog which the action opens, through the dialog's own controls, on each tick until answer returns true</summary>
        private void WithDialog<T>(Func<T, bool> answer, System.Action open) where T : Form
        {
            // open blocks while the modal dialog runs its own message loop, and that loop still
            // delivers the timer's ticks, so the answer runs inside it.
            bool answered = false;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Any visible modal form of type T counts; with T = Form that is whatever message
                // box opens first.
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(candidate => candidate.Visible && candidate.Modal);
                if (form == null)
                    return;
                // Set as soon as a dialog is seen, even if answer wants more ticks; ticks after it
                // closes find no form and return.
                answered = true;
                if (answer(form))
                    timer.Stop();
            };
            timer.Start();
            open();
            // open has returned, so the dialog is closed and the timer is no longer needed.
            timer.Dispose();
            Assert.True(answered);
        }

        [Fact]
        public void ChoosingAColourRestylesTheSelectedShape()
        {
            PolyPath shape = AddSelectedShape();
            ColourPanel panel = (ColourPanel)m_Fixture.Editor.PaletteContent(Parameters.FillColour);
            Raise(panel, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0)); // the first colour: black
            Assert.Equal(Color.Black.ToArgb(), shape.FillStyle.Colour.ToArgb());
            // The palette also sets the value used for new shapes.
            Assert.Equal(Color.Black.ToArgb(), Globals.ParameterValue(Parameters.FillColour));
        }

        [Theory]
        [InlineData(Parameters.LinePattern, (int)DashStyle.Dash)]
        [InlineData(Parameters.FillPattern, (int)Shape.FillStyleC.Patterns.Cross)]
        public void ChoosingAPatternRestylesTheSelectedShape(Parameters parameter, int value)
        {
            PolyPath shape = AddSelectedShape();
            // Each pattern button's tag is a (parameter, value) tuple, which Equals compares by
            // value even when boxed.
            CheckBox button = Descendants(m_Fixture.Editor.PaletteContent(parameter)).OfType<CheckBox>().Single(candidate => candidate.Tag.Equals((parameter, value)));
            Raise(button, "OnClick", EventArgs.Empty);
            Assert.Equal(value, shape.GetStyleParameter(parameter));
            Assert.True(button.Checked);
            Assert.Equal(value, Globals.ParameterValue(parameter));
        }

        [Fact]
        public void ProtectionPaletteProtectsShapeAgainstMovingAndSetsPassword()
        {
            Document document = Globals.Root.CurrentDocument;
            PolyPath shape = AddSelectedShape();
            Globals.Root.User = Users.Teacher;
            try
            {
                m_Fixture.Editor.TriggerPalette(PalettePurpose.Specials.Protect);
                ctrProtectPalette palette = (ctrProtectPalette)m_Fixture.Editor.PaletteContent(PalettePurpose.Specials.Protect);
                CheckBox enable = (CheckBox)palette.Controls.Find("chkEnable", true).Single();
                // Enabling protection shows a message, closed on the first tick.
                WithDialog<Form>(box => { box.Close(); return true; }, () => enable.Checked = true);
                Assert.True(document.ProtectionEnabled);
                // The selected shape is protected, allowing only colour changes.
                palette.chkProtectShape.Checked = true;
                ((CheckBox)palette.Controls.Find("chkAllowColour", true).Single()).Checked = true;
                Assert.False(Globals.Root.Protect); // not for the teacher
                LinkLabel link = (LinkLabel)palette.Controls.Find("lnkProtectPassword", true).Single();
                WithDialog<frmSetPassword>(form =>
                {
                    form.Controls.Find("txtPassword", true).Single().Text = "secret";
                    form.Controls.Find("txtConfirm", true).Single().Text = "secret";
                    ((Button)form.Controls.Find("btnOK", true).Single()).PerformClick();
                    return true;
                }, () => Raise(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(link.Links[0])));
                // The document stores the hash, not the text.
                Assert.Equal(Document.HashPassword("secret"), document.Password);
            }
            finally
            {
                Globals.Root.User = Users.User;
            }
            // Back as User, the protected shape can't be moved or resized, though its colour may
            // change.
            Assert.True(shape.IsProtected(Shape.ProtectOptions.Move));
            Assert.True(shape.IsProtected(Shape.ProtectOptions.Resize));
            m_Fixture.Editor.SetParameterValue(Color.Red.ToArgb(), Parameters.LineColour);
            Assert.Equal(Color.Red.ToArgb(), shape.LineStyle.Colour.ToArgb()); // the colour is allowed
            Assert.False(m_Fixture.Editor.PaletteContent(PalettePurpose.Specials.Protect).Parent.Visible); // the teacher's palette
        }

        /// <summary>The protection palette, shown for the teacher, with protection of the document enabled (and the message which that gives closed)</summary>
        private ctrProtectPalette ProtectionEnabled()
        {
            // Leaves the teacher as user; callers switch back to User themselves.
            Globals.Root.User = Users.Teacher;
            m_Fixture.Editor.TriggerPalette(PalettePurpose.Specials.Protect);
            ctrProtectPalette palette = (ctrProtectPalette)m_Fixture.Editor.PaletteContent(PalettePurpose.Specials.Protect);
            WithDialog<Form>(box => { box.Close(); return true; }, () => ((CheckBox)palette.Controls.Find("chkEnable", true).Single()).Checked = true);
            return palette;
        }

        private void Click(float x, float y)
        {
            // Converts data coordinates to client pixels; the view gets a move to the point before
            // the press and release.
            Point point = Geometry.ToPoint(m_Fixture.View.DataToClient(new PointF(x, y)));
            m_Fixture.View.MouseMoveAt(point);
            m_Fixture.View.MouseDownAt(point, MouseButtons.Left, 1);
            m_Fixture.View.MouseUpAt(point, MouseButtons.Left);
        }

        [Fact]
        public void PupilCreatesOnlyWithinTheAllowedAreaAndSeesTheRestShaded()
        {
            m_Fixture.Reset();
            // As the assertions show, clicks at (50, -70) fall inside the area the restriction
            // allows and clicks at (150, -70) fall outside.
            VerbTestSupport.AddSquare(20, -100, 60);
            ctrProtectPalette palette = ProtectionEnabled();
            // Restricting also shows a message, closed on the first tick.
            WithDialog<Form>(box => { box.Close(); return true; }, () => ((CheckBox)palette.Controls.Find("chkRestrict", true).Single()).Checked = true);
            palette.chkProtectShape.Checked = true;
            ((CheckBox)palette.Controls.Find("chkAllowCreate", true).Single()).Checked = true;
            // Working as the pupil with nothing selected, the line tool's clicks test where new
            // shapes may start.
            Globals.Root.User = Users.User;
            Globals.Root.CurrentPage.DeselectAll();
            m_Fixture.View.EffectiveTool = Shape.Shapes.Line;
            Click(150, -70);
            Assert.Null(m_Fixture.View.OngoingShape);
            Assert.Equal(Strings.Item("Protect_Restrict_Outside"), m_Fixture.View.StatusText);
            Click(50, -70);
            Assert.NotNull(m_Fixture.View.OngoingShape);
            // Ends the line so that no shape in progress shows in the snapshot.
            m_Fixture.View.ConcludeOngoing(false);
            m_Fixture.View.EffectiveTool = Shape.Shapes.Selector;
            using (Bitmap shot = new Bitmap(m_Fixture.View.Width, m_Fixture.View.Height))
            {
                m_Fixture.View.DrawToBitmap(shot, new Rectangle(Point.Empty, shot.Size));
                Point inside = Geometry.ToPoint(m_Fixture.View.DataToClient(new PointF(50, -70)));
                Point outside = Geometry.ToPoint(m_Fixture.View.DataToClient(new PointF(150, -70)));
                // Shading means the outside pixel is darker than the inside one by more than 0.05
                // of brightness.
                Assert.True(shot.GetPixel(outside.X, outside.Y).GetBrightness() < shot.GetPixel(inside.X, inside.Y).GetBrightness() - 0.05);
            }
            // Reset again so that later tests don't find protection enabled.
            m_Fixture.Reset();
        }

        private void Drag(float x1, float y1, float x2, float y2)
        {
            // A press, a move through the midpoint, a move to the end, then release there.
            m_Fixture.View.MouseDownAt(Geometry.ToPoint(m_Fixture.View.DataToClient(new PointF(x1, y1))), MouseButtons.Left, 1);
            m_Fixture.View.MouseMoveAt(Geometry.ToPoint(m_Fixture.View.DataToClient(new PointF((x1 + x2) / 2, (y1 + y2) / 2))));
            m_Fixture.View.MouseMoveAt(Geometry.ToPoint(m_Fixture.View.DataToClient(new PointF(x2, y2))));
            m_Fixture.View.MouseUpAt(Geometry.ToPoint(m_Fixture.View.DataToClient(new PointF(x2, y2))), MouseButtons.Left);
        }

        [Fact]
        public void PupilSelectsProtectedShapesAndDoesOnlyWhatEachAllows()
        {
            m_Fixture.Reset();
            m_Fixture.View.EffectiveTool = Shape.Shapes.TextLine;
            Click(20, -200);
            // After a click with the text tool, typing 'a' makes a one-letter text line, which
            // becomes the last shape on the page.
            m_Fixture.View.DoKey(Keys.None, 'a', true);
            m_Fixture.View.ConcludeOngoing(false);
            Shape line = Globals.Root.CurrentPage.Shapes.Last();
            PolyPath movable = VerbTestSupport.AddSquare(20, -100, 40), colourable = VerbTestSupport.AddSquare(100, -100, 40);
            ctrProtectPalette palette = ProtectionEnabled();
            // Each shape in turn is selected alone and protected, allowing one thing: text, moving
            // or colour.
            foreach ((Shape shape, string allow) in new[] { (line, "chkAllowText"), (movable, "chkAllowMove"), (colourable, "chkAllowColour") })
            {
                Globals.Root.CurrentPage.SelectOnly(shape);
                palette.chkProtectShape.Checked = true;
                ((CheckBox)palette.Controls.Find(allow, true).Single()).Checked = true;
            }
            Globals.Root.User = Users.User;
            m_Fixture.View.EffectiveTool = Shape.Shapes.Selector;
            Drag(20, -80, 40, -80);
            // Dragged 20 to the right from X 20, so the movable square now starts at 40, compared
            // to 0 decimal places.
            Assert.Equal(40, movable.Bounds.X, 0);
            Drag(100, -80, 120, -80);
            Assert.Equal(100, colourable.Bounds.X);
            // The click selects the colour-only square, so the colour palette acts on it.
            Click(100, -80);
            Raise(m_Fixture.Editor.PaletteContent(Parameters.FillColour), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0)); // black
            Assert.Equal(Color.Black.ToArgb(), colourable.FillStyle.Colour.ToArgb());
            m_Fixture.View.EffectiveTool = Shape.Shapes.TextLine; // the text tool's click on the line puts the caret in it
            Click(Geometry.Centre(line.Bounds).X, Geometry.Centre(line.Bounds).Y);
            m_Fixture.View.DoKey(Keys.None, 'b', true);
            m_Fixture.View.EffectiveTool = Shape.Shapes.Selector;
            Assert.Contains("b", line.LabelText);
            // A rubber band around all three shapes selects them, and Delete then removes none of
            // them.
            Drag(0, -250, 200, -20);
            Assert.Equal(3, Globals.Root.CurrentPage.SelectedCount);
            Globals.Root.PerformAction(Verb.Find(Codes.Delete));
            Assert.Equal(3, Globals.Root.CurrentPage.Shapes.Count());
            m_Fixture.Reset();
        }

        [Fact]
        public void UndoingProtectionClearsItInThePalette()
        {
            m_Fixture.Reset();
            CheckBox enable = (CheckBox)ProtectionEnabled().Controls.Find("chkEnable", true).Single();
            Globals.Root.PerformAction(Verb.Find(Codes.Undo));
            // Read while the teacher is still the user, before switching back.
            bool shown = enable.Checked;
            Globals.Root.User = Users.User;
            Assert.False(Globals.Root.CurrentDocument.ProtectionEnabled);
            Assert.False(shown);
        }

        [Fact]
        public void PaletteFollowsTheSelectionInANewDocument()
        {
            m_Fixture.Reset();
            ctrProtectPalette palette = ProtectionEnabled();
            AddSelectedShape();
            // After Reset, selecting a new shape must enable the shape's protection box.
            Assert.True(palette.chkProtectShape.Enabled);
            m_Fixture.Reset();
        }

        [Fact]
        public void SwitchingToTheTeacherAsksForThePassword()
        {
            m_Fixture.Reset();
            Globals.Root.CurrentDocument.Password = Document.HashPassword("secret");
            int tick = 0;
            WithDialog<frmPDFPassword>(form =>
            {
                // The first tick types a wrong password and the second the right one.
                form.Controls.Find("txtPassword", true).Single().Text = tick++ == 0 ? "guess" : "secret";
                ((Button)form.AcceptButton).PerformClick();
                // Stops the timer after the second answer; the dialog must come back after the
                // wrong one for this tick to be reached.
                return tick == 2;
            }, () => Globals.Root.PerformAction(Verb.Find(Codes.UserTeacher)));
            Assert.Equal(2, tick); // asked again after the wrong one
            Assert.Equal(Users.Teacher, Globals.Root.User);
            m_Fixture.Reset();
        }

        [Fact]
        public void MismatchedPasswordIsRefused()
        {
            Document document = Globals.Root.CurrentDocument;
            string before = document.Password;
            bool stayedOpen = false;
            int tick = 0;
            WithDialog<frmSetPassword>(form =>
            {
                // First tick: passwords that don't match, then OK; returning false keeps the timer
                // running.
                if (tick++ == 0)
                {
                    form.Controls.Find("txtPassword", true).Single().Text = "one";
                    form.Controls.Find("txtConfirm", true).Single().Text = "two";
                    ((Button)form.AcceptButton).PerformClick();
                    return false;
                }
                // A later tick that still finds the dialog open shows OK was refused.
                stayedOpen = true;
                ((Button)form.CancelButton).PerformClick();
                return false; // cancelled again while it stays open: a tick within the refusal of OK can have its cancel undone
            }, () => frmSetPassword.Display(document, m_Fixture.Editor));
            Assert.True(stayedOpen);
            Assert.Equal(before, document.Password);
        }

        [Fact]
        public void ColourOfShapeProtectedAgainstColourIsKept()
        {
            PolyPath shape = AddSelectedShape();
            shape.Protect = Shape.ProtectOptions.Protect | Shape.ProtectOptions.Colour;
            // Protection in force, as it isn't for the teacher; turned off in finally so later
            // tests aren't affected.
            Globals.Root.Protect = true;
            try
            {
                m_Fixture.Editor.SetParameterValue(Color.Red.ToArgb(), Parameters.LineColour);
            }
            finally
            {
                Globals.Root.Protect = false;
            }
            // The line keeps the new shape's black colour.
            Assert.Equal(Color.Black.ToArgb(), shape.LineStyle.Colour.ToArgb());
            Assert.Equal(Color.Red.ToArgb(), Globals.ParameterValue(Parameters.LineColour)); // still the colour for new shapes
        }

        [Fact]
        public void PaletteShownOnDemandAppearsWhenTriggered()
        {
            string key = Config.ShowPaletteKey(Parameters.FillPattern);
            // Shown on demand, the palette stays hidden until triggered; SettingsChanged makes the
            // editor apply the setting.
            Config.UserUser.Write(key, AppliedConfig.PersistShowValueAs(Config.ShowStates.ShowOnDemand));
            try
            {
                Globals.Notify(Globals.Notifications.SettingsChanged);
                Control frame = m_Fixture.Editor.PaletteContent(Parameters.FillPattern).Parent;
                Assert.False(frame.Visible);
                Globals.PerformAction(new PaletteAction(new PalettePurpose(Parameters.FillPattern)));
                Assert.True(frame.Visible);
            }
            finally
            {
                // Removes the setting and notifies again, so later tests see the palette as
                // before.
                Config.UserUser.RemoveValue(key);
                Globals.Notify(Globals.Notifications.SettingsChanged);
            }
        }

        [Fact]
        public void PaletteDockedAgainAfterFloatingLiesBelowItsHeaderAtFullWidth()
        {
            Control content = m_Fixture.Editor.PaletteContent(Parameters.LineColour), frame = content.Parent;
            Rectangle docked = content.Bounds;
            Palette palette = Palette.List.Values.Single(candidate => candidate.PalettePurpose.Equals(new PalettePurpose(Parameters.LineColour)));
            // With Dock null and the notification, the content moves into a floating form.
            palette.Position.Dock = null; // floating, as its menu leaves it
            Globals.Notify(Globals.Notifications.SettingsChanged);
            Assert.NotSame(frame, content.Parent);
            // Closing the floating form docks the content back into its original frame.
            palette.Form().Close();
            // About 200 ms of pumping messages before the bounds are compared.
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents(); // the window's own reports of its size
                System.Threading.Thread.Sleep(20);
            }
            Assert.Same(frame, content.Parent);
            // Same bounds as before floating: below the header and at full width.
            Assert.Equal(docked, content.Bounds);
        }

        [Fact]
        public void NumberPaletteShowsItsButtons()
        {
            m_Fixture.Editor.TriggerPalette(PalettePurpose.Specials.Number);
            Control content = m_Fixture.Editor.PaletteContent(PalettePurpose.Specials.Number);
            Control button = content.Controls.Find("chkOff", true).Single();
            // The button's bottom-right pixel, in the content's coordinates, lies inside its
            // client area, so the whole button shows.
            Assert.True(content.ClientRectangle.Contains(content.PointToClient(button.PointToScreen(new Point(button.Width - 1, button.Height - 1)))));
        }

        [Fact]
        public void ToolFolderSwitchesTheShapesPalette()
        {
            ctrToolsPalette tools = (ctrToolsPalette)m_Fixture.Editor.PaletteContent(Parameters.Tool);
            Assert.DoesNotContain(Shape.Shapes.TransformRotate, tools.ToolsShown);
            // Folder buttons are tagged with the folder's index in ShapeFolders, found here by
            // name.
            int folder = Globals.Root.ShapeFolders.FindIndex(candidate => candidate.Name == "[Folder_Transformations]");
            CheckBox folderButton = Descendants(tools).OfType<CheckBox>().Single(button => button.Tag.Equals(folder));
            Raise(folderButton, "OnClick", EventArgs.Empty);
            Assert.Equal(folder, tools.FolderShown);
            Assert.Contains(Shape.Shapes.TransformRotate, tools.ToolsShown);
            // Tool buttons are tagged with their shape.
            CheckBox rotate = Descendants(tools).OfType<CheckBox>().Single(button => button.Tag.Equals(Shape.Shapes.TransformRotate));
            Raise(rotate, "OnClick", EventArgs.Empty);
            Assert.Equal(Shape.Shapes.TransformRotate, m_Fixture.View.EffectiveTool);
            Assert.True(rotate.Checked);
        }

        [Fact]
        public void ToolbarButtonsReadTheirImagesUnderTheNamesOfTheResources()
        {
            // the resources name each image Verb_<size>_<code> (ShowGrid_<size>), in some of the sizes
            string[] names = typeof(Resources.AM).GetProperties(BindingFlags.Static | BindingFlags.NonPublic).Select(property => property.Name).ToArray();
            foreach (ToolStripItem button in m_Fixture.Editor.Toolbar.Items)
            {
                // A button whose tag holds no action gets the sample image ID of a ShowGridAction.
                Assert.NotNull(button.Image);
                (string first, string second) = ((Functions.Action)button.Tag ?? new ShowGridAction(1)).GetSampleImageResourceID();
                // The name must be first, an underscore and digits for the size, then second: with
                // first "A" and second "", a resource named "A_32" matches.
                Assert.Contains(names, name => System.Text.RegularExpressions.Regex.IsMatch(name, "^" + first + "_[0-9]+" + second + "$"));
            }
        }

        [Fact]
        public void GridToggleHidesAndShowsTheGridUndoably()
        {
            Paper paper = Globals.Root.CurrentPage.Paper;
            ToolStripButton grid = (ToolStripButton)m_Fixture.Editor.Toolbar.Items["tbShowGrid"];
            // The test expects the grid to be shown at the start.
            Assert.True(grid.Checked);
            grid.PerformClick();
            Assert.False(paper.GridVisible);
            Assert.False(grid.Checked);
            // The toggle is recorded as an undo transaction that edited only the paper.
            Assert.Same(paper, Globals.Root.CurrentDocument.UndoTransactions.Last().Edited.Single());
            grid.PerformClick();
            Assert.True(paper.GridVisible);
        }
    }
}
