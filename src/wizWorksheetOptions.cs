/*
 * Second and final wizard page that applies the checkbox choices to the new worksheet document.
 * Display must run first: it stores the wizard state that Commit later writes through. Commit sets
 * the protection mode, can hide five palettes and the measurement info line in the document's user
 * settings, and sets typed answers on the first page.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using static Splash.Document;
using Resources;
using static Splash.Strings;

namespace Splash
{
    [ToolboxItem(false)]
    public class wizWorksheetOptions : UserControl, IWizardPage
    {
        private Container components;
        private WrappingCheckBox chkTypedAnswers;
        private WrappingCheckBox chkProtect;
        private WrappingCheckBox chkInfoLine;
        private WrappingCheckBox chkPalettes;
        /// <summary>
        /// Set only by Display; Commit dereferences it, so calling Commit before Display fails.
        /// </summary>
        private WizardWorksheet m_State;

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
            this.chkTypedAnswers = new WrappingCheckBox();
            this.chkProtect = new WrappingCheckBox();
            this.chkInfoLine = new WrappingCheckBox();
            this.chkPalettes = new WrappingCheckBox();
            TableLayoutPanel TableLayoutPanel1 = new TableLayoutPanel();
            TableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            //
            // TableLayoutPanel1
            //
            TableLayoutPanel1.ColumnCount = 1;
            TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            TableLayoutPanel1.Controls.Add(this.chkTypedAnswers, 0, 3);
            TableLayoutPanel1.Controls.Add(this.chkProtect, 0, 0);
            TableLayoutPanel1.Controls.Add(this.chkInfoLine, 0, 2);
            TableLayoutPanel1.Controls.Add(this.chkPalettes, 0, 1);
            TableLayoutPanel1.Dock = DockStyle.Fill;
            TableLayoutPanel1.Location = new Point(0, 0);
            TableLayoutPanel1.Name = "TableLayoutPanel1";
            TableLayoutPanel1.RowCount = 5;
            TableLayoutPanel1.RowStyles.Add(new RowStyle());
            TableLayoutPanel1.RowStyles.Add(new RowStyle());
            TableLayoutPanel1.RowStyles.Add(new RowStyle());
            TableLayoutPanel1.RowStyles.Add(new RowStyle());
            TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            TableLayoutPanel1.Size = new Size(455, 275);
            TableLayoutPanel1.TabIndex = 0;
            //
            // chkTypedAnswers
            //
            this.chkTypedAnswers.AutoSize = true;
            this.chkTypedAnswers.Dock = DockStyle.Fill;
            this.chkTypedAnswers.Location = new Point(3, 84);
            this.chkTypedAnswers.Name = "chkTypedAnswers";
            this.chkTypedAnswers.Size = new Size(449, 21);
            this.chkTypedAnswers.TabIndex = 19;
            this.chkTypedAnswers.Text = "[Worksheet_TypedAnswers]";
            this.chkTypedAnswers.UseVisualStyleBackColor = true;
            //
            // chkProtect
            //
            this.chkProtect.AutoSize = true;
            this.chkProtect.Checked = true;
            this.chkProtect.CheckState = CheckState.Checked;
            this.chkProtect.Dock = DockStyle.Fill;
            this.chkProtect.Location = new Point(3, 3);
            this.chkProtect.Name = "chkProtect";
            this.chkProtect.Size = new Size(449, 21);
            this.chkProtect.TabIndex = 16;
            this.chkProtect.Text = "[Worksheet_Protect]";
            this.chkProtect.UseVisualStyleBackColor = true;
            //
            // chkInfoLine
            //
            this.chkInfoLine.AutoSize = true;
            this.chkInfoLine.Dock = DockStyle.Fill;
            this.chkInfoLine.Location = new Point(3, 57);
            this.chkInfoLine.Name = "chkInfoLine";
            this.chkInfoLine.Size = new Size(449, 21);
            this.chkInfoLine.TabIndex = 18;
            this.chkInfoLine.Text = "[Worksheet_InfoLine]";
            this.chkInfoLine.UseVisualStyleBackColor = true;
            //
            // chkPalettes
            //
            this.chkPalettes.AutoSize = true;
            this.chkPalettes.Checked = true;
            this.chkPalettes.CheckState = CheckState.Checked;
            this.chkPalettes.Dock = DockStyle.Fill;
            this.chkPalettes.Location = new Point(3, 30);
            this.chkPalettes.Name = "chkPalettes";
            this.chkPalettes.Size = new Size(449, 21);
            this.chkPalettes.TabIndex = 17;
            this.chkPalettes.Text = "[Worksheet_StylePalettes]";
            this.chkPalettes.UseVisualStyleBackColor = true;
            //
            // wizWorksheetOptions
            //
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(TableLayoutPanel1);
            this.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.Margin = new Padding(4);
            this.Name = "wizWorksheetOptions";
            this.Size = new Size(455, 275);
            TableLayoutPanel1.ResumeLayout(false);
            TableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        public wizWorksheetOptions()
        {
            {
                InitializeComponent();
            }
        }

        public IWizardPage Commit(IWizardPage existingNext)
        {
            // The protect box starts checked, so new worksheets are protected unless the user
            // clears it.
            m_State.Document.ProtectionMode = (chkProtect.Checked) ? ProtectionModes.Protected : ProtectionModes.Unprotected;

            // Settings are written only to hide; a checked box leaves any existing palette
            // settings untouched.
            if (!chkPalettes.Checked)
            {
                // Hide the palettes
                m_State.Document.UserSettings.Write(Config.ShowPaletteKey(Parameters.FillColour), false);
                m_State.Document.UserSettings.Write(Config.ShowPaletteKey(Parameters.LineColour), false);
                m_State.Document.UserSettings.Write(Config.ShowPaletteKey(Parameters.LinePattern), false);
                m_State.Document.UserSettings.Write(Config.ShowPaletteKey(Parameters.MarkerType), false);
                m_State.Document.UserSettings.Write(Config.ShowPaletteKey(Parameters.FontSize), false);
            }

            if (!chkInfoLine.Checked)
            {
                // Unlike the palette writes, this value is stored as the string form of false.
                m_State.Document.UserSettings.Write("Show_InfoMeasurement", false.ToString());
            }

            // Only page 0 gets the setting, so any later pages keep their own value.
            m_State.Document.Page(0).TypedAnswers = chkTypedAnswers.Checked;

            // Returns no next page, which matches IsLast being true.
            return null;
        }

        public void Display(WizardState state)
        {
            // The cast throws if the wizard passes any state other than WizardWorksheet.
            m_State = (WizardWorksheet)state;
            state.Image = AM.Wizard_Worksheet_Options;
        }

        public void Hiding()
        {
        }

        public bool IsLast
        {
            get
            {
                return true;
            }
        }
    }
}
