/*
 * Lets the user choose the paper type of one page from every value of the Paper.Papers enum, set
 * one grid spacing and show or hide the grid. The constructor fills the controls from the page. On
 * OK, Display calls Apply, which replaces the page's paper with a new one of the chosen type
 * (built from the old one) and records both the page and the new paper in the caller's
 * transaction.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Chooses the paper of a page: its kind (plain, square, graph, isometric...), the spacing of its grid and whether the grid is shown
    /// </summary>
    internal class frmPaper : FormX
    {
        internal readonly ComboBox cmbPaper = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Name = "cmbPaper" };
        internal readonly NumericUpDown nudSpacing = new NumericUpDown { Minimum = 1, Maximum = 100, DecimalPlaces = 1, Name = "nudSpacing" };
        internal readonly CheckBox chkGridVisible = new CheckBox { Text = "[Paper_GridVisible]", Name = "chkGridVisible", AutoSize = true };
        internal readonly Button btnOK = new Button { Text = "[OK]", DialogResult = DialogResult.OK, Name = "btnOK" };

        /// <summary>
        /// Combo index i is the enum value PAPERS[i], in the enum's declaration order, which is how
        /// the selection maps back in Apply.
        /// </summary>
        private static readonly Paper.Papers[] PAPERS = Enum.GetValues(typeof(Paper.Papers)).Cast<Paper.Papers>().ToArray();

        public frmPaper(Page page)
        {
            Text = Strings.Item("Verb_EditPaper");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            foreach (Paper.Papers paper in PAPERS)
                cmbPaper.Items.Add(Strings.Item("Paper_" + paper));
            TableLayoutPanel table = DialogLayout.Create(this, btnOK);
            DialogLayout.AddRow(table, "[Paper_Type]", cmbPaper);
            DialogLayout.AddRow(table, "[Paper_Spacing]", nudSpacing);
            DialogLayout.AddRow(table, "", chkGridVisible);
            Strings.Translate(this);
            cmbPaper.SelectedIndex = Array.IndexOf(PAPERS, page.Paper.PaperType);
            // The value is clamped to the control's range of 1 to 100 because NumericUpDown
            // refuses values outside it; for example, an interval of 0.5 shows as 1.
            nudSpacing.Value = (decimal)Math.Max(1, Math.Min(100, page.Paper.XInterval));
            chkGridVisible.Checked = page.Paper.GridVisible;
        }

        internal void Apply(Page page, Transaction transaction)
        {
            transaction.Edit(page);
            // A new Paper object replaces the old one, which is passed to CreateNew as its
            // starting point; the new object is then registered as created in the transaction.
            page.Paper = Paper.CreateNew(PAPERS[cmbPaper.SelectedIndex], page.Paper);
            transaction.Create(page.Paper);
            // The same spacing is used for both directions.
            page.Paper.SetIntervals((float)nudSpacing.Value, (float)nudSpacing.Value, -1);
            page.Paper.GridVisible = chkGridVisible.Checked;
            // The page's look has changed, so its cached thumbnail is dropped.
            page.DiscardThumbnail();
        }

        /// <summary>Lets the user change the paper of the page; false if cancelled</summary>
        public static bool Display(Page page, Transaction transaction)
        {
            using (frmPaper form = new frmPaper(page))
            {
                if (!form.ShowModalX())
                    return false;
                form.Apply(page, transaction);
                return true;
            }
        }
    }
}
