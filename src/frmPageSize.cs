/*
 * Lets the user set the page width, height and margin in millimetres, choosing a standard paper
 * size or Custom, with a Landscape box, and applies the result to every page of a document. The
 * combo, the two sizes and the Landscape box are kept in step through two handlers: picking a size
 * or toggling Landscape rewrites the numbers, and typing numbers reselects the matching size and
 * orientation. The shared m_Filling flag stops each handler from re-triggering the other while it
 * writes to the controls. Display builds the form from the current page and, on OK, calls Apply,
 * which records each page in the caller's transaction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Sets the size, orientation and margin of the pages of the document
    /// </summary>
    internal class frmPageSize : FormX
    {
        /// <summary>The standard sizes (mm, portrait); the last entry of the combo is Custom</summary>
        private static readonly (string Name, SizeF Size)[] SIZES = { ("A3", new SizeF(297, 420)), ("A4", new SizeF(210, 297)), ("A5", new SizeF(148, 210)), ("Letter", new SizeF(215.9f, 279.4f)), ("Legal", new SizeF(215.9f, 355.6f)) };

        /// <summary>
        /// Index i (for i below SIZES.Length) is SIZES[i]; index SIZES.Length is the Custom entry
        /// added in the constructor.
        /// </summary>
        internal readonly ComboBox cmbSize = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Name = "cmbSize" };
        internal readonly NumericUpDown nudWidth = new NumericUpDown { Minimum = 20, Maximum = 2000, DecimalPlaces = 1, Name = "nudWidth" };
        internal readonly NumericUpDown nudHeight = new NumericUpDown { Minimum = 20, Maximum = 2000, DecimalPlaces = 1, Name = "nudHeight" };
        internal readonly NumericUpDown nudMargin = new NumericUpDown { Minimum = 0, Maximum = 50, DecimalPlaces = 1, Name = "nudMargin" };
        internal readonly CheckBox chkLandscape = new CheckBox { Text = "[PageSize_Landscape]", Name = "chkLandscape", AutoSize = true };
        internal readonly Button btnOK = new Button { Text = "[OK]", DialogResult = DialogResult.OK, Name = "btnOK" };
        /// <summary>
        /// True while code is writing to the controls, so that the change events this raises are
        /// ignored by SizeChosen and Resized.
        /// </summary>
        private bool m_Filling;

        public frmPageSize(Page page)
        {
            Text = Strings.Item("Verb_PageSize");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            foreach (var size in SIZES)
                cmbSize.Items.Add(size.Name);
            cmbSize.Items.Add(Strings.Item("PageSize_Custom"));
            TableLayoutPanel table = DialogLayout.Create(this, btnOK);
            DialogLayout.AddRow(table, "[PageSize_Paper]", cmbSize);
            DialogLayout.AddRow(table, "[PageSize_Width]", nudWidth);
            DialogLayout.AddRow(table, "[PageSize_Height]", nudHeight);
            DialogLayout.AddRow(table, "[PageSize_Margin]", nudMargin);
            DialogLayout.AddRow(table, "", chkLandscape);
            Strings.Translate(this);

            m_Filling = true;
            nudWidth.Value = (decimal)page.PhysicalSize.Width;
            nudHeight.Value = (decimal)page.PhysicalSize.Height;
            nudMargin.Value = (decimal)page.Margin;
            // Orientation is inferred from the page itself; a square page counts as portrait.
            chkLandscape.Checked = page.PhysicalSize.Width > page.PhysicalSize.Height;
            SelectMatchingSize();
            m_Filling = false;
            // The handlers are attached only after the initial values are in place, so filling the
            // form raises none of them.
            cmbSize.SelectedIndexChanged += (s, e) => SizeChosen();
            chkLandscape.CheckedChanged += (s, e) => SizeChosen();
            nudWidth.ValueChanged += (s, e) => Resized();
            nudHeight.ValueChanged += (s, e) => Resized();
        }

        private void SelectMatchingSize()
        {
            // The two values are put in portrait order (shorter first) so that a landscape page
            // still matches its standard size.
            SizeF size = new SizeF((float)Math.Min(nudWidth.Value, nudHeight.Value), (float)Math.Max(nudWidth.Value, nudHeight.Value));
            // A size matches when both sides are within 0.5 mm; for example 279.4 × 216 becomes
            // 216 × 279.4 and matches Letter (215.9 × 279.4).
            int index = Array.FindIndex(SIZES, s => Math.Abs(s.Size.Width - size.Width) < 0.5 && Math.Abs(s.Size.Height - size.Height) < 0.5);
            // No match selects the Custom entry, which sits just after the standard sizes.
            cmbSize.SelectedIndex = index >= 0 ? index : SIZES.Length;
        }

        private void SizeChosen()
        {
            // SelectedIndex is -1 when nothing is selected, and then there is no size to apply.
            if (m_Filling || cmbSize.SelectedIndex < 0)
                return;
            m_Filling = true;
            // For Custom, the current numbers are kept, only put into portrait order so that the
            // Landscape box can decide which side is the width.
            SizeF size = cmbSize.SelectedIndex < SIZES.Length ? SIZES[cmbSize.SelectedIndex].Size : new SizeF((float)Math.Min(nudWidth.Value, nudHeight.Value), (float)Math.Max(nudWidth.Value, nudHeight.Value));
            // For example, A4 with Landscape checked gives width 297 and height 210.
            nudWidth.Value = (decimal)(chkLandscape.Checked ? size.Height : size.Width);
            // The ValueChanged events raised by these two assignments reach Resized, which returns
            // at once because m_Filling is set.
            nudHeight.Value = (decimal)(chkLandscape.Checked ? size.Width : size.Height);
            m_Filling = false;
        }

        private void Resized()
        {
            if (m_Filling)
                return;
            m_Filling = true;
            // Setting Checked and SelectedIndex here raises CheckedChanged and
            // SelectedIndexChanged, which reach SizeChosen; the flag makes it return so that the
            // typed numbers are not overwritten.
            chkLandscape.Checked = nudWidth.Value > nudHeight.Value;
            SelectMatchingSize();
            m_Filling = false;
        }

        /// <summary>Sets every page of the document to the size chosen</summary>
        internal void Apply(Document document, Transaction transaction)
        {
            SizeF size = new SizeF((float)nudWidth.Value, (float)nudHeight.Value);
            // The margin is capped at a quarter of the shorter side; for example, a 20 × 40 mm
            // page with a 10 mm margin gets 5 mm.
            float margin = Math.Min((float)nudMargin.Value, Math.Min(size.Width, size.Height) / 4);
            foreach (Page page in document.Pages)
            {
                // Each page is registered with the transaction before it is changed.
                transaction.Edit(page);
                page.SetSize(size, margin);
            }
            // Marks the transaction as a page size change for whoever processes it.
            transaction.IsPageSizeChange = true;
        }

        /// <summary>Lets the user change the page size; false if cancelled</summary>
        public static bool Display(Document document, Transaction transaction)
        {
            // The initial values come from the page currently shown, but Apply affects every page
            // of the document passed in.
            using (frmPageSize form = new frmPageSize(Globals.Root.CurrentPage))
            {
                if (!form.ShowModalX())
                    return false;
                form.Apply(document, transaction);
                return true;
            }
        }
    }

    /// <summary>
    /// Lays out the simple dialogs: rows of a label and a control, with OK and Cancel below
    /// </summary>
    internal static class DialogLayout
    {
        /// <summary>
        /// Sets up form as an auto-sized dialog with a two-column table for the rows and an
        /// OK/Cancel strip along the bottom; it returns the table for AddRow.
        /// </summary>
        public static TableLayoutPanel Create(Form form, Button ok)
        {
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.AutoSize = true;
            form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            form.ShowInTaskbar = false;
            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
            Button cancel = new Button { Text = "[Cancel]", DialogResult = DialogResult.Cancel, Name = "btnCancel" };
            // RightToLeft flow places the first button added, Cancel, at the right edge with OK to
            // its left.
            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Bottom };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            form.Controls.Add(table);
            // WinForms docks controls from the last added back to the first, so the bottom button
            // strip claims its space before the table fills what is left.
            form.Controls.Add(buttons);
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            return table;
        }

        /// <summary>
        /// Each call fills one row of the two-column table: the label in the first column and the
        /// control in the second. An empty label keeps the control in the second column.
        /// </summary>
        public static void AddRow(TableLayoutPanel table, string label, Control control)
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            table.Controls.Add(control);
        }
    }
}
