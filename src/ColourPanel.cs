/*
 * Shows a grid of colour cells followed by a row of three buttons, and uses the same CellBounds
 * layout for painting and for clicks, so the two always agree. Clicking a cell sends its ARGB
 * value to the editor for this panel's parameter. The buttons go through TriggerAction, which
 * refines the colour in a dialog, asks for a transparency percentage, or swaps the standard
 * colours for a generated rainbow and resizes the panel. m_Current only changes in
 * ReflectSelection, which reads the selection or the global value and repaints so the matching
 * cell is outlined.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;

namespace Splash
{
    /// <summary>
    /// A palette of colours for one colour parameter (line or fill colour).  Clicking a colour applies it; the last row has
    /// the buttons to refine the colour (colour dialog), make it transparent and show a rainbow of colours instead of
    /// the standard ones (see PaletteButtonAction)
    /// </summary>
    [ToolboxItem(false)]
    public class ColourPanel : PalettePanel
    {
        public readonly Parameters Parameter;
        private const int CELLSIZE = 24;
        /// <summary>Indices of the buttons, as PaletteButtonAction.Index</summary>
        private const int REFINE = 1, TRANSPARENT = 2, RAINBOW = 3;
        /// <summary>
        /// The order in which the buttons are laid out, left to right, on the rows after the
        /// colours.
        /// </summary>
        private static readonly int[] BUTTONS = { REFINE, TRANSPARENT, RAINBOW };

        private static readonly Color[] g_Standard =
        {
            Color.Black, Color.DimGray, Color.DarkGray, Color.LightGray, Color.White, Color.SaddleBrown,
            Color.DarkRed, Color.Red, Color.OrangeRed, Color.Orange, Color.Gold, Color.Yellow,
            Color.DarkGreen, Color.Green, Color.LimeGreen, Color.LightGreen, Color.Teal, Color.Cyan,
            Color.Navy, Color.Blue, Color.DodgerBlue, Color.LightSkyBlue, Color.Purple, Color.Magenta
        };
        /// <summary>
        /// 36 colours: three rows of 12 hues, 30 degrees apart, one row per lightness.
        /// </summary>
        private static readonly Color[] g_Rainbow = CreateRainbow();

        /// <summary>
        /// Chooses which array Colours returns; it is flipped only by the RAINBOW button.
        /// </summary>
        private bool m_Rainbow;
        /// <summary>The colour shown as selected</summary>
        private Color m_Current;

        public ColourPanel(Parameters parameter)
        {
            Parameter = parameter;
            Name = "pnlColour" + parameter;
            SetStyle(ControlStyles.Selectable | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
            TabStop = true;
            MinimumSize = new Size(CELLSIZE * 3, CELLSIZE * 2);
            // The height fits six columns: 24 standard colours make 4 rows, and the buttons add 1
            // more, giving 5 × 24 = 120 pixels.
            Size = new Size(CELLSIZE * 6, GetPreferredSize(new Size(CELLSIZE * 6, 0)).Height);
        }

        private static Color[] CreateRainbow()
        {
            List<Color> list = new List<Color>();
            // Dark, middle and light rows, in that order.
            foreach (float lightness in new[] { 0.25f, 0.5f, 0.75f })
                for (int hue = 0; hue < 360; hue += 30)
                    list.Add(ColourFromHue(hue, lightness));
            return list.ToArray();
        }

        /// <summary>The fully saturated colour of the hue (degrees) and lightness (0 to 1)</summary>
        private static Color ColourFromHue(float hue, float lightness)
        {
            // HSL with saturation 1: chroma is 1 at lightness 0.5 and 0.5 at lightness 0.25 or
            // 0.75.
            float chroma = 1 - Math.Abs(2 * lightness - 1);
            // The middle component rises and falls within each 60° sector. For hue 30 at lightness
            // 0.5, 30/60 % 2 is 0.5, so second is 0.5 and sector 0 gives (1, 0.5, 0), which is
            // about (255, 128, 0).
            float second = chroma * (1 - Math.Abs(hue / 60 % 2 - 1));
            float[] rgb;
            switch ((int)(hue / 60) % 6)
            {
                case 0: rgb = new[] { chroma, second, 0f }; break;
                case 1: rgb = new[] { second, chroma, 0f }; break;
                case 2: rgb = new[] { 0f, chroma, second }; break;
                case 3: rgb = new[] { 0f, second, chroma }; break;
                case 4: rgb = new[] { second, 0f, chroma }; break;
                default: rgb = new[] { chroma, 0f, second }; break;
            }
            // Lifts all three components evenly to reach the lightness. At lightness 0.75, chroma
            // is 0.5 and lowest is 0.5, so the weakest component is 128 rather than 0.
            float lowest = lightness - chroma / 2;
            return Color.FromArgb((int)Math.Round((rgb[0] + lowest) * 255), (int)Math.Round((rgb[1] + lowest) * 255), (int)Math.Round((rgb[2] + lowest) * 255));
        }

        private Color[] Colours => m_Rainbow ? g_Rainbow : g_Standard;

        #region Layout
        /// <summary>
        /// At least one column, even when narrower than a cell, so the divisions by columns never
        /// divide by zero.
        /// </summary>
        private int Columns(int width) => Math.Max(1, width / CELLSIZE);

        /// <summary>The colours are followed by the buttons, which start a new row</summary>
        private Rectangle CellBounds(int index, bool button)
        {
            int columns = Columns(ClientSize.Width);
            if (button)
                index += (Colours.Length + columns - 1) / columns * columns;
            return new Rectangle(index % columns * CELLSIZE, index / columns * CELLSIZE, CELLSIZE, CELLSIZE);
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            // Uses the proposed width when one is given, otherwise the current width.
            int columns = Columns(proposedSize.Width > 0 ? proposedSize.Width : Width);
            // The colour rows plus the button rows, each rounded up. For example, 36 rainbow
            // colours in 6 columns give 6 + 1 = 7 rows, or 168 pixels.
            int rows = (Colours.Length + columns - 1) / columns + (BUTTONS.Length + columns - 1) / columns;
            return new Size(proposedSize.Width, rows * CELLSIZE);
        }
        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics gr = e.Graphics;
            gr.Clear(BackColor);
            for (int index = 0; index < Colours.Length; index++)
            {
                Rectangle cell = CellBounds(index, false);
                // Leaves a 2 pixel gap between neighbouring cells.
                cell.Inflate(-2, -2);
                using (Brush brush = new SolidBrush(Colours[index]))
                    gr.FillRectangle(brush, cell);
                gr.DrawRectangle(Pens.Gray, cell);
                // Compares ARGB values because Color equality also compares names, so Color.Red
                // would not match an unnamed red. Alpha counts too, so a semi-transparent current
                // colour outlines nothing.
                if (Colours[index].ToArgb() == m_Current.ToArgb())
                    using (Pen pen = new Pen(GUIUtilities.ORANGESELECT, 3))
                        gr.DrawRectangle(pen, Rectangle.Inflate(cell, 1, 1));
            }
            for (int index = 0; index < BUTTONS.Length; index++)
            {
                Rectangle cell = CellBounds(index, true);
                cell.Inflate(-2, -2);
                switch (BUTTONS[index])
                {
                    case REFINE:
                        // Shows the current colour opaque, or white when it is fully transparent.
                        using (Brush brush = new SolidBrush(m_Current.A == 0 ? Color.White : Color.FromArgb(255, m_Current)))
                            gr.FillRectangle(brush, cell);
                        gr.DrawString("...", Font, Brushes.Black, cell, GraphicsUtilities.StringFormatCentreCentre);
                        break;
                    case TRANSPARENT:
                        using (Brush brush = new HatchBrush(HatchStyle.LargeCheckerBoard, Color.LightGray, Color.White))
                            gr.FillRectangle(brush, cell);
                        break;
                    case RAINBOW:
                        // Draws one vertical line per pixel column, sweeping the full hue circle
                        // across the cell's width.
                        for (int x = 0; x < cell.Width; x++)
                            using (Pen pen = new Pen(ColourFromHue(x * 360f / cell.Width, 0.5f)))
                                gr.DrawLine(pen, cell.X + x, cell.Top, cell.X + x, cell.Bottom);
                        break;
                }
                // Outlines the rainbow button in orange while the rainbow is showing.
                gr.DrawRectangle(m_Rainbow && BUTTONS[index] == RAINBOW ? Pens.DarkOrange : Pens.Gray, cell);
            }
            if (Focused)
                ControlPaint.DrawFocusRectangle(gr, ClientRectangle);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Taking focus makes OnGotFocus repaint with the focus rectangle.
            Focus();
            for (int index = 0; index < Colours.Length; index++)
                if (CellBounds(index, false).Contains(e.Location))
                {
                    ChooseColour(Colours[index]);
                    // Returns so a hit cell ends the search before the button checks.
                    return;
                }
            for (int index = 0; index < BUTTONS.Length; index++)
                if (CellBounds(index, true).Contains(e.Location))
                    TriggerAction(new PaletteButtonAction(BUTTONS[index]));
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        /// <summary>Applies the colour to the selected shapes, and makes it the current colour</summary>
        private void ChooseColour(Color colour)
        {
            // m_Current is not changed here; only ReflectSelection updates it.
            Globals.Root.Editor.SetParameterValue(colour.ToArgb(), Parameter);
        }

        /// <summary>Carries out one of the buttons of the palette (see PaletteButtonAction.Index)</summary>
        internal void TriggerAction(PaletteButtonAction action)
        {
            switch (action.Index)
            {
                case REFINE:
                    // The dialog works on the opaque colour, because it has no alpha.
                    using (ColorDialog dialog = new ColorDialog { Color = Color.FromArgb(255, m_Current), FullOpen = true })
                        if (dialog.ShowDialog(this) == DialogResult.OK)
                            ChooseColour(Color.FromArgb(m_Current.A == 0 ? 255 : m_Current.A, dialog.Color));
                    break;
                case TRANSPARENT:
                    // Offers the current transparency as a percentage. Alpha 128 gives 127 × 100 /
                    // 255 = 49 in integer division.
                    string answer = PlatformUtilities.InputBox(Strings.Item("Palette_Transparency"), ((255 - m_Current.A) * 100 / 255).ToString());
                    // Text that is not a number from 0 to 100 is ignored.
                    if (int.TryParse(answer, out int percent) && percent >= 0 && percent <= 100)
                        ChooseColour(Color.FromArgb(255 - percent * 255 / 100, m_Current));
                    break;
                case RAINBOW:
                    m_Rainbow = !m_Rainbow;
                    // The rainbow has 36 colours against 24 standard ones, so the number of rows
                    // changes.
                    Height = GetPreferredSize(new Size(Width, 0)).Height;
                    Invalidate();
                    break;
            }
        }

        protected internal override void ReflectSelection()
        {
            // Uses the first selected shape that has a style for this parameter. With no page, or
            // no such shape, the global value for the parameter applies instead.
            Shape shape = Globals.Root.CurrentPage?.SelectedShapes.FirstOrDefault(selected => selected.StyleObjectForParameter(Parameter) != null);
            m_Current = Color.FromArgb(shape?.GetStyleParameter(Parameter) ?? Globals.ParameterValue(Parameter));
            Invalidate();
        }

        public override void SetToolTips(ToolTip tt)
        {
            tt.SetToolTip(this, Strings.Item("Palette_" + Parameter));
        }
    }
}
