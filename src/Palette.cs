using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// A palette of the user interface (colours, line styles, tools...), identified by its purpose, and where it is shown
    /// </summary>
    public partial class Palette
    {
        /// <summary>Every palette, by ID</summary>
        public static readonly Dictionary<string, Palette> List = new Dictionary<string, Palette>();

        public readonly PalettePurpose PalettePurpose;
        public PalettePosition Position = new PalettePosition();
        /// <summary>The floating window showing the palette, if it floats (see PlatformUtilities.Form)</summary>
        public object FloatingUI;

        private string m_Title;

        public Palette(PalettePurpose purpose)
        {
            PalettePurpose = purpose;
            Position.Dock = Config.Sides.Left;
            Position.DockIndex = purpose.DefaultDockIndex();
        }

        public string ID => PalettePurpose.ToString();

        /// <summary>The name shown to the user (a text code purpose with no translation is named by its code)</summary>
        public string Title
        {
            get
            {
                if (!string.IsNullOrEmpty(m_Title))
                    return m_Title;
                return PalettePurpose.IsParameter || PalettePurpose.Special != 0 ? PalettePurpose.Name : ID;
            }
            set { m_Title = value; }
        }

        /// <summary>The name shown when choosing among the palettes for a purpose in the settings</summary>
        public string EditDescription => Title;

        /// <summary>The name of the resource image of this palette in the given size; null if there is none</summary>
        public string GetIconResourceName(int size)
        {
            (string key, string image) = PalettePurpose.ImageName();
            if (string.IsNullOrEmpty(key))
                return null;
            return key + "_" + size + image;
        }

        public override string ToString() => ID;
    }

    /// <summary>
    /// Where a palette is shown: docked on a side of the main window, or floating at a position on the screen
    /// </summary>
    public class PalettePosition
    {
        /// <summary>The side it is docked to (0 if floating)</summary>
        public Config.Sides? Dock;
        /// <summary>The order among the palettes docked on the same side</summary>
        public int DockIndex;
        /// <summary>The screen bounds when floating</summary>
        public Rectangle Floating;

        public PalettePosition Clone()
        {
            PalettePosition copy = new PalettePosition();
            copy.CopyFrom(this);
            return copy;
        }

        public void CopyFrom(PalettePosition other)
        {
            Dock = other.Dock;
            DockIndex = other.DockIndex;
            Floating = other.Floating;
        }

        public void Save(DataWriter writer)
        {
            writer.Write(Dock.HasValue ? (int)Dock.Value : 0);
            writer.Write(DockIndex);
            writer.Write(Floating.X);
            writer.Write(Floating.Y);
            writer.Write(Floating.Width);
            writer.Write(Floating.Height);
        }

        public void Load(DataReader reader)
        {
            int dock = reader.ReadInt32();
            Dock = dock == 0 ? (Config.Sides?)null : (Config.Sides)dock;
            DockIndex = reader.ReadInt32();
            Floating = new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
        }

        public override string ToString() => Dock.HasValue ? Dock + " " + DockIndex : Floating.ToString();
    }

    /// <summary>
    /// The window of a floating palette
    /// </summary>
    public class frmPalette : Form
    {
        public readonly Palette Palette;
        /// <summary>The contents of the palette, shown filling this window</summary>
        public readonly Control Content;

        public frmPalette(Palette palette, Control content)
        {
            Palette = palette;
            Content = content;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = palette.Title;
            palette.SetForm(this);
            content.Dock = DockStyle.Fill;
            Controls.Add(content);
            Size preferred = content.GetPreferredSize(new Size(content.Width, 0));
            ClientSize = new Size(content.Width, preferred.Height);
            if (!palette.Position.Floating.IsEmpty)
                Bounds = palette.Position.Floating;
            else
                Location = Cursor.Position;
            Move += (s, e) => palette.Position.Floating = Bounds;
            Resize += (s, e) => palette.Position.Floating = Bounds;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Controls.Remove(Content);
            Palette.SetForm(null);
            base.OnFormClosed(e);
        }
    }
}
