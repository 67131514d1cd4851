/*
 * Fills itself lazily from the current settings. The first ReflectSelection after creation or
 * Reload builds the folder buttons and each folder's tool list, and the tool buttons are rebuilt
 * whenever Parameters.ToolFolder differs from the folder shown. Each ReflectSelection then checks
 * the buttons of the effective tool and the current folder. Folder buttons set the folder
 * parameter and tool buttons change the editor's tool; neither sets its own checked state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// The shapes palette: the buttons choosing the tool, showing the shapes of the current tool folder, above which are the
    /// buttons choosing the folder (when the settings define folders).  Parameters.ToolFolder is the index of the current
    /// folder in Globals.Root.ShapeFolders; -1 is the general folder, holding the shapes in no other folder
    /// </summary>
    [ToolboxItem(false)]
    public class ctrToolsPalette : PalettePanel
    {
        private const int BUTTONSIZE = 40;
        private readonly ButtonPanel pnlFolders = new ButtonPanel { ButtonSize = BUTTONSIZE, Name = "pnlFolders" };
        private readonly ButtonPanel pnlShapes = new ButtonPanel { ButtonSize = BUTTONSIZE, Name = "pnlShapes" };
        /// <summary>
        /// Kept from SetToolTips so that buttons created by later refills get their tips too; it is
        /// null until then.
        /// </summary>
        private ToolTip m_ToolTip;
        /// <summary>The folders shown; null until filled</summary>
        private List<Config.ShapeFolder> m_Folders;
        /// <summary>
        /// int.MinValue stands for no tool list built yet, so the next ReflectSelection refills the
        /// tools for the current folder.
        /// </summary>
        private int m_FolderShown = int.MinValue;

        public ctrToolsPalette()
        {
            Name = "ctrTools";
            Controls.Add(pnlShapes);
            Controls.Add(pnlFolders);
            Size = new Size(BUTTONSIZE * 4, BUTTONSIZE * 2);
        }

        /// <summary>The index in Globals.Root.ShapeFolders of the folder whose shapes are shown (-1 for the general folder)</summary>
        public int FolderShown => m_FolderShown;

        /// <summary>The tools which the buttons show</summary>
        public IEnumerable<Shape.Shapes> ToolsShown => pnlShapes.Controls.Cast<Control>().Select(button => (Shape.Shapes)button.Tag);

        private void FillFolders()
        {
            m_Folders = Globals.Root.ShapeFolders ?? new List<Config.ShapeFolder>();
            AppliedConfig config = Globals.Root.CurrentConfig;
            // The general folder's tools are those under the empty ID. This assigns to the shared
            // Config.ShapeFolder.Null, which FillShapes falls back to.
            Config.ShapeFolder.Null.Shapes = config.ToolsInFolder(Guid.Empty, m_Folders);
            foreach (Config.ShapeFolder folder in m_Folders)
                folder.Shapes = config.ToolsInFolder(folder.ID, m_Folders);
            pnlFolders.Clear(true);
            // Folder buttons appear only when at least one folder is defined. The loop then starts
            // at -1 so the general folder comes first, and each button's tag is its index.
            if (m_Folders.Count > 0)
                for (int index = -1; index < m_Folders.Count; index++)
                {
                    Config.ShapeFolder folder = index < 0 ? Config.ShapeFolder.Null : m_Folders[index];
                    CheckBox button = CreateButton(folder.CreateImage(32), index, Strings.Translate(folder.Name));
                    button.Click += (s, e) => Globals.Root.Editor.SetParameterValue((int)((Control)s).Tag, Parameters.ToolFolder);
                    pnlFolders.AddExisting(button);
                }
            // A new folder list may give the same index different tools, so the tools are rebuilt
            // on the next ReflectSelection.
            m_FolderShown = int.MinValue;
        }

        private void FillShapes(int folderIndex)
        {
            m_FolderShown = folderIndex;
            // Any index outside the list, -1 included, shows the general folder.
            Config.ShapeFolder folder = folderIndex >= 0 && folderIndex < m_Folders.Count ? m_Folders[folderIndex] : Config.ShapeFolder.Null;
            List<Config.PaletteShape> paletteShapes = Globals.Root.CurrentConfig.PaletteShapes();
            pnlShapes.Clear(true);
            // a jigsaw also offers its own selector, which picks up the pieces joined to the one clicked
            Shape.Shapes[] selectors = Activities.CurrentActivityID.Equals(Activities.JigsawID) ? new[] { Shape.Shapes.Selector, Shape.Shapes.JigsawSelector } : new[] { Shape.Shapes.Selector };
            foreach (Shape.Shapes tool in selectors.Concat(folder.Shapes))
            {
                Image image;
                string name;
                // Tool numbers from _PaletteShape upwards index the configured palette shapes:
                // _PaletteShape + 2 is the third entry of PaletteShapes.
                if (tool >= Shape.Shapes._PaletteShape)
                {
                    Config.PaletteShape shape = paletteShapes[tool - Shape.Shapes._PaletteShape];
                    image = shape.Thumbnail32.GetNetImage();
                    name = Strings.Translate(shape.Name);
                }
                else
                {
                    image = GUIUtilities.ShapeImage(tool, 32);
                    name = Strings.Item("Shape_" + tool);
                }
                CheckBox button = CreateButton(image, tool, name);
                button.Click += (s, e) => Globals.Root.Editor.ChangeTool((Shape.Shapes)((Control)s).Tag);
                pnlShapes.AddExisting(button);
            }
            // The number of tools changes the height of the shapes panel, so the layout is redone.
            PerformLayout();
        }

        private CheckBox CreateButton(Image image, object tag, string name)
        {
            CheckBox button = new CheckBox { Appearance = Appearance.Button, AutoCheck = false, Image = image, Tag = tag, AccessibleName = name };
            button.OrangeWhenSelected();
            // Before SetToolTips has been called there is no tooltip to set; SetToolTips later
            // sets the tips from AccessibleName.
            m_ToolTip?.SetToolTip(button, name);
            return button;
        }

        /// <summary>Refills the palette from the settings (which may have changed)</summary>
        internal void Reload()
        {
            // Clearing the list makes ReflectSelection rebuild the folders, and the reset in
            // FillFolders then forces the tools to be rebuilt as well.
            m_Folders = null;
            ReflectSelection();
        }

        protected internal override void ReflectSelection()
        {
            if (m_Folders == null)
                FillFolders();
            int folder = Globals.ParameterValue(Parameters.ToolFolder);
            if (folder != m_FolderShown)
                FillShapes(folder);
            // Checks the tool button matching the main view's EffectiveTool and the folder button
            // whose index equals the folder parameter.
            Shape.Shapes tool = Globals.Root.Editor.MainView.EffectiveTool;
            foreach (CheckBox button in pnlShapes.Controls)
                button.Checked = (Shape.Shapes)button.Tag == tool;
            foreach (CheckBox button in pnlFolders.Controls)
                button.Checked = (int)button.Tag == folder;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            int height = pnlFolders.GetPreferredSize(new Size(ClientSize.Width, 0)).Height;
            pnlFolders.SetBounds(0, 0, ClientSize.Width, height);
            // The 6-pixel gap below the folders is added only when the folder panel has any
            // height, so without folders the tools start at the top; GetPreferredSize uses the
            // same rule.
            pnlShapes.SetBounds(0, height + (height > 0 ? 6 : 0), ClientSize.Width, pnlShapes.GetPreferredSize(new Size(ClientSize.Width, 0)).Height);
            base.OnLayout(e);
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            int width = proposedSize.Width > 0 ? proposedSize.Width : Width;
            int folders = pnlFolders.GetPreferredSize(new Size(width, 0)).Height;
            return new Size(width, folders + (folders > 0 ? 6 : 0) + pnlShapes.GetPreferredSize(new Size(width, 0)).Height);
        }

        public override void SetToolTips(ToolTip tt)
        {
            m_ToolTip = tt;
            foreach (Control button in pnlFolders.Controls.Cast<Control>().Concat(pnlShapes.Controls.Cast<Control>()))
                tt.SetToolTip(button, button.AccessibleName);
        }
    }
}
