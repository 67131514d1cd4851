using System.Drawing;
using System.Windows.Forms;
namespace Splash.ConfigEdit
{
    partial class cfgShapeSequence
    {
        private Label Label1;
        private TableLayoutPanel tblMain;
        private TileList lstSequence;
        private TileList lstUnused;
        internal CheckBox chkEnable;
        private LinkLabel lnkHeader;
        private Label lblLeft;
        private Label lblRight;
        private Label lblFooter;
        private Stylist stylist1;
        private System.ComponentModel.IContainer components;
        private LinkLabel lnkLevelWarning;
        [System.Diagnostics.DebuggerNonUserCode()]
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

        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            Label1 = new Label();
            tblMain = new TableLayoutPanel();
            lstSequence = new TileList();
            lstUnused = new TileList();
            lblRight = new Label();
            lblLeft = new Label();
            chkEnable = new CheckBox();
            lnkHeader = new LinkLabel();
            lblFooter = new Label();
            lnkLevelWarning = new LinkLabel();
            stylist1 = new Stylist(components);
            tblMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)stylist1).BeginInit();
            SuspendLayout();
            // 
            // Label1
            // 
            Label1.AutoSize = true;
            Label1.BackColor = Color.FromArgb(210, 250, 225);
            tblMain.SetColumnSpan(Label1, 2);
            Label1.Dock = DockStyle.Fill;
            Label1.Font = new Font("Microsoft Sans Serif", 12F);
            Label1.ForeColor = Color.Black;
            Label1.Location = new Point(3, 0);
            Label1.Name = "Label1";
            Label1.Size = new Size(488, 20);
            stylist1.SetStyle(Label1, Stylist.Styles.Heading);
            Label1.TabIndex = 2;
            Label1.Text = "[Config_Sequence]";
            // 
            // tblMain
            // 
            tblMain.ColumnCount = 2;
            tblMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tblMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tblMain.Controls.Add(Label1, 0, 0);
            tblMain.Controls.Add(lstSequence, 0, 5);
            tblMain.Controls.Add(lstUnused, 1, 5);
            tblMain.Controls.Add(lblRight, 1, 4);
            tblMain.Controls.Add(lblLeft, 0, 4);
            tblMain.Controls.Add(chkEnable, 0, 3);
            tblMain.Controls.Add(lnkHeader, 0, 1);
            tblMain.Controls.Add(lblFooter, 0, 6);
            tblMain.Controls.Add(lnkLevelWarning, 0, 2);
            tblMain.Dock = DockStyle.Fill;
            tblMain.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            tblMain.Location = new Point(0, 0);
            tblMain.Name = "tblMain";
            tblMain.RowCount = 7;
            tblMain.RowStyles.Add(new RowStyle());
            tblMain.RowStyles.Add(new RowStyle());
            tblMain.RowStyles.Add(new RowStyle());
            tblMain.RowStyles.Add(new RowStyle());
            tblMain.RowStyles.Add(new RowStyle());
            tblMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tblMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tblMain.Size = new Size(494, 504);
            tblMain.TabIndex = 2;
            // 
            // lstSequence
            // 
            lstSequence.AllowDrop = true;
            lstSequence.AllowSelection = false;
            lstSequence.AutoScroll = true;
            lstSequence.AutoScrollMinSize = new Size(10, 0);
            lstSequence.BackColor = System.Drawing.Color.White;
            lstSequence.Dock = DockStyle.Fill;
            lstSequence.Location = new Point(3, 101);
            lstSequence.Name = "lstSequence";
            lstSequence.Size = new Size(241, 380);
            lstSequence.TabIndex = 0;
            lstSequence.TileSize = new Size(56, 56);
            lstSequence.TileMoved += lstUnused_TileMoved;
            lstSequence.MouseDoubleClick += lstSequence_MouseDoubleClick;
            // 
            // lstUnused
            // 
            lstUnused.AllowDrop = true;
            lstUnused.AutoScroll = true;
            lstUnused.AutoScrollMinSize = new Size(10, 0);
            lstUnused.BackColor = System.Drawing.Color.White;
            lstUnused.Dock = DockStyle.Fill;
            lstUnused.Location = new Point(250, 101);
            lstUnused.Name = "lstUnused";
            lstUnused.NoRearrange = true;
            lstUnused.Size = new Size(241, 380);
            lstUnused.TabIndex = 1;
            lstUnused.Text = "TileList1";
            lstUnused.TileSize = new Size(56, 56);
            lstUnused.TileMoved += lstUnused_TileMoved;
            lstUnused.MouseDoubleClick += lstUnused_MouseDoubleClick;
            // 
            // lblRight
            // 
            lblRight.AutoSize = true;
            lblRight.Dock = DockStyle.Fill;
            lblRight.Location = new Point(250, 81);
            lblRight.Name = "lblRight";
            lblRight.Size = new Size(241, 17);
            lblRight.TabIndex = 5;
            lblRight.Text = "[Config_SequenceRight]";
            // 
            // lblLeft
            // 
            lblLeft.AutoSize = true;
            lblLeft.Dock = DockStyle.Fill;
            lblLeft.Location = new Point(3, 81);
            lblLeft.Name = "lblLeft";
            lblLeft.Size = new Size(241, 17);
            lblLeft.TabIndex = 4;
            lblLeft.Text = "[Config_SequenceLeft]";
            // 
            // chkEnable
            // 
            chkEnable.AutoSize = true;
            chkEnable.Checked = true;
            chkEnable.CheckState = CheckState.Checked;
            tblMain.SetColumnSpan(chkEnable, 2);
            chkEnable.Dock = DockStyle.Fill;
            chkEnable.Location = new Point(3, 57);
            chkEnable.Name = "chkEnable";
            chkEnable.Size = new Size(488, 21);
            chkEnable.TabIndex = 6;
            chkEnable.Text = "[Config_SequenceEnable]";
            chkEnable.UseVisualStyleBackColor = true;
            chkEnable.CheckedChanged += chkEnable_CheckedChanged;
            // 
            // lnkHeader
            // 
            lnkHeader.AutoSize = true;
            tblMain.SetColumnSpan(lnkHeader, 2);
            lnkHeader.Dock = DockStyle.Fill;
            lnkHeader.Location = new Point(3, 20);
            lnkHeader.Name = "lnkHeader";
            lnkHeader.Size = new Size(488, 17);
            lnkHeader.TabIndex = 7;
            lnkHeader.TabStop = true;
            lnkHeader.Text = "[Config_SequenceTitle]";
            lnkHeader.LinkClicked += lnkHeader_LinkClicked;
            // 
            // lblFooter
            // 
            lblFooter.AutoSize = true;
            tblMain.SetColumnSpan(lblFooter, 2);
            lblFooter.Dock = DockStyle.Fill;
            lblFooter.Location = new Point(3, 484);
            lblFooter.Name = "lblFooter";
            lblFooter.Size = new Size(488, 20);
            lblFooter.TabIndex = 8;
            lblFooter.Text = "[Config_Drag]";
            // 
            // lnkLevelWarning
            // 
            lnkLevelWarning.AutoSize = true;
            lnkLevelWarning.BackColor = Color.LightGoldenrodYellow;
            tblMain.SetColumnSpan(lnkLevelWarning, 2);
            lnkLevelWarning.Dock = DockStyle.Fill;
            lnkLevelWarning.ForeColor = Color.Red;
            lnkLevelWarning.Location = new Point(3, 37);
            lnkLevelWarning.Name = "lnkLevelWarning";
            lnkLevelWarning.Size = new Size(488, 17);
            stylist1.SetStyle(lnkLevelWarning, Stylist.Styles.Warning);
            lnkLevelWarning.TabIndex = 9;
            lnkLevelWarning.TabStop = true;
            lnkLevelWarning.Text = "[Config_LevelSuggestUserAct]";
            lnkLevelWarning.Visible = false;
            lnkLevelWarning.LinkClicked += lnkLevelWarning_LinkClicked;
            // 
            // cfgShapeSequence
            // 
            Controls.Add(tblMain);
            Name = "cfgShapeSequence";
            Size = new Size(494, 504);
            stylist1.SetStyle(this, Stylist.Styles.AutoForm);
            tblMain.ResumeLayout(false);
            tblMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)stylist1).EndInit();
            ResumeLayout(false);
        }
    }
}
