namespace Splash
{
    partial class wizBackPages2
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.tablePageFailed = new System.Windows.Forms.TableLayoutPanel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lnkFailBack = new System.Windows.Forms.LinkLabel();
            this.lnkFailReport = new System.Windows.Forms.LinkLabel();
            this.flowPages = new System.Windows.Forms.FlowLayoutPanel();
            this.lblCount = new System.Windows.Forms.Label();
            this.lnkAll = new System.Windows.Forms.LinkLabel();
            this.lnkNone = new System.Windows.Forms.LinkLabel();
            this.tableWarning = new System.Windows.Forms.TableLayoutPanel();
            this.lnkWarningSend = new System.Windows.Forms.LinkLabel();
            this.lblWarnings = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pnlPages = new ButtonPanel();
            this.stylist1 = new Stylist(this.components);
            System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
            System.Windows.Forms.TableLayoutPanel TableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            TableLayoutPanel1.SuspendLayout();
            this.tablePageFailed.SuspendLayout();
            this.flowPages.SuspendLayout();
            this.tableWarning.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.stylist1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Dock = System.Windows.Forms.DockStyle.Fill;
            label1.Location = new System.Drawing.Point(3, 0);
            label1.Name = "Label1";
            label1.Size = new System.Drawing.Size(577, 17);
            label1.TabIndex = 0;
            label1.Text = "[WizardBackFile_Pages2]";
            // 
            // TableLayoutPanel1
            // 
            TableLayoutPanel1.ColumnCount = 1;
            TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            TableLayoutPanel1.Controls.Add(this.tablePageFailed, 0, 3);
            TableLayoutPanel1.Controls.Add(label1, 0, 0);
            TableLayoutPanel1.Controls.Add(this.pnlPages, 0, 1);
            TableLayoutPanel1.Controls.Add(this.flowPages, 0, 4);
            TableLayoutPanel1.Controls.Add(this.tableWarning, 0, 2);
            TableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            TableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            TableLayoutPanel1.Name = "TableLayoutPanel1";
            TableLayoutPanel1.RowCount = 6;
            TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
            TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 8f));
            TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
            TableLayoutPanel1.Size = new System.Drawing.Size(583, 457);
            TableLayoutPanel1.TabIndex = 0;
            // 
            // tablePageFailed
            // 
            this.tablePageFailed.AutoSize = true;
            this.tablePageFailed.ColumnCount = 2;
            this.tablePageFailed.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tablePageFailed.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tablePageFailed.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20f));
            this.tablePageFailed.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20f));
            this.tablePageFailed.Controls.Add(this.panel2, 0, 0);
            this.tablePageFailed.Controls.Add(this.lnkFailBack, 1, 0);
            this.tablePageFailed.Controls.Add(this.lnkFailReport, 1, 1);
            this.tablePageFailed.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tablePageFailed.Location = new System.Drawing.Point(0, 394);
            this.tablePageFailed.Margin = new System.Windows.Forms.Padding(0);
            this.tablePageFailed.Name = "tablePageFailed";
            this.tablePageFailed.RowCount = 2;
            this.tablePageFailed.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tablePageFailed.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
            this.tablePageFailed.Size = new System.Drawing.Size(583, 38);
            this.tablePageFailed.TabIndex = 11;
            this.tablePageFailed.Visible = false;
            // 
            // panel2
            // 
            this.panel2.BackgroundImage = Resources.AM.RedCross_32;
            this.panel2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.panel2.Location = new System.Drawing.Point(3, 3);
            this.panel2.MaximumSize = new System.Drawing.Size(32, 32);
            this.panel2.MinimumSize = new System.Drawing.Size(32, 32);
            this.panel2.Name = "panel2";
            this.tablePageFailed.SetRowSpan(this.panel2, 2);
            this.panel2.Size = new System.Drawing.Size(32, 32);
            this.panel2.TabIndex = 9;
            // 
            // lnkFailBack
            // 
            this.lnkFailBack.AutoSize = true;
            this.lnkFailBack.Location = new System.Drawing.Point(41, 0);
            this.lnkFailBack.Name = "lnkFailBack";
            this.lnkFailBack.Size = new System.Drawing.Size(196, 17);
            this.lnkFailBack.TabIndex = 10;
            this.lnkFailBack.TabStop = true;
            this.lnkFailBack.Text = "[WizardBackFile_FailWarning]";
            this.lnkFailBack.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkFailBack_LinkClicked);
            // 
            // lnkFailReport
            // 
            this.lnkFailReport.AutoSize = true;
            this.lnkFailReport.Location = new System.Drawing.Point(41, 18);
            this.lnkFailReport.Name = "lnkFailReport";
            this.lnkFailReport.Size = new System.Drawing.Size(204, 17);
            this.lnkFailReport.TabIndex = 11;
            this.lnkFailReport.TabStop = true;
            this.lnkFailReport.Text = "[WizardBackFile_FailWarning2]";
            this.lnkFailReport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkFailReport_LinkClicked);
            // 
            // flowPages
            // 
            this.flowPages.AutoSize = true;
            this.flowPages.Controls.Add(this.lblCount);
            this.flowPages.Controls.Add(this.lnkAll);
            this.flowPages.Controls.Add(this.lnkNone);
            this.flowPages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowPages.Location = new System.Drawing.Point(0, 432);
            this.flowPages.Margin = new System.Windows.Forms.Padding(0);
            this.flowPages.Name = "flowPages";
            this.flowPages.Size = new System.Drawing.Size(583, 17);
            this.flowPages.TabIndex = 7;
            // 
            // lblCount
            // 
            this.lblCount.AutoSize = true;
            this.lblCount.Location = new System.Drawing.Point(3, 0);
            this.lblCount.Name = "lblCount";
            this.lblCount.Size = new System.Drawing.Size(48, 17);
            this.lblCount.TabIndex = 0;
            this.lblCount.Text = "Pages";
            // 
            // lnkAll
            // 
            this.lnkAll.AutoSize = true;
            this.lnkAll.Location = new System.Drawing.Point(60, 0);
            this.lnkAll.Margin = new System.Windows.Forms.Padding(6, 0, 3, 0);
            this.lnkAll.Name = "lnkAll";
            this.lnkAll.Size = new System.Drawing.Size(108, 17);
            this.lnkAll.TabIndex = 1;
            this.lnkAll.TabStop = true;
            this.lnkAll.Text = "[Verb_SelectAll]";
            this.lnkAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkAll_LinkClicked);
            // 
            // lnkNone
            // 
            this.lnkNone.AutoSize = true;
            this.lnkNone.Location = new System.Drawing.Point(174, 0);
            this.lnkNone.Name = "lnkNone";
            this.lnkNone.Size = new System.Drawing.Size(127, 17);
            this.lnkNone.TabIndex = 2;
            this.lnkNone.TabStop = true;
            this.lnkNone.Text = "[Verb_SelectNone]";
            this.lnkNone.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkNone_LinkClicked);
            // 
            // tableWarning
            // 
            this.tableWarning.AutoSize = true;
            this.tableWarning.ColumnCount = 2;
            this.tableWarning.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableWarning.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tableWarning.Controls.Add(this.lnkWarningSend, 0, 1);
            this.tableWarning.Controls.Add(this.lblWarnings, 1, 0);
            this.tableWarning.Controls.Add(this.panel1, 0, 0);
            this.tableWarning.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableWarning.Location = new System.Drawing.Point(0, 356);
            this.tableWarning.Margin = new System.Windows.Forms.Padding(0);
            this.tableWarning.Name = "tableWarning";
            this.tableWarning.RowCount = 2;
            this.tableWarning.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tableWarning.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableWarning.Size = new System.Drawing.Size(583, 38);
            this.tableWarning.TabIndex = 10;
            this.tableWarning.Visible = false;
            // 
            // lnkWarningSend
            // 
            this.lnkWarningSend.AutoSize = true;
            this.lnkWarningSend.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.lnkWarningSend.Location = new System.Drawing.Point(41, 23);
            this.lnkWarningSend.Name = "lnkWarningSend";
            this.lnkWarningSend.Size = new System.Drawing.Size(199, 15);
            this.stylist1.SetStyle(this.lnkWarningSend, Stylist.Styles.Smaller);
            this.lnkWarningSend.TabIndex = 12;
            this.lnkWarningSend.TabStop = true;
            this.lnkWarningSend.Text = "[WizardBackFile_RenderWarning2]";
            this.lnkWarningSend.Visible = false;
            this.lnkWarningSend.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkWarningSend_LinkClicked);
            // 
            // lblWarnings
            // 
            this.lblWarnings.AutoSize = true;
            this.lblWarnings.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.lblWarnings.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblWarnings.Location = new System.Drawing.Point(41, 0);
            this.lblWarnings.Name = "lblWarnings";
            this.lblWarnings.Size = new System.Drawing.Size(192, 15);
            this.stylist1.SetStyle(this.lblWarnings, Stylist.Styles.Smaller);
            this.lblWarnings.TabIndex = 8;
            this.lblWarnings.Text = "[WizardBackFile_RenderWarning]";
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = Resources.AM.Warning;
            this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.MaximumSize = new System.Drawing.Size(32, 32);
            this.panel1.MinimumSize = new System.Drawing.Size(32, 32);
            this.panel1.Name = "panel1";
            this.tableWarning.SetRowSpan(this.panel1, 2);
            this.panel1.Size = new System.Drawing.Size(32, 32);
            this.panel1.TabIndex = 9;
            // 
            // pnlPages
            // 
            this.pnlPages.AutoScroll = true;
            this.pnlPages.ButtonSize = wizBackPages2.PAGEPREVIEWSIZE;
            this.pnlPages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlPages.Location = new System.Drawing.Point(3, 20);
            this.pnlPages.Name = "pnlPages";
            this.pnlPages.Size = new System.Drawing.Size(577, 333);
            this.pnlPages.TabIndex = 6;
            // 
            // wizBackPages2
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(TableLayoutPanel1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.Name = "wizBackPages2";
            this.Size = new System.Drawing.Size(583, 457);
            TableLayoutPanel1.ResumeLayout(false);
            TableLayoutPanel1.PerformLayout();
            this.tablePageFailed.ResumeLayout(false);
            this.tablePageFailed.PerformLayout();
            this.flowPages.ResumeLayout(false);
            this.flowPages.PerformLayout();
            this.tableWarning.ResumeLayout(false);
            this.tableWarning.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.stylist1)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
