namespace Splash.ConfigEdit
{
    partial class cfgToolbar
    {
        private System.Windows.Forms.TableLayoutPanel pnlToolbar;
        private System.Windows.Forms.TreeView tvToolbarExisting;
        private System.Windows.Forms.TreeView tvToolbarAvailable;
        private System.Windows.Forms.Button btnToolbarAdd;
        private System.Windows.Forms.Button btnToolbarRemove;
        private System.Windows.Forms.LinkLabel lnkToolbarClear;
        private System.Windows.Forms.LinkLabel lnkToolbarReset;
        private System.Windows.Forms.Label lblToolbarDisplayNote;
        private System.Windows.Forms.CheckBox chkToolbarOnlyExplicit;
        private System.Windows.Forms.Label lblToolbarExplicitWarning;
        private System.Windows.Forms.TextBox txtToolbarSearch;
        private System.Windows.Forms.Timer tmrSearch;
        private System.ComponentModel.IContainer components;
        private Stylist stylist1;
        private System.Windows.Forms.LinkLabel lnkSpecialsNote;

        [System.Diagnostics.DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                    components.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lnkToolbarClear = new System.Windows.Forms.LinkLabel();
            this.lnkToolbarReset = new System.Windows.Forms.LinkLabel();
            this.txtToolbarSearch = new System.Windows.Forms.TextBox();
            this.pnlToolbar = new System.Windows.Forms.TableLayoutPanel();
            this.tvToolbarExisting = new System.Windows.Forms.TreeView();
            this.tvToolbarAvailable = new System.Windows.Forms.TreeView();
            this.btnToolbarAdd = new System.Windows.Forms.Button();
            this.btnToolbarRemove = new System.Windows.Forms.Button();
            this.lblToolbarDisplayNote = new System.Windows.Forms.Label();
            this.chkToolbarOnlyExplicit = new System.Windows.Forms.CheckBox();
            this.lblToolbarExplicitWarning = new System.Windows.Forms.Label();
            this.lnkSpecialsNote = new System.Windows.Forms.LinkLabel();
            this.tmrSearch = new System.Windows.Forms.Timer(this.components);
            this.stylist1 = new Stylist(this.components);
            System.Windows.Forms.Label Label38 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label Label39 = new System.Windows.Forms.Label();
            System.Windows.Forms.FlowLayoutPanel FlowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            System.Windows.Forms.Label Label40 = new System.Windows.Forms.Label();
            System.Windows.Forms.Panel Panel1 = new System.Windows.Forms.Panel();
            System.Windows.Forms.Label Label53 = new System.Windows.Forms.Label();
            FlowLayoutPanel3.SuspendLayout();
            Panel1.SuspendLayout();
            this.pnlToolbar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.stylist1).BeginInit();
            this.SuspendLayout();
            //
            // Label38
            //
            Label38.BackColor = System.Drawing.Color.FromArgb(210, 250, 225);
            this.pnlToolbar.SetColumnSpan(Label38, 3);
            Label38.Dock = System.Windows.Forms.DockStyle.Fill;
            Label38.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            Label38.ForeColor = System.Drawing.Color.Black;
            Label38.Location = new System.Drawing.Point(3, 0);
            Label38.Name = "Label38";
            Label38.Size = new System.Drawing.Size(526, 24);
            this.stylist1.SetStyle(Label38, Stylist.Styles.Heading);
            Label38.TabIndex = 0;
            Label38.Text = "[Config_Toolbar]";
            //
            // Label39
            //
            Label39.AutoSize = true;
            Label39.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            Label39.Location = new System.Drawing.Point(3, 24);
            Label39.Name = "Label39";
            Label39.Size = new System.Drawing.Size(182, 17);
            Label39.TabIndex = 1;
            Label39.Text = "[Config_ToolbarActions]";
            //
            // FlowLayoutPanel3
            //
            FlowLayoutPanel3.AutoSize = true;
            FlowLayoutPanel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            FlowLayoutPanel3.Controls.Add(Label40);
            FlowLayoutPanel3.Controls.Add(this.lnkToolbarClear);
            FlowLayoutPanel3.Controls.Add(this.lnkToolbarReset);
            FlowLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            FlowLayoutPanel3.Location = new System.Drawing.Point(293, 27);
            FlowLayoutPanel3.Name = "FlowLayoutPanel3";
            FlowLayoutPanel3.Size = new System.Drawing.Size(236, 30);
            FlowLayoutPanel3.TabIndex = 8;
            //
            // Label40
            //
            Label40.AutoSize = true;
            Label40.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            Label40.Location = new System.Drawing.Point(3, 0);
            Label40.Name = "Label40";
            Label40.Size = new System.Drawing.Size(185, 17);
            Label40.TabIndex = 2;
            Label40.Text = "[Config_ToolbarExisting]";
            //
            // lnkToolbarClear
            //
            this.lnkToolbarClear.AutoSize = true;
            this.lnkToolbarClear.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lnkToolbarClear.Location = new System.Drawing.Point(3, 17);
            this.lnkToolbarClear.Name = "lnkToolbarClear";
            this.lnkToolbarClear.Size = new System.Drawing.Size(109, 13);
            this.lnkToolbarClear.TabIndex = 3;
            this.lnkToolbarClear.TabStop = true;
            this.lnkToolbarClear.Text = "[Config_ToolbarClear]";
            this.lnkToolbarClear.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkToolbarClear_LinkClicked);
            //
            // lnkToolbarReset
            //
            this.lnkToolbarReset.AutoSize = true;
            this.lnkToolbarReset.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.lnkToolbarReset.Location = new System.Drawing.Point(118, 17);
            this.lnkToolbarReset.Name = "lnkToolbarReset";
            this.lnkToolbarReset.Size = new System.Drawing.Size(113, 13);
            this.lnkToolbarReset.TabIndex = 4;
            this.lnkToolbarReset.TabStop = true;
            this.lnkToolbarReset.Text = "[Config_ToolbarReset]";
            this.lnkToolbarReset.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkToolbarReset_LinkClicked);
            //
            // Panel1
            //
            Panel1.AutoSize = true;
            Panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            Panel1.Controls.Add(this.txtToolbarSearch);
            Panel1.Controls.Add(Label53);
            Panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            Panel1.Location = new System.Drawing.Point(0, 400);
            Panel1.Margin = new System.Windows.Forms.Padding(0);
            Panel1.Name = "Panel1";
            Panel1.Size = new System.Drawing.Size(240, 32);
            Panel1.TabIndex = 11;
            //
            // txtToolbarSearch
            //
            this.txtToolbarSearch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtToolbarSearch.Location = new System.Drawing.Point(47, 0);
            this.txtToolbarSearch.Name = "txtToolbarSearch";
            this.txtToolbarSearch.Size = new System.Drawing.Size(193, 20);
            this.txtToolbarSearch.TabIndex = 1;
            this.txtToolbarSearch.TextChanged += new System.EventHandler(this.txtToolbarSearch_TextChanged);
            //
            // Label53
            //
            Label53.AutoSize = true;
            Label53.Dock = System.Windows.Forms.DockStyle.Left;
            Label53.Location = new System.Drawing.Point(0, 0);
            Label53.Name = "Label53";
            Label53.Size = new System.Drawing.Size(47, 13);
            Label53.TabIndex = 0;
            Label53.Text = "[Search]";
            //
            // pnlToolbar
            //
            this.pnlToolbar.BackColor = System.Drawing.SystemColors.Control;
            this.pnlToolbar.ColumnCount = 3;
            this.pnlToolbar.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 45.20796F));
            this.pnlToolbar.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 9.584086F));
            this.pnlToolbar.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 45.20796F));
            this.pnlToolbar.Controls.Add(this.tvToolbarExisting, 2, 2);
            this.pnlToolbar.Controls.Add(this.tvToolbarAvailable, 0, 2);
            this.pnlToolbar.Controls.Add(Label38, 0, 0);
            this.pnlToolbar.Controls.Add(Label39, 0, 1);
            this.pnlToolbar.Controls.Add(this.btnToolbarAdd, 1, 3);
            this.pnlToolbar.Controls.Add(this.btnToolbarRemove, 1, 4);
            this.pnlToolbar.Controls.Add(FlowLayoutPanel3, 2, 1);
            this.pnlToolbar.Controls.Add(this.lblToolbarDisplayNote, 0, 8);
            this.pnlToolbar.Controls.Add(this.chkToolbarOnlyExplicit, 0, 7);
            this.pnlToolbar.Controls.Add(this.lblToolbarExplicitWarning, 0, 9);
            this.pnlToolbar.Controls.Add(Panel1, 0, 6);
            this.pnlToolbar.Controls.Add(this.lnkSpecialsNote, 0, 10);
            this.pnlToolbar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlToolbar.Location = new System.Drawing.Point(0, 0);
            this.pnlToolbar.Name = "pnlToolbar";
            this.pnlToolbar.RowCount = 11;
            this.pnlToolbar.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlToolbar.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlToolbar.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.pnlToolbar.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlToolbar.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlToolbar.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.pnlToolbar.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.pnlToolbar.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlToolbar.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlToolbar.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlToolbar.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlToolbar.Size = new System.Drawing.Size(532, 494);
            this.pnlToolbar.TabIndex = 62;
            //
            // tvToolbarExisting
            //
            this.tvToolbarExisting.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvToolbarExisting.HideSelection = false;
            this.tvToolbarExisting.Location = new System.Drawing.Point(293, 63);
            this.tvToolbarExisting.Name = "tvToolbarExisting";
            this.pnlToolbar.SetRowSpan(this.tvToolbarExisting, 5);
            this.tvToolbarExisting.ShowLines = false;
            this.tvToolbarExisting.ShowPlusMinus = false;
            this.tvToolbarExisting.ShowRootLines = false;
            this.tvToolbarExisting.Size = new System.Drawing.Size(236, 366);
            this.tvToolbarExisting.TabIndex = 6;
            this.tvToolbarExisting.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvToolbarExisting_AfterSelect);
            //
            // tvToolbarAvailable
            //
            this.tvToolbarAvailable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvToolbarAvailable.HideSelection = false;
            this.tvToolbarAvailable.Location = new System.Drawing.Point(3, 63);
            this.tvToolbarAvailable.Name = "tvToolbarAvailable";
            this.pnlToolbar.SetRowSpan(this.tvToolbarAvailable, 4);
            this.tvToolbarAvailable.ShowLines = false;
            this.tvToolbarAvailable.ShowPlusMinus = false;
            this.tvToolbarAvailable.ShowRootLines = false;
            this.tvToolbarAvailable.Size = new System.Drawing.Size(234, 334);
            this.tvToolbarAvailable.TabIndex = 1;
            this.tvToolbarAvailable.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvToolbarAvailable_AfterSelect);
            //
            // btnToolbarAdd
            //
            this.btnToolbarAdd.AutoSize = true;
            this.btnToolbarAdd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnToolbarAdd.Enabled = false;
            this.btnToolbarAdd.Location = new System.Drawing.Point(243, 200);
            this.btnToolbarAdd.Name = "btnToolbarAdd";
            this.btnToolbarAdd.Size = new System.Drawing.Size(44, 27);
            this.btnToolbarAdd.TabIndex = 4;
            this.btnToolbarAdd.Text = ">>";
            this.btnToolbarAdd.UseVisualStyleBackColor = true;
            this.btnToolbarAdd.Click += new System.EventHandler(this.btnToolbarAdd_Click);
            //
            // btnToolbarRemove
            //
            this.btnToolbarRemove.AutoSize = true;
            this.btnToolbarRemove.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnToolbarRemove.Enabled = false;
            this.btnToolbarRemove.Location = new System.Drawing.Point(243, 233);
            this.btnToolbarRemove.Name = "btnToolbarRemove";
            this.btnToolbarRemove.Size = new System.Drawing.Size(44, 27);
            this.btnToolbarRemove.TabIndex = 5;
            this.btnToolbarRemove.Text = "<<";
            this.btnToolbarRemove.UseVisualStyleBackColor = true;
            this.btnToolbarRemove.Click += new System.EventHandler(this.btnToolbarRemove_Click);
            //
            // lblToolbarDisplayNote
            //
            this.lblToolbarDisplayNote.AutoSize = true;
            this.pnlToolbar.SetColumnSpan(this.lblToolbarDisplayNote, 3);
            this.lblToolbarDisplayNote.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblToolbarDisplayNote.Location = new System.Drawing.Point(3, 455);
            this.lblToolbarDisplayNote.Name = "lblToolbarDisplayNote";
            this.lblToolbarDisplayNote.Size = new System.Drawing.Size(526, 13);
            this.lblToolbarDisplayNote.TabIndex = 7;
            this.lblToolbarDisplayNote.Text = "Label41";
            //
            // chkToolbarOnlyExplicit
            //
            this.chkToolbarOnlyExplicit.AutoSize = true;
            this.pnlToolbar.SetColumnSpan(this.chkToolbarOnlyExplicit, 3);
            this.chkToolbarOnlyExplicit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkToolbarOnlyExplicit.Location = new System.Drawing.Point(3, 435);
            this.chkToolbarOnlyExplicit.Name = "chkToolbarOnlyExplicit";
            this.chkToolbarOnlyExplicit.Size = new System.Drawing.Size(526, 17);
            this.chkToolbarOnlyExplicit.TabIndex = 9;
            this.chkToolbarOnlyExplicit.Text = "[Config_ToolbarOnlyExplicit]";
            this.chkToolbarOnlyExplicit.UseVisualStyleBackColor = true;
            this.chkToolbarOnlyExplicit.CheckedChanged += new System.EventHandler(this.chkToolbarOnlyExplicit_CheckedChanged);
            //
            // lblToolbarExplicitWarning
            //
            this.lblToolbarExplicitWarning.AutoSize = true;
            this.pnlToolbar.SetColumnSpan(this.lblToolbarExplicitWarning, 3);
            this.lblToolbarExplicitWarning.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblToolbarExplicitWarning.ForeColor = System.Drawing.Color.Red;
            this.lblToolbarExplicitWarning.Location = new System.Drawing.Point(3, 468);
            this.lblToolbarExplicitWarning.Name = "lblToolbarExplicitWarning";
            this.lblToolbarExplicitWarning.Size = new System.Drawing.Size(526, 13);
            this.lblToolbarExplicitWarning.TabIndex = 10;
            this.lblToolbarExplicitWarning.Text = "[Config_Toolbar_NoEffectDocumentBlocks]";
            this.lblToolbarExplicitWarning.Visible = false;
            //
            // lnkSpecialsNote
            //
            this.lnkSpecialsNote.AutoSize = true;
            this.pnlToolbar.SetColumnSpan(this.lnkSpecialsNote, 3);
            this.lnkSpecialsNote.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lnkSpecialsNote.Location = new System.Drawing.Point(3, 481);
            this.lnkSpecialsNote.Name = "lnkSpecialsNote";
            this.lnkSpecialsNote.Size = new System.Drawing.Size(526, 13);
            this.lnkSpecialsNote.TabIndex = 12;
            this.lnkSpecialsNote.TabStop = true;
            this.lnkSpecialsNote.Text = "[Config_Toolbar_SpecialsNote]";
            this.lnkSpecialsNote.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkSpecialsNote_LinkClicked);
            //
            // tmrSearch
            //
            this.tmrSearch.Interval = 600;
            this.tmrSearch.Tick += new System.EventHandler(this.tmrSearch_Tick);
            //
            // cfgToolbar
            //
            this.Controls.Add(this.pnlToolbar);
            this.Name = "cfgToolbar";
            this.Size = new System.Drawing.Size(532, 494);
            this.stylist1.SetStyle(this, Stylist.Styles.AutoForm);
            FlowLayoutPanel3.ResumeLayout(false);
            FlowLayoutPanel3.PerformLayout();
            Panel1.ResumeLayout(false);
            Panel1.PerformLayout();
            this.pnlToolbar.ResumeLayout(false);
            this.pnlToolbar.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)this.stylist1).EndInit();
            this.ResumeLayout(false);
        }
    }
}
