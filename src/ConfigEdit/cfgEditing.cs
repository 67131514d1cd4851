/*
 * Settings page that builds a headed table of nine three-state checkboxes once, in the
 * constructor, and refills them every time the level changes. OnLevelChanged loads each box from
 * its own setting key, all inside one FillingWhile delegate. Afterwards it sets the visibility of
 * three boxes from the applied settings, frmEditConfig.Advanced and the current user context.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Splash.ConfigEdit
{
    class cfgEditing : MainConfigPage
    {
        private ThreeCheck chkSelectorAfterCreate;
        private ThreeCheck chkShapeResize;
        private ThreeCheck chkMovingShadow;
        private ThreeCheck chkAdvancedGraphics;
        private ThreeCheck chkContextMenu;
        private ThreeCheck chkWindowsColours;
        private ThreeCheck chkAlwaysPixels;
        private Stylist stylist1;
        private System.ComponentModel.IContainer components;
        private ThreeCheck chkAdvancedEditing;
        private ThreeCheck chkKeyPress;

        public cfgEditing()
        {
            InitializeComponent();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The stylist was created with this container, so disposing the container also
                // disposes the stylist.
                if (disposing && components != null)
                    components.Dispose();
            }
            finally
            {
                // This sits in finally so the base page is still disposed if disposing the
                // container throws.
                base.Dispose(disposing);
            }
        }

        #region Designer
        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.chkAdvancedEditing = new ThreeCheck();
            this.chkAlwaysPixels = new ThreeCheck();
            this.chkWindowsColours = new ThreeCheck();
            this.chkContextMenu = new ThreeCheck();
            this.chkAdvancedGraphics = new ThreeCheck();
            this.chkMovingShadow = new ThreeCheck();
            this.chkShapeResize = new ThreeCheck();
            this.chkSelectorAfterCreate = new ThreeCheck();
            this.stylist1 = new Stylist(this.components);
            this.chkKeyPress = new ThreeCheck();
            TableLayoutPanel pnlDisplay = new TableLayoutPanel();
            Label label8 = new Label();
            pnlDisplay.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.stylist1).BeginInit();
            this.SuspendLayout();
            // 
            // pnlDisplay
            // 
            pnlDisplay.ColumnCount = 3;
            pnlDisplay.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 32F));
            pnlDisplay.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            pnlDisplay.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            pnlDisplay.Controls.Add(this.chkAdvancedEditing, 1, 5);
            pnlDisplay.Controls.Add(this.chkAlwaysPixels, 1, 8);
            pnlDisplay.Controls.Add(this.chkWindowsColours, 1, 7);
            pnlDisplay.Controls.Add(this.chkContextMenu, 1, 6);
            pnlDisplay.Controls.Add(this.chkAdvancedGraphics, 1, 4);
            pnlDisplay.Controls.Add(this.chkMovingShadow, 1, 3);
            pnlDisplay.Controls.Add(this.chkShapeResize, 1, 2);
            pnlDisplay.Controls.Add(this.chkSelectorAfterCreate, 1, 1);
            pnlDisplay.Controls.Add(label8, 0, 0);
            pnlDisplay.Controls.Add(this.chkKeyPress, 1, 9);
            pnlDisplay.Dock = DockStyle.Fill;
            pnlDisplay.Location = new Point(0, 0);
            pnlDisplay.Name = "pnlDisplay";
            pnlDisplay.RowCount = 11;
            pnlDisplay.RowStyles.Add(new RowStyle());
            pnlDisplay.RowStyles.Add(new RowStyle());
            pnlDisplay.RowStyles.Add(new RowStyle());
            pnlDisplay.RowStyles.Add(new RowStyle());
            pnlDisplay.RowStyles.Add(new RowStyle());
            pnlDisplay.RowStyles.Add(new RowStyle());
            pnlDisplay.RowStyles.Add(new RowStyle());
            pnlDisplay.RowStyles.Add(new RowStyle());
            pnlDisplay.RowStyles.Add(new RowStyle());
            pnlDisplay.RowStyles.Add(new RowStyle());
            pnlDisplay.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            pnlDisplay.Size = new Size(433, 382);
            pnlDisplay.TabIndex = 0;
            // 
            // chkAdvancedEditing
            // 
            pnlDisplay.SetColumnSpan(this.chkAdvancedEditing, 2);
            this.chkAdvancedEditing.Cursor = Cursors.Hand;
            this.chkAdvancedEditing.Dock = DockStyle.Fill;
            this.chkAdvancedEditing.Location = new Point(35, 143);
            this.chkAdvancedEditing.Name = "chkAdvancedEditing";
            this.chkAdvancedEditing.Size = new Size(395, 24);
            this.chkAdvancedEditing.TabIndex = 32;
            this.chkAdvancedEditing.Text = "[Config_Advanced_Editing]";
            // 
            // chkAlwaysPixels
            // 
            pnlDisplay.SetColumnSpan(this.chkAlwaysPixels, 2);
            this.chkAlwaysPixels.Cursor = Cursors.Hand;
            this.chkAlwaysPixels.Dock = DockStyle.Fill;
            this.chkAlwaysPixels.Location = new Point(35, 233);
            this.chkAlwaysPixels.Name = "chkAlwaysPixels";
            this.chkAlwaysPixels.Size = new Size(395, 24);
            this.chkAlwaysPixels.TabIndex = 31;
            this.chkAlwaysPixels.Text = "[Config_Always_Pixels]";
            // 
            // chkWindowsColours
            // 
            pnlDisplay.SetColumnSpan(this.chkWindowsColours, 2);
            this.chkWindowsColours.Cursor = Cursors.Hand;
            this.chkWindowsColours.Dock = DockStyle.Fill;
            this.chkWindowsColours.Location = new Point(35, 203);
            this.chkWindowsColours.Name = "chkWindowsColours";
            this.chkWindowsColours.Size = new Size(395, 24);
            this.chkWindowsColours.TabIndex = 30;
            this.chkWindowsColours.Text = "[Config_Windows_Colours]";
            // 
            // chkContextMenu
            // 
            pnlDisplay.SetColumnSpan(this.chkContextMenu, 2);
            this.chkContextMenu.Cursor = Cursors.Hand;
            this.chkContextMenu.Dock = DockStyle.Fill;
            this.chkContextMenu.Location = new Point(35, 173);
            this.chkContextMenu.Name = "chkContextMenu";
            this.chkContextMenu.Size = new Size(395, 24);
            this.chkContextMenu.TabIndex = 29;
            this.chkContextMenu.Text = "[Config_Context_Menus]";
            // 
            // chkAdvancedGraphics
            // 
            pnlDisplay.SetColumnSpan(this.chkAdvancedGraphics, 2);
            this.chkAdvancedGraphics.Cursor = Cursors.Hand;
            this.chkAdvancedGraphics.Dock = DockStyle.Fill;
            this.chkAdvancedGraphics.Location = new Point(35, 113);
            this.chkAdvancedGraphics.Name = "chkAdvancedGraphics";
            this.chkAdvancedGraphics.Size = new Size(395, 24);
            this.chkAdvancedGraphics.TabIndex = 28;
            this.chkAdvancedGraphics.Text = "[Config_Advanced_Graphics]";
            // 
            // chkMovingShadow
            // 
            pnlDisplay.SetColumnSpan(this.chkMovingShadow, 2);
            this.chkMovingShadow.Cursor = Cursors.Hand;
            this.chkMovingShadow.Dock = DockStyle.Fill;
            this.chkMovingShadow.Location = new Point(35, 83);
            this.chkMovingShadow.Name = "chkMovingShadow";
            this.chkMovingShadow.Size = new Size(395, 24);
            this.chkMovingShadow.TabIndex = 27;
            this.chkMovingShadow.Text = "[Config_Moving_Shadow]";
            // 
            // chkShapeResize
            // 
            pnlDisplay.SetColumnSpan(this.chkShapeResize, 2);
            this.chkShapeResize.Cursor = Cursors.Hand;
            this.chkShapeResize.Dock = DockStyle.Fill;
            this.chkShapeResize.Location = new Point(35, 53);
            this.chkShapeResize.Name = "chkShapeResize";
            this.chkShapeResize.Size = new Size(395, 24);
            this.chkShapeResize.TabIndex = 26;
            this.chkShapeResize.Tag = "";
            this.chkShapeResize.Text = "[Config_Shape_Resize]";
            // 
            // chkSelectorAfterCreate
            // 
            pnlDisplay.SetColumnSpan(this.chkSelectorAfterCreate, 2);
            this.chkSelectorAfterCreate.Cursor = Cursors.Hand;
            this.chkSelectorAfterCreate.Dock = DockStyle.Top;
            this.chkSelectorAfterCreate.Location = new Point(35, 23);
            this.chkSelectorAfterCreate.Name = "chkSelectorAfterCreate";
            this.chkSelectorAfterCreate.Size = new Size(395, 24);
            this.chkSelectorAfterCreate.TabIndex = 13;
            this.chkSelectorAfterCreate.Tag = "";
            this.chkSelectorAfterCreate.Text = "[Config_SelectorAfterCreate]";
            // 
            // Label8
            // 
            label8.AutoSize = true;
            label8.BackColor = Color.FromArgb(210, 250, 225);
            pnlDisplay.SetColumnSpan(label8, 3);
            label8.Dock = DockStyle.Top;
            label8.Font = new Font("Microsoft Sans Serif", 12F);
            label8.ForeColor = Color.Black;
            label8.Location = new Point(3, 0);
            label8.Name = "Label8";
            label8.Size = new Size(427, 20);
            this.stylist1.SetStyle(label8, Stylist.Styles.Heading);
            label8.TabIndex = 1;
            label8.Text = "[Config_Editing]";
            // 
            // chkKeyPress
            // 
            pnlDisplay.SetColumnSpan(this.chkKeyPress, 2);
            this.chkKeyPress.Cursor = Cursors.Hand;
            this.chkKeyPress.Dock = DockStyle.Fill;
            this.chkKeyPress.Location = new Point(35, 263);
            this.chkKeyPress.Name = "chkKeyPress";
            this.chkKeyPress.Size = new Size(395, 24);
            this.chkKeyPress.TabIndex = 33;
            this.chkKeyPress.Text = "[Config_Accept_KeyPress]";
            // 
            // cfgEditing
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(pnlDisplay);
            this.Name = "cfgEditing";
            this.Size = new Size(433, 382);
            this.stylist1.SetStyle(this, Stylist.Styles.AutoForm);
            pnlDisplay.ResumeLayout(false);
            pnlDisplay.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)this.stylist1).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        #region Level
        public override void OnLevelChanged()
        {
            base.OnLevelChanged();
			FillingWhile(delegate
            {
                // User
                FillThreeCheck(chkSelectorAfterCreate, "SelectorAfterCreate", false, true);
                // Moving_Shadow and Shape_Resize are the only fills that pass true as the third
                // argument.
                FillThreeCheck(chkMovingShadow, "Moving_Shadow", true, true);
                FillThreeCheck(chkShapeResize, "Shape_Resize", true, true);

                // Admin
                FillThreeCheck(chkAdvancedGraphics, "Advanced_Graphics", false, true);
                FillThreeCheck(chkAdvancedEditing, "Advanced_Editing", false, true);
                FillThreeCheck(chkContextMenu, "Context_Menus", false, true);
                FillThreeCheck(chkWindowsColours, "Windows_Colours", false, true);
                // The Windows colours box is visible only while the applied Advanced_Colours value
                // is true.
                chkWindowsColours.Visible = m_Applied.ReadBoolean("Advanced_Colours", true);
                FillThreeCheck(chkAlwaysPixels, "Always_Pixels", false, true);
                FillThreeCheck(chkKeyPress, "Experimental_KeyPress", false, true);

                // Visibility
                chkAlwaysPixels.Visible = frmEditConfig.Advanced;
                // Advanced editing is visible only when both checks hold, for example a context
                // that is user or auto with Users.User as the user.
                chkAdvancedEditing.Visible = Context.IsUserOrAuto && Context.User == Users.User;
            });
        }
        #endregion
    }
}
