/*
 * A palette panel that shows and edits protection settings for the current document, its current
 * page and the selected shapes. ReflectSelection reads the document's protection mode, the page's
 * creation restriction and the selection's protection flags into the checkboxes. The
 * CheckedChanged handlers write user changes back; those that change document, page or shape data
 * wrap the edits in a Transaction passed to Globals.Root.StoreNewTransaction. Both directions
 * share m_Filling, which is set while controls are filled from code so that handlers fired by
 * those programmatic changes return without editing. The panel re-reads itself on the
 * ProtectionEdited notification, subscribed in the constructor and removed in Dispose.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
	/// <summary>
	/// Kept out of the Windows Forms designer toolbox.
	/// </summary>
	[ToolboxItem(false)]
	public class ctrProtectPalette : PalettePanel
	{
		#region Designer generated

		private Container components;

		private LinkLabel lnkProtectPassword;
		private CheckBox chkProtectInvisible;
		private Panel Panel1;
		private CheckBox chkAllowCreate;
		private CheckBox chkAllowResize;
		internal CheckBox chkProtectShape;
		private CheckBox chkAllowColour;
		private CheckBox chkAllowMove;
		private CheckBox chkAllowText;
		private Label lblAllow;
		private CheckBox chkShowExcluded;
		private WrappingCheckBox chkRestrict;
        private WrappingCheckBox chkEnable;

        /// <summary>
        /// The allow buttons' Tag strings are numeric Shape.ProtectOptions values that
        /// chkAllow_CheckedChanged converts with Convert.ToInt32, so they must stay in step with
        /// that enum. The top-docked controls are added to Controls in reverse of their on-screen
        /// order; the Location values show chkEnable at the top.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			lnkProtectPassword = new LinkLabel();
			chkProtectInvisible = new CheckBox();
			Panel1 = new Panel();
			chkAllowCreate = new CheckBox();
			chkAllowResize = new CheckBox();
			chkProtectShape = new CheckBox();
			chkAllowColour = new CheckBox();
			chkAllowMove = new CheckBox();
			chkAllowText = new CheckBox();
			lblAllow = new Label();
			chkShowExcluded = new CheckBox();
			chkRestrict = new WrappingCheckBox();
			chkEnable = new WrappingCheckBox();
            Panel1.SuspendLayout();
			this.SuspendLayout();
			//
			//lnkProtectPassword
			//
			lnkProtectPassword.AutoSize = true;
			lnkProtectPassword.Dock = DockStyle.Top;
			lnkProtectPassword.Location = new Point(0, 108);
			lnkProtectPassword.Name = "lnkProtectPassword";
			lnkProtectPassword.Size = new Size(99, 13);
			lnkProtectPassword.TabIndex = 9;
			lnkProtectPassword.TabStop = true;
			lnkProtectPassword.Text = "[Protect_Password]";
			//
			//chkProtectInvisible
			//
			chkProtectInvisible.AutoSize = true;
			chkProtectInvisible.Dock = DockStyle.Top;
			chkProtectInvisible.Location = new Point(0, 91);
			chkProtectInvisible.Name = "chkProtectInvisible";
			chkProtectInvisible.Size = new Size(265, 17);
			chkProtectInvisible.TabIndex = 7;
			chkProtectInvisible.Text = "[Protect_Invisible]";
			chkProtectInvisible.UseVisualStyleBackColor = true;
			//
			//Panel1
			//
			Panel1.Controls.Add(this.chkAllowCreate);
			Panel1.Controls.Add(this.chkAllowResize);
			Panel1.Controls.Add(this.chkProtectShape);
			Panel1.Controls.Add(this.chkAllowColour);
			Panel1.Controls.Add(this.chkAllowMove);
			Panel1.Controls.Add(this.chkAllowText);
			Panel1.Controls.Add(this.lblAllow);
			Panel1.Dock = DockStyle.Top;
			Panel1.Location = new Point(0, 51);
			Panel1.Name = "Panel1";
			Panel1.Size = new Size(265, 40);
			Panel1.TabIndex = 11;
			//
			//chkAllowCreate
			//
			chkAllowCreate.Appearance = Appearance.Button;
			chkAllowCreate.Image = Resources.AM.ProtectCreateWithin_16;
			chkAllowCreate.Location = new Point(144, 16);
			chkAllowCreate.Name = "chkAllowCreate";
			chkAllowCreate.Size = new Size(24, 24);
			chkAllowCreate.TabIndex = 11;
			chkAllowCreate.Tag = "128";
			chkAllowCreate.UseVisualStyleBackColor = true;
			//
			//chkAllowResize
			//
			chkAllowResize.Appearance = Appearance.Button;
			chkAllowResize.Image = Resources.AM.ProtectResize_16;
			chkAllowResize.Location = new Point(96, 16);
			chkAllowResize.Name = "chkAllowResize";
			chkAllowResize.Size = new Size(24, 24);
			chkAllowResize.TabIndex = 4;
			chkAllowResize.Tag = "8";
			chkAllowResize.UseVisualStyleBackColor = true;
			//
			//chkProtectShape
			//
			chkProtectShape.Appearance = Appearance.Button;
			chkProtectShape.Image = Resources.AM.lock_32;
			chkProtectShape.Location = new Point(0, 0);
			chkProtectShape.Name = "chkProtectShape";
			chkProtectShape.Size = new Size(40, 40);
			chkProtectShape.TabIndex = 1;
			chkProtectShape.UseVisualStyleBackColor = true;
			//
			//chkAllowColour
			//
			chkAllowColour.Appearance = Appearance.Button;
			chkAllowColour.Image = Resources.AM.ProtectColour_16;
			chkAllowColour.Location = new Point(48, 16);
			chkAllowColour.Name = "chkAllowColour";
			chkAllowColour.Size = new Size(24, 24);
			chkAllowColour.TabIndex = 2;
			chkAllowColour.Tag = "2";
			chkAllowColour.UseVisualStyleBackColor = true;
			//
			//chkAllowMove
			//
			chkAllowMove.Appearance = Appearance.Button;
			chkAllowMove.Image = Resources.AM.ProtectMove_16;
			chkAllowMove.Location = new Point(72, 16);
			chkAllowMove.Name = "chkAllowMove";
			chkAllowMove.Size = new Size(24, 24);
			chkAllowMove.TabIndex = 3;
			chkAllowMove.Tag = "4";
			chkAllowMove.UseVisualStyleBackColor = true;
			//
			//chkAllowText
			//
			chkAllowText.Appearance = Appearance.Button;
			chkAllowText.Image = Resources.AM.ProtectText_16;
			chkAllowText.Location = new Point(120, 16);
			chkAllowText.Name = "chkAllowText";
			chkAllowText.Size = new Size(24, 24);
			chkAllowText.TabIndex = 5;
			chkAllowText.Tag = "16";
			chkAllowText.UseVisualStyleBackColor = true;
			//
			//lblAllow
			//
			lblAllow.Location = new Point(48, 0);
			lblAllow.Name = "lblAllow";
			lblAllow.Size = new Size(120, 16);
			lblAllow.TabIndex = 6;
			lblAllow.Text = "[Protect_Allow]";
			//
			//chkShowExcluded
			//
			chkShowExcluded.AutoSize = true;
			chkShowExcluded.Checked = true;
			chkShowExcluded.CheckState = CheckState.Checked;
			chkShowExcluded.Dock = DockStyle.Top;
			chkShowExcluded.Location = new Point(0, 34);
			chkShowExcluded.Name = "chkShowExcluded";
			chkShowExcluded.Size = new Size(265, 17);
			chkShowExcluded.TabIndex = 12;
			chkShowExcluded.Text = "[Protect_Show_ExcludedArea]";
			chkShowExcluded.UseVisualStyleBackColor = true;
			chkShowExcluded.Visible = false;
			//
			//chkRestrict
			//
			chkRestrict.AutoSize = true;
			chkRestrict.Dock = DockStyle.Top;
			chkRestrict.Location = new Point(0, 17);
			chkRestrict.Name = "chkRestrict";
			chkRestrict.Size = new Size(265, 17);
			chkRestrict.TabIndex = 15;
			chkRestrict.Text = "[Protect_Restrict]";
			chkRestrict.UseVisualStyleBackColor = true;
			chkRestrict.CheckedChanged += chkRestrict_CheckedChanged;
			//
			//chkEnable
			//
			chkEnable.AutoSize = true;
			chkEnable.Dock = DockStyle.Top;
			chkEnable.Location = new Point(0, 0);
			chkEnable.Name = "chkEnable";
			chkEnable.Size = new Size(265, 17);
			chkEnable.TabIndex = 16;
			chkEnable.Text = "[Protect_Enable]";
			chkEnable.UseVisualStyleBackColor = true;
			chkEnable.CheckedChanged += chkEnable_CheckedChanged;
			//
			//ctrProtectPalette
			//
			AutoScaleMode = AutoScaleMode.None;
			Controls.Add(lnkProtectPassword);
			Controls.Add(chkProtectInvisible);
			Controls.Add(Panel1);
			Controls.Add(chkShowExcluded);
            Controls.Add(chkRestrict);
			Controls.Add(chkEnable);
            MinimumSize = new Size(180, 200);
			Name = "ctrProtectPalette";
			Size = new Size(265, 224);
			Panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}


		#endregion
		/// <summary>
		/// True while controls are set from code. Most handlers return early when it is set, so
		/// filling the controls never writes back to the document.
		/// </summary>
		private bool m_Filling;
		/// <summary>
		/// Used to show and redraw the excluded area and to refresh the typing flow.
		/// </summary>
		private readonly EditableView m_View;
		/// <summary>
		/// Used to open the password dialog and to refresh the text flow display.
		/// </summary>
		private readonly frmMain m_Form;



        /// <summary>
        /// Read from Globals.Root on every access, so the panel follows whichever document is
        /// current rather than one captured at construction.
        /// </summary>
        private Document m_Document
        {
            get { return Globals.Root.CurrentDocument; }
        }
        private Page m_Page
        {
            get { return Globals.Root.CurrentPage; }
        }
        /// <summary>
        /// Returns the same page as m_Page.
        /// </summary>
        private Page CurrentPage
        {
            get { return Globals.Root.CurrentPage; }
        }

		public ctrProtectPalette(EditableView view, frmMain mainForm)
		{
			// Set before the handlers are attached and cleared once all are wired, so changes made
			// during construction edit nothing.
			m_Filling = true;

			m_View = view;
			m_Form = mainForm;

			//This call is required by the Windows.Forms Designer.
			InitializeComponent();
			GUIExtensions.OrangeWhenSelected(chkProtectShape);
			GUIExtensions.OrangeWhenSelected(chkAllowColour);
			GUIExtensions.OrangeWhenSelected(chkAllowMove);
			GUIExtensions.OrangeWhenSelected(chkAllowResize);
			GUIExtensions.OrangeWhenSelected(chkAllowText);
			GUIExtensions.OrangeWhenSelected(chkAllowCreate);

            Size = new Size(181, 116);

            chkProtectShape.CheckedChanged += chkProtectShape_CheckedChanged;

			// All five allow buttons share one handler, which tells them apart by their Tag flag.
			chkAllowColour.CheckedChanged += chkAllow_CheckedChanged;
			chkAllowMove.CheckedChanged += chkAllow_CheckedChanged;
			chkAllowResize.CheckedChanged += chkAllow_CheckedChanged;
            chkAllowText.CheckedChanged += chkAllow_CheckedChanged;
			chkAllowCreate.CheckedChanged += chkAllow_CheckedChanged;

            chkProtectInvisible.CheckedChanged += chkProtectInvisible_CheckedChanged;
            lnkProtectPassword.LinkClicked += lnkProtectPassword_LinkClicked;
			chkShowExcluded.CheckedChanged += chkShowExcluded_CheckedChanged;
			m_Filling = false;


			// Reruns ReflectSelection whenever protection is edited elsewhere; Dispose removes
			// this listener.
			Globals.Listen(Globals.Notifications.ProtectionEdited, ReflectSelection, false);
		}

		protected override void Dispose(bool disposing)
		{
			try {
				if (disposing) {
					if (components != null)
						components.Dispose();
				}
				// Done whether or not disposing is true, so the listener is removed on every
				// Dispose call.
				Globals.UnListen(Globals.Notifications.ProtectionEdited, ReflectSelection);
			} finally {
				// Base disposal runs even if UnListen throws.
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// The icon-only buttons get their descriptions as tooltips, with the text looked up by key
		/// through Strings.Item.
		/// </summary>
		public override void SetToolTips(ToolTip tt)
		{
			tt.SetToolTip(chkAllowCreate, Strings.Item("Protect_Allow_CreateWithin"));
			tt.SetToolTip(chkAllowResize, Strings.Item("Protect_Allow_Resize"));
			tt.SetToolTip(chkProtectShape, Strings.Item("Protect_Shape"));
			tt.SetToolTip(chkAllowColour, Strings.Item("Protect_Allow_Colour"));
			tt.SetToolTip(chkAllowMove, Strings.Item("Protect_Allow_Move"));
			tt.SetToolTip(chkAllowText, Strings.Item("Protect_Allow_Text"));
		}

		//Called by external objects when the appropriate state object has changed
		protected internal override void ReflectSelection()
		{
			if (m_Filling)
				return; //Prevent recursive updates
            m_Filling = true;

            //enable/disable controls
            try
            {
                chkEnable.Checked = m_Document.ProtectionEnabled;
                chkRestrict.Checked = m_Page.RestrictCreation;

                // Shape-level buttons are active only when protection is enabled and at least one
                // shape is selected; otherwise the else branch disables them and clears the allow
                // buttons.
                if (CurrentPage != null && m_Document.ProtectionEnabled && CurrentPage.SelectedCount >= 1)
                {
                    Shape.ProtectOptions protection = CurrentPage.SelectedProtection;
                    chkProtectShape.Enabled = true;
                    chkProtectShape.Checked = ((protection & Shape.ProtectOptions.Protect) > 0);

                    //The allow checkboxes can only be checked if the shape is protected (not visibility)
                    chkAllowColour.Enabled = ((protection & (Shape.ProtectOptions.Protect | Shape.ProtectOptions.Visibility)) == Shape.ProtectOptions.Protect);
                    // Example: with both Protect and Visibility set, the masked value is
                    // Protect|Visibility rather than Protect, so colour, move, resize and the
                    // label are disabled. The text button masks Protect alone, so it stays
                    // enabled.
                    chkAllowMove.Enabled = ((protection & (Shape.ProtectOptions.Protect | Shape.ProtectOptions.Visibility)) == Shape.ProtectOptions.Protect);
                    chkAllowResize.Enabled = ((protection & (Shape.ProtectOptions.Protect | Shape.ProtectOptions.Visibility)) == Shape.ProtectOptions.Protect);
                    chkAllowText.Enabled = ((protection & Shape.ProtectOptions.Protect) == Shape.ProtectOptions.Protect);
                    lblAllow.Enabled = ((protection & (Shape.ProtectOptions.Protect | Shape.ProtectOptions.Visibility)) == Shape.ProtectOptions.Protect);
                    // Create-within also needs at least one selected shape that allows
                    // PermittedArea.
                    chkAllowCreate.Enabled = ((protection & Shape.ProtectOptions.Protect) == Shape.ProtectOptions.Protect &&
                                              CurrentPage.SelectionAnyAllows(Shape.AllowedActions.PermittedArea));

                    //The invisible checkbox is enabled if the shape is protected, regardless of the allow settings
                    chkProtectInvisible.Enabled = ((protection & Shape.ProtectOptions.Protect) > 0);

                    //Display the allow checkboxes
                    chkAllowColour.Checked = ((protection & Shape.ProtectOptions.Colour) == 0 && ((protection & Shape.ProtectOptions.Protect) > 0));
                    // A set option bit means the action is blocked, so an allow button is checked
                    // only when its bit is clear and Protect is set. Example: Protect|Move leaves
                    // the move button unchecked and the colour button checked.
                    chkAllowMove.Checked = ((protection & Shape.ProtectOptions.Move) == 0 && ((protection & Shape.ProtectOptions.Protect) > 0));
                    chkAllowResize.Checked = ((protection & Shape.ProtectOptions.Resize) == 0 && ((protection & Shape.ProtectOptions.Protect) > 0));
                    chkAllowText.Checked = ((protection & Shape.ProtectOptions.Text) == 0 && ((protection & Shape.ProtectOptions.Protect) > 0));
                    chkAllowCreate.Checked = ((protection & Shape.ProtectOptions.CreateWithin) == 0 && ((protection & Shape.ProtectOptions.Protect) > 0));


                    //Display the invisible checkbox
                    chkProtectInvisible.Checked = (((protection & Shape.ProtectOptions.Visibility) > 0) && ((protection & Shape.ProtectOptions.Protect) > 0));
                }
                else
                {
                    chkProtectShape.Enabled = false;
                    chkAllowColour.Enabled = chkAllowMove.Enabled = chkAllowResize.Enabled = chkAllowText.Enabled = chkAllowCreate.Enabled= false;
                    chkProtectInvisible.Enabled = false;

                    chkAllowColour.Checked = chkAllowMove.Checked = chkAllowResize.Checked = chkAllowText.Checked = chkAllowCreate.Checked = false;
                }

                // The create-within button and the excluded-area option appear only when the
                // page's effective creation restriction is on.
                chkAllowCreate.Visible = m_Page.EffectiveRestrictCreation;
                lnkProtectPassword.Enabled = m_Document.ProtectionEnabled;
                chkShowExcluded.Visible = m_Page.EffectiveRestrictCreation;
            }
            finally
            {
                // Cleared in finally so that an exception while reading cannot leave every handler
                // blocked.
                m_Filling = false;
            }
		}

        private void chkProtectShape_CheckedChanged(object sender, EventArgs e)
        {
            if (m_Filling)
                return;

            // Checking replaces each shape's whole flag set with DefaultOn, discarding earlier
            // allow and visibility choices. Unchecking sets None.
            Shape.ProtectOptions protectFlags = chkProtectShape.Checked ? Shape.ProtectOptions.DefaultOn : Shape.ProtectOptions.None;
            Transaction transaction = new Transaction();

            foreach (Shape currentShape in CurrentPage.SelectedShapes)
            {
                // As in every handler here, the object is passed to transaction.Edit before it is
                // changed.
                transaction.Edit(currentShape);

                currentShape.Protect = protectFlags;
            }

            Globals.Root.StoreNewTransaction(transaction);
            //The cache of contained text is not updated when the protection is changed, so that
            //highlighting will remain
            CurrentPage.DecacheUserTextShapes();

            // Re-reads the flags so the allow buttons match the new protection.
            ReflectSelection();
        }

        private void chkAllow_CheckedChanged(object sender, EventArgs e)
        {
            var sd = (CheckBox)sender;
            if (m_Filling)
                return;

            m_Filling = true;

            try
            {
                // Example: unticking the move button (Tag "4") gives allowFlag = protectFlag = 4,
                // which sets bit 4 on each protected shape. Ticking it leaves protectFlag at None,
                // which clears the bit.
                Shape.ProtectOptions allowFlag = (Shape.ProtectOptions)Convert.ToInt32(((Control)sender).Tag);
                Shape.ProtectOptions protectFlag = Shape.ProtectOptions.None;
                if (!sd.Checked)
                {
                    protectFlag = allowFlag;
                }
                Transaction transaction = new Transaction();

              
                foreach (Shape currentShape in CurrentPage.SelectedShapes)
                {

                    transaction.Edit(currentShape);
                    //Can only change allow settings if the shape is protected (not invisible)
                    if ((currentShape.Protect & Shape.ProtectOptions.Protect) > 0)
                    {
                        // Create-within changes the area where creation is excluded. When it is
                        // being allowed, shapes without EntryAreaMeaningful are skipped.
                        if (allowFlag == Shape.ProtectOptions.CreateWithin)
                        {
                            if (protectFlag == 0 && currentShape.Flags.HasFlag(Shape.GeneralFlags.EntryAreaMeaningful) == false)
                            {
                                continue;
                            } // don't clear unless 'possible' to restrict
                            // Redraws the excluded-area buffer over the shape's bounds because
                            // that region may change.
                            m_View.InvalidateData(currentShape.Bounds, InvalidationBuffer.ExcludedArea, true);
                        }
                        // Example: Protect|Move with allowFlag Move and protectFlag None gives
                        // (Protect|Move) & ~Move | None = Protect.
                        currentShape.Protect = (currentShape.Protect & ~allowFlag) | protectFlag;
                    }
                }

                Globals.Root.StoreNewTransaction(transaction);

                if (protectFlag > 0)
                {
                    chkProtectShape.Focus();
                }

                // Text permission affects typing, so the form's text flow display and the view's
                // typing flow are refreshed.
                if (sender == chkAllowText)
                {
                    m_Form.TextFlowReflectSelection();
                    m_View.RefreshTypingFlow();
                    //The cache of contained text is not updated when the protection is changed, so that
                    //highlighting will remain
                    CurrentPage.DecacheUserTextShapes();
                }
            }
            finally
            {
                m_Filling = false;
            }
        }

        private void chkProtectInvisible_CheckedChanged(object sender, EventArgs e)
        {
            if (m_Filling)
                return;

            bool boolInvisible = ((CheckBox)sender).Checked;
            Transaction transaction = new Transaction();

            foreach (Shape currentShape in CurrentPage.SelectedShapes)
            {

                transaction.Edit(currentShape);
                if (boolInvisible)
                {
                    currentShape.Protect |= Shape.ProtectOptions.VisibilityWithInferred;
                }
                else
                {
                    currentShape.Protect &= ~Shape.ProtectOptions.Visibility;
                }
            }

            Globals.Root.StoreNewTransaction(transaction);
            // Re-reading the flags disables the colour, move and resize buttons once Visibility is
            // set.
            ReflectSelection();


        }

        private void lnkProtectPassword_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the password dialog for the current document.
            frmSetPassword.Display(m_Document, m_Form);
        }

        /// <summary>
        /// Changes only the view's display setting, so no transaction is stored; the handler runs
        /// even while m_Filling is set.
        /// </summary>
        private void chkShowExcluded_CheckedChanged(object sender, EventArgs e)
        {
            m_View.DisplayExcludedArea = chkShowExcluded.Checked;
            if (CurrentPage != null)
            {
                m_View.InvalidateData(m_View.ViewableArea(true), InvalidationBuffer.ExcludedArea, true);
            }
        }

        private void chkEnable_CheckedChanged(object sender, EventArgs e)
        {
            // Runs before the m_Filling check, so the restrict box is enabled or disabled with
            // chkEnable even when ReflectSelection sets it.
            chkRestrict.Enabled = chkEnable.Checked;

            if (m_Filling)
                return;
            
            // The excluded-area overlay depends on whether protection is on, so it is redrawn
            // before the unchanged-mode check.
            if (m_Page.EffectiveRestrictCreation && m_View.DisplayExcludedArea)
            {
                m_View.InvalidateAll(InvalidationBuffer.ExcludedArea);
            }

            // Nothing to record when the document is already in the requested mode.
            if (m_Document.ProtectionEnabled == chkEnable.Checked)
                return;


            //Can't protect a palette document
            if (chkEnable.Checked && m_Document.IsPaletteWithin)
            {
                PlatformUtilities.Message(Strings.Item("Palette_ProtectionNA"));
                // m_Filling makes the reverting Checked change return early, after only disabling
                // chkRestrict.
                m_Filling = true;
                chkEnable.Checked = false;
                m_Filling = false;
                return;
            }
            
            Transaction transaction = new Transaction();
            transaction.Edit(m_Document);
            // The mode change is made after transaction.Edit so the change is recorded with the
            // transaction.
            m_Document.ProtectionMode = (chkEnable.Checked ? Document.ProtectionModes.Enabled : Document.ProtectionModes.Disabled);
            if (chkEnable.Checked)
            {
                // Each "//" in the localized text becomes a line break.
                PlatformUtilities.Message(Strings.Item("Protect_Enable_Popup").Replace("//", "\r\n"));
            }
            Globals.Root.StoreNewTransaction(transaction);
            // Re-reads the document so the shape-level buttons are enabled or disabled to match
            // the new mode.
            ReflectSelection();
        }

        private void chkRestrict_CheckedChanged(object sender, EventArgs e)
        {
            if (m_Filling)
                return;

            // The excluded area depends on the page restriction, so it is redrawn if it is
            // displayed, before the unchanged check.
            if (m_View.DisplayExcludedArea)
            {
                m_View.InvalidateAll(InvalidationBuffer.ExcludedArea);
            }

            // Nothing to record when the page already has this setting.
            if (m_Page.RestrictCreation == chkRestrict.Checked)
                return;
            

            Transaction transaction = new Transaction();
            transaction.Edit(m_Page);
            m_Page.RestrictCreation = chkRestrict.Checked;
            if (chkRestrict.Checked)
            {
                PlatformUtilities.Message(Strings.Item("Protect_Restrict_Popup").Replace("//", "\r\n"));
            }
            Globals.Root.StoreNewTransaction(transaction);
            // Re-reads the page so the create-within button and the excluded-area option show or
            // hide to match EffectiveRestrictCreation.
            ReflectSelection();
        }
	}
}
