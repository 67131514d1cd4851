/*
 * Builds one row of toggle buttons for each style parameter it is given, each button tagged with a
 * (parameter, value) pair and drawn with a sample of that value, plus a font face list when font
 * size is among them. Clicks and face choices send values to the editor. ReflectSelection later
 * checks the buttons matching the current values. OnLayout stacks the rows by the same rule that
 * GetPreferredSize measures. m_Filling stops the list's programmatic changes from being sent back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// A palette of buttons choosing the values of style parameters (line width and pattern, fill pattern, marker type and
    /// size, font size and face), each button showing a sample of its value
    /// </summary>
    [ToolboxItem(false)]
    public class ctrStylePalette : PalettePanel
    {
        private const int BUTTONSIZE = 36;
        /// <summary>The rows of the palette, one for each parameter</summary>
        private readonly List<Control> m_Parts = new List<Control>();
        private readonly List<CheckBox> m_Buttons = new List<CheckBox>();
        private readonly ComboBox cmbFace;
        /// <summary>
        /// True while ReflectSelection sets the face list, so that its SelectedIndexChanged does
        /// not write the value back to the editor.
        /// </summary>
        private bool m_Filling;

        public ctrStylePalette(params Parameters[] parameters)
        {
            // The name comes from the first parameter, so at least one parameter must be given; an
            // empty call fails here with an index error.
            Name = "ctrStyle" + parameters[0];
            foreach (Parameters parameter in parameters)
            {
                ButtonPanel panel = new ButtonPanel { ButtonSize = BUTTONSIZE, Name = "pnl" + parameter };
                foreach (int value in Values(parameter))
                {
                    // Button_Click, ReflectSelection and SetToolTips all unpack this tuple tag.
                    // AutoCheck is off, so only ReflectSelection changes the checked state.
                    CheckBox button = new CheckBox { Appearance = Appearance.Button, AutoCheck = false, Image = CreateSample(parameter, value), Tag = (parameter, value) };
                    button.OrangeWhenSelected();
                    button.Click += Button_Click;
                    m_Buttons.Add(button);
                    panel.AddExisting(button);
                }
                m_Parts.Add(panel);
            }
            // The face list is added only alongside font size, and the index of its selected item
            // is what is sent and compared as the FontFace value.
            if (parameters.Contains(Parameters.FontSize))
            {
                cmbFace = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Name = "cmbFace" };
                SystemFonts.CheckInstalledFonts();
                for (int index = 0; index < SystemFonts.Count; index++)
                    cmbFace.Items.Add(SystemFonts.Name(index));
                cmbFace.SelectedIndexChanged += cmbFace_SelectedIndexChanged;
                m_Parts.Add(cmbFace);
            }
            Controls.AddRange(m_Parts.ToArray());
            Size = new Size(BUTTONSIZE * 4, GetPreferredSize(new Size(BUTTONSIZE * 4, 0)).Height);
        }

        /// <summary>The values offered for the parameter</summary>
        private static IEnumerable<int> Values(Parameters parameter)
        {
            switch (parameter)
            {
                case Parameters.LineWidth:
                    return ParameterSupport.StandardLineWidths.Select(width => (int)width);
                case Parameters.LinePattern:
                    return new[] { DashStyle.Solid, DashStyle.Dash, DashStyle.Dot, DashStyle.DashDot, DashStyle.DashDotDot }.Select(pattern => (int)pattern);
                case Parameters.FillPattern:
                    // Every fill pattern except Texture is offered, in enum order.
                    return Enum.GetValues(typeof(Shape.FillStyleC.Patterns)).Cast<int>().Where(pattern => pattern != (int)Shape.FillStyleC.Patterns.Texture);
                case Parameters.MarkerType:
                    // Cast<byte> unboxes each enum value to its underlying type, which works only
                    // while Marker.MarkerStyleC.Types is declared on byte; the bytes are then
                    // widened to int.
                    return Enum.GetValues(typeof(Marker.MarkerStyleC.Types)).Cast<byte>().Select(type => (int)type);
                case Parameters.MarkerSize:
                    return new[] { 1, 2, 3, 5 };
                case Parameters.FontSize:
                    // Font sizes are held in hundredths of a point: 12 point is 1200, and
                    // CreateSample divides by 100 to print 12.
                    return new[] { 8, 10, 12, 14, 18, 24, 36, 48 }.Select(size => size * 100);
            }
            throw new ArgumentException("No values for " + parameter);
        }

        /// <summary>Draws the image for the button choosing the value</summary>
        private static Bitmap CreateSample(Parameters parameter, int value)
        {
            Bitmap image = new Bitmap(BUTTONSIZE - 8, BUTTONSIZE - 8);
            Rectangle area = new Rectangle(3, 3, image.Width - 6, image.Height - 6);
            using (Graphics gr = Graphics.FromImage(image))
            {
                gr.SmoothingMode = SmoothingMode.AntiAlias;
                switch (parameter)
                {
                    case Parameters.LineWidth:
                    case Parameters.LinePattern:
                        // A width value is read as hundredths of a millimetre (2540 per inch) and
                        // turned into pixels at the system DPI, never below 1. At 96 DPI, a value
                        // of 50 gives about 1.9 pixels. Pattern samples all use a 2-pixel pen.
                        using (Pen pen = new Pen(Color.Black, parameter == Parameters.LineWidth ? Math.Max(1, value * GraphicsUtilities.SystemDPI / 2540f) : 2))
                        {
                            if (parameter == Parameters.LinePattern)
                                pen.DashStyle = (DashStyle)value;
                            gr.DrawLine(pen, area.Left, area.Top + area.Height / 2, area.Right, area.Top + area.Height / 2);
                        }
                        break;
                    case Parameters.FillPattern:
                        Shape.FillStyleC.Patterns pattern = (Shape.FillStyleC.Patterns)value;
                        // Solid fills grey and Empty leaves the inside blank. Any other pattern
                        // number is cast directly to the HatchStyle of the same number. The
                        // outline is drawn in every case.
                        if (pattern == Shape.FillStyleC.Patterns.Solid)
                            gr.FillRectangle(Brushes.DimGray, area);
                        else if (pattern != Shape.FillStyleC.Patterns.Empty)
                            using (Brush brush = new HatchBrush((HatchStyle)pattern, Color.Black, Color.White))
                                gr.FillRectangle(brush, area);
                        gr.DrawRectangle(Pens.Black, area);
                        break;
                    case Parameters.MarkerType:
                    case Parameters.MarkerSize:
                        Marker marker = new Marker();
                        marker.InitialiseGUISample();
                        // Each sample varies only its own parameter: a type sample uses size 3,
                        // and a size sample uses type 0.
                        marker.SetStyleParameter(Parameters.MarkerType, parameter == Parameters.MarkerType ? value : 0, Shape.StyleBase.Reason.Other);
                        marker.SetStyleParameter(Parameters.MarkerSize, parameter == Parameters.MarkerSize ? value : 3, Shape.StyleBase.Reason.Other);
                        // the sample is at (18, 18); this fits a marker of size 5 into the image
                        const float SCALE = 2.5f;
                        // Moves the origin to the image centre (14, 14), scales by 2.5, then
                        // shifts by -18 so that the marker's point (18, 18) lands in the middle.
                        gr.TranslateTransform(image.Width / 2f, image.Height / 2f);
                        gr.ScaleTransform(SCALE, SCALE);
                        gr.TranslateTransform(-18, -18);
                        using (NetCanvas canvas = new NetCanvas(gr))
                            marker.Draw(canvas, SCALE, SCALE, null, InvalidationBuffer.Base);
                        marker.Dispose();
                        break;
                    case Parameters.FontSize:
                        using (Font font = new Font(FontFamily.GenericSansSerif, 8))
                            gr.DrawString((value / 100).ToString(), font, Brushes.Black, new RectangleF(0, 0, image.Width, image.Height), GraphicsUtilities.StringFormatCentreCentre);
                        break;
                }
            }
            return image;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            int top = 0;
            foreach (Control part in m_Parts)
            {
                // Button rows take the height they need at the full client width, while the face
                // list keeps its own height. Parts are stacked in m_Parts order with 4 pixels
                // after each.
                int height = part is ButtonPanel ? part.GetPreferredSize(new Size(ClientSize.Width, 0)).Height : part.Height;
                part.SetBounds(0, top, ClientSize.Width, height);
                top += height + 4;
            }
            base.OnLayout(e);
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            int width = proposedSize.Width > 0 ? proposedSize.Width : Width;
            // Uses the same rule as OnLayout, including the 4 pixels after the last part, so the
            // measured height fits the layout; a proposed width of 0 or less falls back to the
            // current width.
            int height = m_Parts.Sum(part => (part is ButtonPanel ? part.GetPreferredSize(new Size(width, 0)).Height : part.Height) + 4);
            return new Size(width, height);
        }

        private void Button_Click(object sender, EventArgs e)
        {
            (Parameters parameter, int value) = ((Parameters, int))((Control)sender).Tag;
            Globals.Root.Editor.SetParameterValue(value, parameter);
        }

        private void cmbFace_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips changes made while ReflectSelection is filling, and the -1 index of an empty
            // choice.
            if (!m_Filling && cmbFace.SelectedIndex >= 0)
                Globals.Root.Editor.SetParameterValue(cmbFace.SelectedIndex, Parameters.FontFace);
        }

        /// <summary>The value of the parameter in the selected shapes (or the current value if none has it)</summary>
        private static int CurrentValue(Parameters parameter)
        {
            // Takes the first selected shape that has a style object for the parameter. With no
            // current page or no such shape, it falls back to Globals.ParameterValue.
            Shape shape = Globals.Root.CurrentPage?.SelectedShapes.FirstOrDefault(selected => selected.StyleObjectForParameter(parameter) != null);
            return shape?.GetStyleParameter(parameter) ?? Globals.ParameterValue(parameter);
        }

        protected internal override void ReflectSelection()
        {
            m_Filling = true;
            try
            {
                foreach (CheckBox button in m_Buttons)
                {
                    (Parameters parameter, int value) = ((Parameters, int))button.Tag;
                    // A button is checked only when the current value equals its own exactly, so a
                    // value that is not offered leaves its whole row unchecked.
                    button.Checked = CurrentValue(parameter) == value;
                }
                if (cmbFace != null)
                    cmbFace.SelectedIndex = CurrentValue(Parameters.FontFace) < cmbFace.Items.Count ? CurrentValue(Parameters.FontFace) : -1;
            }
            finally
            {
                m_Filling = false;
            }
        }

        public override void SetToolTips(ToolTip tt)
        {
            foreach (CheckBox button in m_Buttons)
            {
                (Parameters parameter, int value) = ((Parameters, int))button.Tag;
                // The tip is the parameter's caption followed by the stored number, so a 12-point
                // font size button shows 1200.
                tt.SetToolTip(button, Strings.Item("Palette_" + parameter) + " " + value);
            }
        }
    }
}
