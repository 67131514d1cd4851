/*
 * First wizard page, which chooses between a printed A4 worksheet and a full-screen one. Display
 * copies the stored A4 flag into two icon radios and sets the side image and text. Commit writes
 * the choice back to the shared WizardWorksheetFull state. It then hands on the next page, reusing
 * it if possible.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Resources;
using static Splash.Strings;

namespace Splash
{
    [ToolboxItem(false)]
    public class wizWorksheetStart : UserControl, IWizardPage
    {
        private Container components;
        private Label lblScreen;
        private Label lblA4;
        private IconRadio2 rdoScreen;
        private IconRadio2 rdoA4;
        private WizardWorksheetFull m_State;

        [System.Diagnostics.DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.lblScreen = new Label();
            this.lblA4 = new Label();
            this.rdoA4 = new IconRadio2();
            this.rdoScreen = new IconRadio2();
            TableLayoutPanel TableLayoutPanel1 = new TableLayoutPanel();
            Label Label1 = new Label();
            Label Label2 = new Label();
            TableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            //
            // TableLayoutPanel1
            //
            TableLayoutPanel1.ColumnCount = 2;
            TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100F));
            TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            TableLayoutPanel1.Controls.Add(this.lblScreen, 1, 3);
            TableLayoutPanel1.Controls.Add(Label1, 0, 1);
            TableLayoutPanel1.Controls.Add(this.lblA4, 1, 2);
            TableLayoutPanel1.Controls.Add(this.rdoA4, 0, 2);
            TableLayoutPanel1.Controls.Add(this.rdoScreen, 0, 3);
            TableLayoutPanel1.Controls.Add(Label2, 0, 0);
            TableLayoutPanel1.Dock = DockStyle.Fill;
            TableLayoutPanel1.Location = new Point(0, 0);
            TableLayoutPanel1.Margin = new Padding(4);
            TableLayoutPanel1.Name = "TableLayoutPanel1";
            TableLayoutPanel1.RowCount = 4;
            TableLayoutPanel1.RowStyles.Add(new RowStyle());
            TableLayoutPanel1.RowStyles.Add(new RowStyle());
            TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            TableLayoutPanel1.Size = new Size(568, 421);
            TableLayoutPanel1.TabIndex = 2;
            //
            // lblScreen
            //
            this.lblScreen.Location = new Point(104, 227);
            this.lblScreen.Margin = new Padding(4, 0, 4, 0);
            this.lblScreen.Name = "lblScreen";
            this.lblScreen.Size = new Size(460, 89);
            this.lblScreen.TabIndex = 3;
            this.lblScreen.Text = "[Worksheet_Screen]";
            this.lblScreen.TextAlign = ContentAlignment.MiddleLeft;
            this.lblScreen.Click += new EventHandler(lblScreen_Click);
            //
            // Label1
            //
            Label1.AutoSize = true;
            TableLayoutPanel1.SetColumnSpan(Label1, 2);
            Label1.Dock = DockStyle.Fill;
            Label1.Location = new Point(4, 17);
            Label1.Margin = new Padding(4, 0, 4, 0);
            Label1.Name = "Label1";
            Label1.Size = new Size(560, 17);
            Label1.TabIndex = 0;
            Label1.Text = "[Worksheet_Size]";
            //
            // lblA4
            //
            this.lblA4.Location = new Point(104, 34);
            this.lblA4.Margin = new Padding(4, 0, 4, 0);
            this.lblA4.Name = "lblA4";
            this.lblA4.Size = new Size(460, 85);
            this.lblA4.TabIndex = 2;
            this.lblA4.Text = "[Worksheet_A4]";
            this.lblA4.TextAlign = ContentAlignment.MiddleLeft;
            this.lblA4.Click += new EventHandler(lblA4_Click);
            //
            // rdoA4
            //
            this.rdoA4.BackColor = Color.Transparent;
            this.rdoA4.Cursor = Cursors.Hand;
            this.rdoA4.Image = AM.WorksheetA4_64;
            this.rdoA4.ImageName = "";
            this.rdoA4.Location = new Point(4, 38);
            this.rdoA4.Margin = new Padding(4);
            this.rdoA4.Name = "rdoA4";
            this.rdoA4.Size = new Size(92, 89);
            this.rdoA4.TabIndex = 0;
            this.rdoA4.Toggle = false;
            //
            // rdoScreen
            //
            this.rdoScreen.BackColor = Color.Transparent;
            this.rdoScreen.Cursor = Cursors.Hand;
            this.rdoScreen.Image = AM.WorksheetFullScreen_64;
            this.rdoScreen.ImageName = "";
            this.rdoScreen.Location = new Point(4, 231);
            this.rdoScreen.Margin = new Padding(4);
            this.rdoScreen.Name = "rdoScreen";
            this.rdoScreen.Size = new Size(92, 89);
            this.rdoScreen.TabIndex = 1;
            this.rdoScreen.Toggle = false;
            //
            // Label2
            //
            Label2.AutoSize = true;
            TableLayoutPanel1.SetColumnSpan(Label2, 2);
            Label2.Dock = DockStyle.Fill;
            Label2.Location = new Point(3, 0);
            Label2.Name = "Label2";
            Label2.Size = new Size(562, 17);
            Label2.TabIndex = 4;
            Label2.Text = "[WizardWorksheetFull_Intro]";
            //
            // wizWorksheetStart
            //
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(TableLayoutPanel1);
            this.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.Margin = new Padding(4);
            this.Name = "wizWorksheetStart";
            this.Size = new Size(568, 421);
            TableLayoutPanel1.ResumeLayout(false);
            TableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        public wizWorksheetStart()
        {
            {
                InitializeComponent();
            }
        }

        public IWizardPage Commit(IWizardPage existingNext)
        {
            // Reuses an existing tools page so its settings survive going back and forward; any
            // other page type is replaced.
            if (!(existingNext is wizWorksheetTools))
                existingNext = new wizWorksheetTools();

            // Only rdoA4 is read, so any state where it is not selected counts as full screen.
            m_State.A4 = rdoA4.Selected;

            return existingNext;
        }

        public void Display(WizardState state)
        {
            m_State = (WizardWorksheetFull)state;

            // The two radios are set as opposites so exactly one starts selected.
            rdoA4.Selected = m_State.A4;
            rdoScreen.Selected = !m_State.A4;

            state.Image = AM.Start_Create_Custom;
            state.Explain = Strings.Item("WizardWorksheetFull_SideBar", false);
        }

        public void Hiding()
        {
        }

        public bool IsLast
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Clicking the description label selects the radio in the same row, making the whole row
        /// clickable.
        /// </summary>
        public void lblA4_Click(object sender, EventArgs e)
        {
            rdoA4.Selected = true;
        }

        public void lblScreen_Click(object sender, EventArgs e)
        {
            rdoScreen.Selected = true;
        }
    }
}
