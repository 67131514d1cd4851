/*
 * Builds and manages the palettes down the side of the main window. InitialisePalettes creates a
 * scrolling container laid out by a Docker, hooks notifications, and saves palette positions and
 * settings at closing. RefreshPalettes runs on load and when settings change; it creates each
 * palette's frame when first shown and decides whether it is docked, floating in its own window,
 * or hidden. FloatPalette and DockPalette move a palette's contents between its frame and a
 * frmPalette window. The remaining methods push selection and protection state into the palettes
 * and apply palette choices to selected shapes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    public partial class frmMain
    {
        /// <summary>The palettes which have been created, each in its frame (which is hidden while the palette floats)</summary>
        private readonly Dictionary<Palette, DockedPalette> m_Palettes = new Dictionary<Palette, DockedPalette>();
        /// <summary>Palettes shown on demand which the user has asked for</summary>
        private readonly HashSet<Palette> m_PalettesDemanded = new HashSet<Palette>();
        /// <summary>
        /// One tooltip component is shared by the contents of all palettes.
        /// </summary>
        private readonly ToolTip m_PaletteToolTip = new ToolTip();
        private ContainerControl m_PaletteContainer;
        private Docker m_Docker;
        /// <summary>
        /// Set once positions have been restored, so later refreshes do not apply them again over
        /// changes made since.
        /// </summary>
        private bool m_PalettePositionsRestored;

        /// <summary>The frame of a docked palette: a header (which can be clicked to collapse the palette) above its contents</summary>
        private sealed class DockedPalette : Panel
        {
            public readonly Palette Palette;
            public readonly PalettePanel Content;
            public readonly ctrSectionHeader Header;
            /// <summary>Drops down the menu to float or dock the palette</summary>
            public readonly Button MenuButton;

            public DockedPalette(Palette palette, PalettePanel content)
            {
                Palette = palette;
                Content = content;
                Name = "pal" + palette.ID;
                Header = new ctrSectionHeader { Text = palette.Title, BackColor = Color.Gainsboro, Name = "hdr" + palette.ID };
                MenuButton = new Button { Text = "\u25BE", FlatStyle = FlatStyle.Flat, BackColor = Color.Gainsboro, TabStop = false, Name = "btnMenu" };
                MenuButton.FlatAppearance.BorderSize = 0;
                Controls.Add(Header);
                Controls.Add(MenuButton);
                AttachContent();
                Header.AddLinkedControl(content);
            }

            /// <summary>Puts the contents back in this frame (after floating)</summary>
            public void AttachContent()
            {
                Content.Dock = DockStyle.None;
                Content.Size = new Size(0, Content.Height); // under Mono, clearing Dock puts back the bounds from before floating without resizing the window, so the layout would find nothing to change; the height is kept, as a palette keeps its designed height
                // Adding the content to Controls takes it out of any floating window it was in,
                // since a control has only one parent.
                Controls.Add(Content);
                PerformLayout();
            }

            protected override void OnLayout(LayoutEventArgs e)
            {
                // The header's preferred height also sets the menu button's width, giving a square
                // button at the right end; e.g. a 20-pixel header in a 200-wide frame gives a
                // 180×20 header and a button at x = 180.
                int height = Header.GetPreferredSize(ClientSize).Height;
                Header.SetBounds(0, 0, ClientSize.Width - height, height);
                MenuButton.SetBounds(ClientSize.Width - height, 0, height, height);
                // While floating, the content belongs to another window, so it is placed below the
                // header at full width only when it is parented here.
                if (Content.Parent == this)
                    Content.SetBounds(0, Header.Height, ClientSize.Width, Content.GetPreferredSize(new Size(ClientSize.Width, 0)).Height);
                base.OnLayout(e);
            }

            public override Size GetPreferredSize(Size proposedSize)
            {
                int height = Header.GetPreferredSize(proposedSize).Height;
                // A collapsed header reports only its own height, so the Docker stacks the next
                // palette directly beneath it.
                if (Header.Open)
                    height += Content.GetPreferredSize(new Size(proposedSize.Width, 0)).Height;
                return new Size(proposedSize.Width, height);
            }
        }

        /// <summary>Called once, by the constructor</summary>
        private void InitialisePalettes()
        {
            // The palettes are docked one above another in the container, which is as tall as they need; the area scrolls it
            PaletteArea.AutoScroll = true;
            // Anchored on both sides, the container keeps the area's width; its height is set by
            // the Docker's LayoutComplete handler.
            m_PaletteContainer = new ContainerControl { Width = PaletteArea.ClientSize.Width, Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right, Name = "ctrPalettes" };
            PaletteArea.Controls.Add(m_PaletteContainer);
            m_Docker = new Docker(m_PaletteContainer);
            // After each layout the container becomes as tall as the lowest visible frame, at
            // least 1. For example, frames ending at 120 and 310 give 310, so the area scrolls
            // over exactly the palettes. With none visible, DefaultIfEmpty gives 0 and the height
            // becomes 1.
            m_Docker.LayoutComplete += (s, e) => m_PaletteContainer.Height = Math.Max(1, m_Palettes.Values.Where(frame => frame.Visible).Select(frame => frame.Bottom).DefaultIfEmpty().Max());
            // The general folder of tools is shown first
            Globals.SetParameterValue(-1, Parameters.ToolFolder);
            Load += (s, e) => RefreshPalettes();
            FormClosing += (s, e) =>
            {
                // Palette positions and user settings are saved only while the user index refers
                // to an existing profile; the system settings are saved in any case.
                if (Profile.UserIndex >= 0 && Profile.UserIndex < Profile.Profiles.Count)
                {
                    Profile.CurrentUserProfile.StorePalettePositions();
                    Profile.SaveUserConfigs(); // with the palette positions and recent files
                }
                Globals.Root.SaveSystemConfig(); // with the current user, restored at the next start
            };
            // The handlers are unhooked after closing so global notifications no longer reach this
            // form.
            FormClosed += (s, e) =>
            {
                Globals.UnListen(Globals.Notifications.SelectionChanged, Palettes_SelectionChanged);
                Globals.UnListen(Globals.Notifications.CurrentPageChanged, ReflectPalettesAndProtection);
                Globals.UnListen(Globals.Notifications.CurrentDocumentChanged, ReflectPalettesAndProtection);
                Globals.UnListen(Globals.Notifications.VerbApplicabilityChanged, ReflectProtection);
                Globals.UnListen(Globals.Notifications.SettingsChanged, RefreshPalettes);
                Globals.UnListen(Globals.Notifications.RefreshPDFImport, RefreshPalettes);
            };
            Globals.Listen(Globals.Notifications.SelectionChanged, Palettes_SelectionChanged);
            Globals.Listen(Globals.Notifications.CurrentPageChanged, ReflectPalettesAndProtection);
            Globals.Listen(Globals.Notifications.CurrentDocumentChanged, ReflectPalettesAndProtection);
            Globals.Listen(Globals.Notifications.VerbApplicabilityChanged, ReflectProtection);
            Globals.Listen(Globals.Notifications.SettingsChanged, RefreshPalettes);
            Globals.Listen(Globals.Notifications.RefreshPDFImport, RefreshPalettes);
        }

        #region Showing palettes
        /// <summary>The contents for the palette; null if this program has none for its purpose</summary>
        private PalettePanel CreatePalettePanel(Palette palette)
        {
            // Special purposes are checked before the parameter, and invisible (PDF) purposes only
            // after the fixed parameters; a purpose matching none gets null, and RefreshPalettes
            // then creates no frame for it.
            PalettePurpose purpose = palette.PalettePurpose;
            if (purpose.Special == PalettePurpose.Specials.Protect)
                return new ctrProtectPalette(m_View, this);
            if (purpose.Special == PalettePurpose.Specials.Number)
                return new ctrNumberPalette();
            switch (purpose.Parameter)
            {
                case Parameters.LineColour:
                case Parameters.FillColour:
                    return new ColourPanel(purpose.Parameter);
                case Parameters.LinePattern:
                    // The line pattern palette also sets line width, and the marker type palette
                    // also sets marker size.
                    return new ctrStylePalette(Parameters.LineWidth, Parameters.LinePattern);
                case Parameters.FillPattern:
                    return new ctrStylePalette(Parameters.FillPattern);
                case Parameters.MarkerType:
                    return new ctrStylePalette(Parameters.MarkerType, Parameters.MarkerSize);
                case Parameters.FontSize:
                    return new ctrStylePalette(Parameters.FontSize);
                case Parameters.Tool:
                    return new ctrToolsPalette();
            }
            if (purpose.IsInvisible)
                return ctrPDFPalette.Create(purpose);
            return null;
        }

        /// <summary>True if the palette should be shown for the current user and settings</summary>
        private bool PaletteShown(Palette palette)
        {
            AppliedConfig config = Globals.Root.CurrentConfig;
            // Invisible purposes show only during PDF import, and the tools palette follows the
            // Show_Tools area setting; neither depends on the user or on the palette's show state.
            if (palette.PalettePurpose.IsInvisible)
                return Activities.IsPDFImport;
            if (palette.PalettePurpose.Parameter == Parameters.Tool)
                return config.ShowAreaSimple(Config.Show_Tools);
            // Teacher-only palettes are hidden from other users before the show state is
            // consulted.
            if (palette.PalettePurpose.IsTeacher && Globals.Root.User != Users.Teacher)
                return false;
            switch (config.ShowPaletteEx(palette))
            {
                case Config.ShowStates.Hide:
                case Config.ShowStates._NotDefined:
                    return false;
                // An on-demand palette appears only after TriggerPalette has added it to the
                // demanded set; nothing here removes it, so it stays shown.
                case Config.ShowStates.ShowOnDemand:
                    return m_PalettesDemanded.Contains(palette);
                default:
                    return true;
            }
        }

        /// <summary>Creates, shows or hides the palettes as the settings say (after they change)</summary>
        private void RefreshPalettes()
        {
            // The palette lists are rebuilt from the current settings first, then a tools palette
            // is added if they lack one.
            Globals.Root.CurrentConfig.CreatePaletteLists();
            if (!Palette.List.ContainsKey(Parameters.Tool.ToString()))
                Palette.List.Add(Parameters.Tool.ToString(), new Palette(Parameters.Tool));
            // Positions are restored once, on the first refresh with a valid user, before any
            // frame reads its dock index from them.
            if (!m_PalettePositionsRestored && Profile.UserIndex >= 0 && Profile.UserIndex < Profile.Profiles.Count)
            {
                Profile.CurrentUserProfile.RestorePalettePositions();
                m_PalettePositionsRestored = true;
            }
            // A copy of the values is looped over so the loop is not disturbed if Palette.List
            // changes while frames are created or windows opened.
            foreach (Palette palette in Palette.List.Values.ToList())
            {
                bool shown = PaletteShown(palette);
                if (!m_Palettes.TryGetValue(palette, out DockedPalette frame))
                {
                    // Frames are created lazily: a palette gets one only when first shown, and not
                    // at all if it has no contents.
                    if (!shown)
                        continue;
                    PalettePanel content = CreatePalettePanel(palette);
                    if (content == null)
                        continue;
                    Strings.Translate(content, m_PaletteToolTip);
                    content.SetToolTips(m_PaletteToolTip);
                    frame = new DockedPalette(palette, content);
                    frame.MenuButton.Click += PaletteMenuButton_Click;
                    // Collapsing a header or resizing contents changes heights, so the Docker is
                    // marked to lay out again.
                    frame.Header.Click += (s, e) => m_Docker.SetDirty();
                    content.Resize += (s, e) => m_Docker.SetDirty();
                    m_Palettes.Add(palette, frame);
                    m_PaletteContainer.Controls.Add(frame);
                    m_Docker.AddControl(frame, palette.Position.DockIndex, DockStyle.Top);
                    // The area widens but never narrows, fitting the widest content plus a
                    // vertical scroll bar.
                    PaletteArea.Width = Math.Max(PaletteArea.Width, content.MinimumSize.Width + SystemInformation.VerticalScrollBarWidth);
                }
                (frame.Content as ctrToolsPalette)?.Reload();
                // A palette floats when it has no dock side or its show state is ShowOnScreen. A
                // shown floating palette gets a window only if it has none. A hidden palette has
                // any window closed, which docks its contents back through FormClosed while the
                // frame stays invisible.
                bool floating = palette.Position.Dock == null || Globals.Root.CurrentConfig.ShowPaletteEx(palette) == Config.ShowStates.ShowOnScreen;
                frame.Visible = shown && !floating;
                if (shown && floating && palette.Form() == null)
                    FloatPalette(frame);
                else if (!shown)
                    palette.Form()?.Close();
            }
            // New and existing frames then take the current selection and protection state.
            ReflectPalettesAndProtection();
        }

        /// <summary>Moves the palette into a floating window</summary>
        private void FloatPalette(DockedPalette frame)
        {
            // Clearing Dock records the palette as floating, so later refreshes keep it in its
            // window.
            frame.Visible = false;
            frame.Palette.Position.Dock = null;
            // Closing this window, whether by the user or by RefreshPalettes, docks the palette
            // again through FormClosed.
            frmPalette form = new frmPalette(frame.Palette, frame.Content) { Owner = this };
            form.FormClosed += (s, e) => DockPalette(frame);
            form.Show();
        }

        /// <summary>Moves the palette from its floating window (which has closed) back into the palette area</summary>
        private void DockPalette(DockedPalette frame)
        {
            // The contents are re-parented before the frame is shown again; docking always goes to
            // the left side.
            frame.AttachContent();
            frame.Palette.Position.Dock = Config.Sides.Left;
            // When windows close as the main form shuts, the form may already be disposed, and the
            // frame is then left hidden.
            frame.Visible = !IsDisposed && PaletteShown(frame.Palette);
            m_Docker.SetDirty();
        }

        /// <summary>The menu of a docked palette offers to float it</summary>
        private void PaletteMenuButton_Click(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            // The sender's parent is the frame, because each MenuButton is added directly to its
            // DockedPalette.
            DockedPalette frame = (DockedPalette)button.Parent;
            CustomMenu menu = new CustomMenu();
            menu.Add(Strings.Item("Palette_Float")).Click += (s, a) => FloatPalette(frame);
            menu.DoShow(button, new Point(0, button.Height));
        }

        public void TriggerPalette(PalettePurpose purpose)
        {
            // The first palette with an equal purpose is used; a purpose with no palette does
            // nothing.
            Palette palette = Palette.List.Values.FirstOrDefault(candidate => candidate.PalettePurpose.Equals(purpose));
            if (palette == null)
                return;
            // Marking the palette as demanded before refreshing lets PaletteShown admit an
            // on-demand palette and creates its frame if needed.
            m_PalettesDemanded.Add(palette);
            RefreshPalettes();
            // A palette still not shown, or without contents and so without a frame, is left
            // alone; otherwise its header opens, any floating window comes forward and its
            // contents take the focus.
            if (!m_Palettes.TryGetValue(palette, out DockedPalette frame) || !PaletteShown(palette))
                return;
            frame.Header.Open = true;
            palette.Form()?.Activate();
            frame.Content.Focus();
        }

        /// <summary>The contents of the palette for the purpose, if it has been created (whether shown or not); otherwise null</summary>
        internal PalettePanel PaletteContent(PalettePurpose purpose)
        {
            return m_Palettes.Values.FirstOrDefault(frame => frame.Palette.PalettePurpose.Equals(purpose))?.Content;
        }
        #endregion

        #region Reflecting the state of the program
        private void ReflectPalettes()
        {
            // Without a current document there is no selection to reflect.
            if (Globals.Root.CurrentDocument == null)
                return;
            foreach (DockedPalette frame in m_Palettes.Values)
                frame.Content.ReflectSelection();
        }

        private void Palettes_SelectionChanged()
        {
            // Each selected shape may name palettes to expand, and a null list counts as none.
            // Every frame with a matching purpose has its header opened before the palettes
            // reflect the selection.
            foreach (Shape shape in Globals.Root.CurrentSelection)
                foreach (PalettePurpose purpose in shape.GetPalettesToExpand(true) ?? new PalettePurpose[0])
                    foreach (DockedPalette frame in m_Palettes.Values.Where(frame => frame.Palette.PalettePurpose.Equals(purpose)))
                        frame.Header.Open = true;
            ReflectPalettes();
        }

        /// <summary>Protection is in force when the document is protected, except for the teacher</summary>
        private void ReflectProtection()
        {
            // Protection holds only for a protected current document and a user other than the
            // teacher; with no document it is off.
            Globals.Root.Protect = Globals.Root.CurrentDocument?.ProtectionEnabled == true && Globals.Root.User != Users.Teacher;
        }

        private void ReflectPalettesAndProtection()
        {
            ReflectProtection();
            ReflectPalettes();
        }
        #endregion

        #region Parameters and tools
        public void SetParameterValue(int value, Parameters parameter)
        {
            // The tool is not a shape style, so it goes to ChangeTool instead of to the selected
            // shapes.
            if (parameter == Parameters.Tool)
            {
                ChangeTool((Shape.Shapes)value);
                return;
            }
            Transaction transaction = new Transaction();
            // Only selected shapes that have a style object for this parameter and are not
            // protected against colour changes are edited, each registered with the transaction
            // before it changes.
            foreach (Shape shape in Globals.Root.CurrentSelection)
                if (shape.StyleObjectForParameter(parameter) != null && !shape.IsProtected(Shape.ProtectOptions.Colour))
                {
                    transaction.Edit(shape);
                    shape.SetStyleParameter(parameter, value, Shape.StyleBase.Reason.UserChanged);
                }
            // The transaction is stored even if no shape was edited, and the global parameter is
            // set whether or not any shape took the value.
            Globals.Root.StoreNewTransaction(transaction, true);
            Globals.SetParameterValue(value, parameter);
            ReflectPalettes();
        }

        public void ChangeTool(Shape.Shapes tool)
        {
            // Any operation in progress in the view is concluded before the tool changes.
            m_View.ConcludeOngoing(true);
            m_View.EffectiveTool = tool;
            Globals.SetParameterValue((int)tool, Parameters.Tool);
            ReflectPalettes();
        }

        public void ChangeGridVisible(bool visible, bool storeUndo)
        {
            Page page = Globals.Root.CurrentPage;
            // With no page, or the grid already in the requested state, nothing changes and no
            // transaction is made.
            if (page == null || page.Paper.GridVisible == visible)
                return;
            Transaction transaction = new Transaction();
            transaction.Edit(page.Paper);
            page.Paper.GridVisible = visible;
            // With storeUndo false the grid still changes, but the transaction is not stored.
            if (storeUndo)
                Globals.Root.StoreNewTransaction(transaction);
            m_View.InvalidateAll(InvalidationBuffer.All);
        }
        #endregion
    }
}
