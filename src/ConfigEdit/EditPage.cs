/*
 * Base user control for configuration editor pages. It fills tri-state checks, combos, radio sets
 * and show-option rows from an EditContext, and writes user changes back to that context. Each
 * write goes through WrittenToCurrent, which notifies the context, refreshes the margin icon of
 * the control registered for that key, and then calls the ValueWritten hook. Margin icons are
 * PictureBoxes placed in column 0 of a table row, or just before the control in a flow panel, and
 * are tracked per control; clicking one resets the value, opens the lock dialog or asks about a
 * warning. MainConfigPage binds a page to the editing form for tooltips, filling state and the
 * locked-level dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace Splash.ConfigEdit
{
    /// <summary>
    /// SetToolTip and DoLockIconClick throw here, so a page that shows margin icons or handles lock
    /// clicks needs a subclass that overrides them, as MainConfigPage does.
    /// </summary>
    [ToolboxItem(false)]
    public class ConfigPage : UserControl
    {
        #region Internals

        //Public for Editor and child objects to use.
        internal EditContext Context;

        /// <summary>
        /// May be null; AddShowOption uses ?. so styling is simply skipped when no stylist is set.
        /// </summary>
        protected Stylist PageStylist;

        #endregion

        #region Private and Protected

        /// <summary>
        /// Read through Context on every access, so it always reflects whatever Applied config the
        /// context currently holds.
        /// </summary>
        protected AppliedConfig m_Applied => Context.Applied;
        /// <summary>
        /// Each key maps to the last control registered for it by SetMarginAndTip, and a later
        /// registration replaces an earlier one. WrittenToCurrent and DoMarginReset look controls
        /// up here.
        /// </summary>
        private protected Dictionary<string, Control> m_ControlsFromKeys = new Dictionary<string, Control>();
        //Margin icons
        private protected Dictionary<Control, PictureBox> m_MarginIcons = new Dictionary<Control, PictureBox>();
        /// <summary>
        /// Once a control is marked as flow-placed it stays so, and later SetMarginAndTip calls
        /// without the flag still place its icon in the flow.
        /// </summary>
        private protected HashSet<Control> m_ControlsUsingInFlowNotTable = new HashSet<Control>();
        /// <summary>
        /// While true, handlers that check Filling (such as RadioChecked) skip writing, so
        /// programmatic fills are not echoed back into the context.
        /// </summary>
        private bool m_Filling;
        //Event handling control
        private PalettePurpose m_PaletteMenuPurpose;

        #endregion

        #region Overloads

        //Change of level
        public virtual void OnLevelChanged()
        {
        }

        #endregion

        #region Protected Functions

        protected virtual bool Filling
        {
            get => m_Filling;
            set => m_Filling = value;
        }

        //lets you call .Filling = whatever, and then turns it off (good for faiing to off)
        protected void FillingWhile(Action action)
        {
            // The previous value is restored rather than forced to false, so a nested call inside
            // an outer fill leaves the outer fill's state intact.
            bool x = m_Filling;
            m_Filling = true;
            try
            {
                action.Invoke();
            }
            finally
            {
                m_Filling = x;
            }
        }

        //Update Domain icons for keys changes
        protected virtual void WrittenToCurrent(string key)
        {
            // An empty or null key still notifies the context and ValueWritten, but skips the icon
            // refresh.
            Context.WrittenToCurrent();
            if (!string.IsNullOrEmpty(key) && m_ControlsFromKeys.ContainsKey(key))
            {
                SetMarginAndTip(m_ControlsFromKeys[key], key);
            }
            ValueWritten(key);
        }

        /// <summary>
        /// The context is notified once for the whole batch, and then each key gets its icon
        /// refresh and ValueWritten call in turn.
        /// </summary>
        protected virtual void WrittenToCurrent(IEnumerable<string> keys)
        {
            Context.WrittenToCurrent();
            foreach (var key in keys)
            {
                if (m_ControlsFromKeys.ContainsKey(key))
                {
                    SetMarginAndTip(m_ControlsFromKeys[key], key);
                }
                ValueWritten(key);
            }
        }

        //For tree updates
        protected virtual void ValueWritten(string key)
        {
        }

        //Only attach events if autoeal is true (otherwise out and fill)
        protected virtual void FillThreeCheck(ThreeCheck checkbox, string key, 
            bool defaultValue = false, bool autoEvent = false, string explicitKey = "")
        {
            // OverrideState comes from Context.PreviousApplied as a nullable value, so null means
            // nothing is set there. DefaultState falls back to defaultValue when ExcludingApplied
            // has no value.
            checkbox.OverrideState = Context.PreviousApplied(key).ReadBooleanAsNullable(key);
            checkbox.DefaultState = Context.ExcludingApplied(key).ReadBoolean(key, defaultValue);
            // Turned on only when an explicitKey is supplied and reads as true.
            checkbox.ExplicitOffMode = !string.IsNullOrEmpty(explicitKey) && Context.ReadBoolean(explicitKey) == true;
            checkbox.State = Context.ReadBoolean(key);

            // The Tag remembers the key the handler was attached for, so refilling the same
            // checkbox with the same key adds no second handler.
            if (autoEvent)
            {
                if (key != checkbox.Tag?.ToString())
                {
                    checkbox.Tag = key;
                    checkbox.UserChangedState += (s, e) =>
                    {
                        // State may be null, the third state, which WriteOptionalBoolean receives
                        // as is.
                        Context.WriteOptionalBoolean(key, checkbox.State);
                        WrittenToCurrent(key);
                    };
                }
            }

            SetMarginAndTip(checkbox, key);
        }

        protected void FillConfigCombo(ConfigCombo combo, string key, int systemDefault, bool autoEvent = false)
        {
            // int.MinValue marks "no value at this level": ReadInteger returns it when the key is
            // unset, and DoComboAutoEvent removes the key when the combo shows it.
            combo.DefaultValue = Context.ExcludingApplied(key).ReadInteger(key, systemDefault);
            combo.Value = Context.ReadInteger(key, int.MinValue);

            if (autoEvent)
            {
                if (key != combo.Tag?.ToString())
                {
                    DoComboAutoEvent(combo, key);
                }
            }
            SetMarginAndTip(combo, key);
        }

        /// <summary>
        /// Setting Tag to the key lets FillConfigCombo detect that the handler is already attached.
        /// </summary>
        protected void DoComboAutoEvent(ConfigCombo combo, string key)
        {
            combo.Tag = key;
            combo.UserChangedValue += (s, e) =>
            {
                if (combo.Value == int.MinValue)
                {
                    Context.RemoveValue(key);
                }
                else
                {
                    Context.Write(key, combo.Value);
                }
                WrittenToCurrent(key);
            };
        }

        //Radio button handling for multi-value integers
        //Fill run After initialisation to add the verything
        protected RadioButton[] InitialiseRadioSet(Panel container, string key)
        {
            // Only direct RadioButton children are wired. Each call adds another handler, so this
            // should run once per container, before FillRadioSet.
            var controls = container.Controls.OfType<RadioButton>().ToArray();
            foreach (var buttonX in controls)
            {
                buttonX.CheckedChanged += (s, e) => RadioChecked(s, key);
            }
            return controls;
        }
        protected void FillRadioSet(Panel container, string key, int defaultValue = 0)
        {
            var controls = container.Controls.OfType<RadioButton>().ToArray();
            // The comparison is done as strings: a stored 2 checks the button whose Tag is "2" and
            // unchecks all others. Every radio button needs a non-null Tag.
            string v = Context.ReadInteger(key, defaultValue).ToString();
            foreach (var buttonX in controls)
            {
                buttonX.Checked = (buttonX.Tag.ToString() == v);
            }
            SetMarginAndTip(container, key);
        }

        //Control range button handling
        private void RadioChecked(object sender, string key)
        {
            // Skipped during fills, so the Checked changes made by FillRadioSet are not written
            // back.
            if (Filling) return;
            RadioButton button = (RadioButton)sender;

            // CheckedChanged fires both for the button losing the check and for the one gaining
            // it; only the newly checked button writes its Tag value.
            if (button.Checked)
            {
                int i = Convert.ToInt32(button.Tag);
                Context.Write(key, i);
                WrittenToCurrent(key);
            }
        }

        /// <summary>
        /// Adds an auto-sized row and puts a flow panel in column 1 of that new last row, leaving
        /// column 0 for the margin icon. The flow is returned so callers can append more controls,
        /// such as a palette link.
        /// </summary>
        protected (Control, FlowLayoutPanel) AddShowOption(TableLayoutPanel panel, string text, string key, EventHandler changeHandler = null)
        {
            //Panel
            panel.RowStyles.Add(new RowStyle() { SizeType = SizeType.AutoSize });
            var flow = new FlowLayoutPanel()
            {
                Margin = new Padding(0),
                FlowDirection = FlowDirection.LeftToRight,
                Dock = DockStyle.Fill,
                AutoSize = true
            };
            panel.Controls.Add(flow, 1, panel.RowStyles.Count - 1);

            // Keys without callout support get a plain tri-state check. Its default is true only
            // when the area is shown by default and Applied has not set Show_DefaultOff to true; a
            // null Applied counts as not set.
            if (!AppliedConfig.AreaSupportsCallout(key))
            {
                var newControl = new ThreeCheck() { AutoSize = true, Text = text };
                flow.Controls.Add(newControl);
                FillThreeCheck(newControl, key, (Context.Applied?.ReadBooleanAsNullable("Show_DefaultOff") != true)
                    && AppliedConfig.AreaDefaultShown(key), true);
                if (changeHandler != null)
                {
                    newControl.UserChangedState += changeHandler;
                }

                return (newControl, flow);
            }
            else
            {
                //Create Label for lock
                var lbl = new Label() { AutoSize = true, Margin = new Padding(3), Text = text };
                flow.Controls.Add(lbl);

                // The page performs no write here; the selector is built with Context and key, and
                // the page only refreshes the icon and forwards the event to changeHandler.
                ShowStateSelector newControl = new ShowStateSelector(Context, key) { AutoSize = true, Margin = new Padding(3) };
                newControl.UserChangedValue += (s, e) =>
                {
                    WrittenToCurrent(key);
                    changeHandler?.Invoke(s, e);
                };

                PageStylist?.SetStyle(newControl, Stylist.Styles.AutoForm);
                flow.Controls.Add(newControl);
                SetMarginAndTip(newControl, key);

                //Lock Rig
                flow.Tag = lbl.Tag = newControl.Tag = key;
                return (newControl, flow);
            }
        }

        /// <summary>
        /// Removes and disposes controls in rows at or after leaveRows, then trims RowStyles down
        /// to leaveRows. For example, leaveRows 2 with 5 styles removes styles 4, 3 and 2. The
        /// control list is copied to an array first because removal changes the Controls
        /// collection.
        /// </summary>
        protected void ClearPanelExceptRows(TableLayoutPanel table, int leaveRows)
        {
            table.SuspendLayout();
            var controls = (from C in table.Controls.OfType<Control>() where table.GetRow(C) >= leaveRows select C).ToArray();
            foreach (var c in controls)
            {
                table.Controls.Remove(c);
                c.Dispose();
            }
            if (leaveRows == 0)
            {
                table.RowStyles.Clear();
            }
            else while (table.RowStyles.Count > leaveRows)
                {
                    table.RowStyles.RemoveAt(table.RowStyles.Count - 1);
                }
            table.ResumeLayout();
        }

        /// <summary>
        /// The new row index is the current RowStyles count, and the control goes to column 1,
        /// matching AddShowOption so margin icons can use column 0.
        /// </summary>
        protected void AddDynamicControl(TableLayoutPanel tableMain, Control control)
        {
            int r = tableMain.RowStyles.Count;
            tableMain.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableMain.Controls.Add(control);
            tableMain.SetCellPosition(control, new TableLayoutPanelCellPosition(1, r));
        }

        public virtual void SetToolTip(Control control, string tip)
        {
            throw new InvalidOperationException();
        }

        #endregion

        #region Margin Icon

        /// <summary>
        /// The icon follows the control's visibility, but it stays hidden while its Tag is None.
        /// </summary>
        protected void SetControlVisible(Control control, bool visible)
        {
            control.Visible = visible;
            if (!m_MarginIcons.ContainsKey(control)) return;

            m_MarginIcons[control].Visible = visible && (MarginIcons)m_MarginIcons[control].Tag != MarginIcons.None;
        }

        protected enum MarginIcons
        {
            None,
            Lock,
            Modified,
            Warning,
        }

        /// <summary>
        /// Icon priority is Lock, then Warning, then Modified; neverShowModified suppresses only
        /// Modified. When no icon is needed and none exists yet, a hidden PictureBox is still
        /// created and wired.
        /// </summary>
        protected void SetMarginAndTip(Control control, string configKey, bool inFlowNotTable = false,
            bool neverShowModified = false)
        {
            if (inFlowNotTable)
            {
                m_ControlsUsingInFlowNotTable.Add(control);
            }
            else
            {
                inFlowNotTable = m_ControlsUsingInFlowNotTable.Contains(control);
            }

            m_ControlsFromKeys[configKey] = control;
            MarginIcons neededIcon = MarginIcons.None;

            if (Context.PreviousApplied(configKey).HasValue(configKey))
                neededIcon = MarginIcons.Lock;
            else if (GetWarningForControl(control) != null)
                neededIcon = MarginIcons.Warning;
            else if (Context.HasValue(configKey) && !neverShowModified)
                neededIcon = MarginIcons.Modified;

            // An existing icon that is no longer needed is hidden and the control's tooltip
            // cleared, without going through UpdateMarginControl.
            if (neededIcon == MarginIcons.None && m_MarginIcons.ContainsKey(control))
            {
                SetToolTip(control, null);
                m_MarginIcons[control].Visible = false;
                return;
            }

            // In table mode, a control inside a FlowLayoutPanel uses that flow as its table cell.
            // Controls not ending up in a TableLayoutPanel, or flow-mode controls outside a flow,
            // get no icon at all.
            Control parentControl = control;
            if (inFlowNotTable)
            {
                if (!(control.Parent is FlowLayoutPanel)) return;
            }
            else
            {
                if (parentControl.Parent is FlowLayoutPanel)
                {
                    parentControl = parentControl.Parent;
                }

                if (!(parentControl.Parent is TableLayoutPanel)) return;
            }

            PictureBox marginControl;
            if (!m_MarginIcons.ContainsKey(control))
            {
                //Create Control
                marginControl = CreateMarginControl(control, parentControl, inFlowNotTable);
                // The click handler captures configKey as it was at creation time and reads the
                // icon type from Tag at click time.
                var controlsClick = marginControl;

                //To Margin
                marginControl.Click += delegate
                {
                    DoMarginClick(controlsClick, configKey);
                };
            }

            (var tip, var icon) = GetMarginIconUIInfo(neededIcon, configKey, control);
            UpdateMarginControl(control, parentControl, neededIcon, tip, icon);
        }

        protected PictureBox CreateMarginControl(Control mainControl, Control inTable, bool inFlowNotTable)
        {
            var marginControl = new PictureBox()
            {
                Size = new Size(24, 24),
                SizeMode = PictureBoxSizeMode.StretchImage,
                Cursor = Cursors.Hand,
                MinimumSize = new Size(24, 24),
            };
            //Attach
            inTable.Parent.Controls.Add(marginControl);

            //Move to correct cordinates
            if (inFlowNotTable)
            {
                // The icon takes the control's child index, which pushes the control one place
                // later, so the icon sits immediately before it in the flow.
                var table = (FlowLayoutPanel)inTable.Parent;
                var index = table.Controls.GetChildIndex(inTable);
                table.Controls.Add(marginControl);
                table.Controls.SetChildIndex(marginControl, index);
            }
            else
            {
                // Table placement puts the icon in column 0 of the same row as the cell control.
                var table = (TableLayoutPanel)inTable.Parent;
                var row = table.GetRow(inTable);
                table.SetCellPosition(marginControl, new TableLayoutPanelCellPosition(0, row));
            }

            //Store
            m_MarginIcons.Add(mainControl, marginControl);

            // The icon tracks the cell control's visibility, and it is hidden whenever Tag is None
            // (0) or either the cell or the main control is hidden.
            marginControl.Visible = inTable.Visible;
            inTable.VisibleChanged += (s, e) =>
            {
                marginControl.Visible = ((MarginIcons)marginControl.Tag != 0) && inTable.Visible && mainControl.Visible;
            };
            // Tag holds the current MarginIcons value; DoMarginClick and the visibility checks
            // cast it back.
            marginControl.Tag = MarginIcons.None;
            return marginControl;
        }

        protected void UpdateMarginControl(Control control, Control controlInTable, MarginIcons icon, string text = "", Image image = null)
        {
            var c = m_MarginIcons[control];
            // Shown only when an icon is needed and the cell control is visible. The Modified tip
            // goes only on the icon; Lock and Warning tips are set on both the control and the
            // icon.
            c.Visible = c.Visible = (icon != MarginIcons.None) && controlInTable.Visible;
            SetToolTip(control, icon != MarginIcons.Modified ? text : "");
            SetToolTip(c, text);
            c.Image = image;
            c.Tag = icon;
        }

        /// <summary>
        /// The Lock tip names the level whose config defines the key according to PreviousApplied.
        /// The Warning text is the translated string from GetWarningForControl.
        /// </summary>
        protected virtual (string, Image) GetMarginIconUIInfo(MarginIcons icon, string configKey, Control control)
        {
            switch (icon)
            {
                case MarginIcons.Modified:
                    return (Strings.Item("Config_Modified_Tip", false), Resources.AM.Verb_Undo);
                case MarginIcons.Lock:
                    var levelDefined = Context.LevelFromConfig(Context.PreviousApplied(configKey).KeyDefinedBy(configKey));
                    return (Strings.Item("Config_Locked_Tip", Context.GetLevelText(levelDefined)), Resources.AM.lock_24);
                case MarginIcons.None:
                    return ("", null);
                case MarginIcons.Warning:
                    return (Strings.Translate(GetWarningForControl(control)), Resources.AM.Warning);
                default:
                    throw new ArgumentOutOfRangeException(nameof(icon));
            }
        }

        //For above
        private void DoMarginClick(Control marginControl, string key)
        {
            // Dispatch uses the icon type stored in Tag by UpdateMarginControl at the time of the
            // click.
            switch ((MarginIcons)marginControl.Tag)
            {
                case MarginIcons.Lock:
                    DoLockIconClick(key);
                    break;
                case MarginIcons.Modified:
                    DoMarginReset(key);
                    break;
                case MarginIcons.Warning:
                    // A warning reset needs a Yes answer; after the reset the icon is hidden
                    // directly.
                    if (PlatformUtilities.QuestionBox("[Config_WarningReset]", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        DoMarginReset(key);
                        marginControl.Visible = false;
                    }
                    break;
                default:
                    PlatformUtilities.LogSubError($"Unexpected margin icon {marginControl.Tag}, key={key}",
                        false, false, false);
                    break;
            }
        }

        //Message Margin Reset Begins
        private protected virtual void DoMarginReset(string key)
        {
            // Removes the value at the current level and refreshes the icon before resetting the
            // control's display.
            Context.RemoveValue(key);
            WrittenToCurrent(key);

            // The key must have been registered through SetMarginAndTip, or the indexer throws.
            var control = m_ControlsFromKeys[key];

            if (control is ThreeCheck check)
            {
                // Null puts the tri-state check back to its unset state.
                check.State = null;
                return;
            }

            if (control is ConfigCombo config && config.AllowDefault)
            {
                config.Value = int.MinValue;
                return;
            }

            // Other controls are refilled through OnLevelChanged under FillingWhile, so handlers
            // that honour Filling do not write the refilled values back.
            FillingWhile(OnLevelChanged);
        }

        protected virtual void DoLockIconClick(string key)
        {
            throw new InvalidOperationException();
        }

        //Message Margin Reset ends

        #endregion

        protected void ApplyDocumentBothOnly(Control ctr, PictureBox info)
        {
            // Below System level the control is enabled and the info icon hidden. At System level
            // the control is disabled and the icon shown with its explanatory tip.
            if (Context.Level != Config.Levels.System)
            {
                ctr.Enabled = true;
                info.Visible = false;
                return;
            }

            ctr.Enabled = false;
            info.Visible = true;
            SetToolTip(info, Strings.Item("Config_Document_Both_Only"));
        }

        #region Warning Stuff
        protected virtual string GetWarningForControl(Control control)
        {
            return null;
        }
        #endregion

        #region Palette Stuff

        /// <summary>
        /// The parameterless constructor leaves Key null, which makes IsEmpty true.
        /// </summary>
        private protected class PaletteOption
        {
            public string Key;
            public string Name;
            public PalettePurpose Purpose;
            public bool IsEmpty { get { return Key == null; } }

            public PaletteOption() { }
            public PaletteOption(string name, PalettePurpose purpose)
            {
                Name = name;
                Purpose = purpose;
                Key = purpose.ListKey;
            }
        }

        /// <summary>Click Handler for Palette Selection Link Label</summary>
        void lnkPaletteChoose_Clicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LinkLabel selection = (LinkLabel)sender;
            // The purpose is kept in a field because mnuPaletteChoose_Click reads it later, so
            // only one palette menu purpose is tracked at a time.
            m_PaletteMenuPurpose = (PalettePurpose)selection.Tag;

            ContextMenuStrip menu = new ContextMenuStrip();
            var fonts = new List<Font>();
            // Disposal of the menu and the bold fonts is deferred with BeginInvoke, so it runs
            // after the current event processing rather than inside Closed.
            menu.Closed += (s, ev) => BeginInvoke((Action)(() =>
            {
                menu.Dispose();
                foreach (var f in fonts)
                {
                    f.Dispose();
                }
            }));

            //Create child items
            var purpose = m_PaletteMenuPurpose;
            var key = Config.SelectPaletteKey(purpose);
            // active is the effective applied value, and selected is the value set at the current
            // level. With active "A" and selected "B", B is checked while A is bold with the
            // active suffix.
            string active = m_Applied.ReadString(key);
            string selected = Context.ReadString(key);

            //Palettes
            foreach (Palette p in m_Applied.AvailablePalettesForPurpose(purpose))
            {
                ToolStripMenuItem item = new ToolStripMenuItem(p.EditDescription);
                menu.Items.Add(item);
                item.Tag = p;
                if (p.ID == selected)
                {
                    item.Checked = true;
                }
                if (p.ID == active)
                {
                    if (p.ID != selected)
                    {
                        item.Text += " " + Strings.Item("Config_PalettesActive");
                    }
                    fonts.Add(item.Font = new Font(item.Font, FontStyle.Bold));
                }
                item.Click += mnuPaletteChoose_Click;
            }

            //Default
            if (Context.Level != Config.Levels.System)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(Strings.Item("Config_Default"));
                menu.Items.Add(item);
                item.Tag = null;
                if (string.IsNullOrEmpty(selected))
                {
                    item.Checked = true;
                }
                item.Click += mnuPaletteChoose_Click;
            }

            menu.Show(selection, new Point(0, selection.Height));
        }

        void mnuPaletteChoose_Click(object sender, EventArgs e)
        {
            //Note: read dynamically at Click or storm of "unchosen" headers
            var purpose = m_PaletteMenuPurpose;

            ToolStripMenuItem selectedItem = (ToolStripMenuItem)sender;
            Palette palette = (Palette)selectedItem.Tag;
            var key = Config.SelectPaletteKey(purpose);

            // A null palette comes from the Default item and clears the key instead of writing an
            // ID.
            if (palette == null)
            {
                Context.RemoveValue(key);
            }
            else
            {
                Context.Write(key, palette.ID);
            }

            // The write still happens, but when an earlier level defines the key the user is told
            // that the choice is overridden.
            if (!string.IsNullOrEmpty(Context.PreviousApplied(key).ReadString(key)))
            {
                PlatformUtilities.Message(Strings.Item("Config_Overridden"));
            }
            WrittenToCurrent(key);
        }

        //Almost 1 to 1 with generic
        protected void AddOptionalPaletteSelectLink(FlowLayoutPanel lineFlow, PalettePurpose purpose, string text = null)
        {
            LinkLabel lnkPaletteChoose = new LinkLabel()
            {
                Text = text ?? Strings.Item("Config_PalettesChoose"),
                AutoSize = true,
                Tag = purpose,
                TextAlign = ContentAlignment.MiddleLeft,
                Margin = new Padding(3)
            };
            lineFlow.Controls.Add(lnkPaletteChoose);
            lnkPaletteChoose.LinkClicked += lnkPaletteChoose_Clicked;

            // The link is placed in flow mode, and at System level its icon never shows Modified.
            SetMarginAndTip(lnkPaletteChoose, Config.SelectPaletteKey(purpose), true,
                Context.Level == Config.Levels.System);
        }

        protected bool PaletteSelectionPossible(PalettePurpose purpose)
        {
            // Selection needs a non-custom purpose and more than one available palette.
            return !purpose.IsCustom && m_Applied.AvailablePalettesForPurpose(purpose).Count() > 1;
        }

        private protected (Control, FlowLayoutPanel) AddPaletteLine(PaletteOption option, TableLayoutPanel panel)
        {
            // The label gets " *" appended when the show key supports on-demand.
            var key = Config.ShowPaletteKey(option.Purpose);
            (var control, var flow) = AddShowOption(panel,
                Strings.Translate(option.Name) + (AppliedConfig.SupportsOnDemand(key) ? " *" : ""), key);

            if (PaletteSelectionPossible(option.Purpose))
                AddOptionalPaletteSelectLink(flow, option.Purpose);

            return (control, flow);
        }

        #endregion

        protected void PrepareUserActivityWarningLink(LinkLabel lnkLevelWarning)
        {
            // Visible above DocumentBoth level or in user-only mode. User-only mode uses different
            // text with the links removed; otherwise the links are rebuilt by AutoLink.
            lnkLevelWarning.Visible = (Context.Level > Config.Levels.DocumentBoth) || Context.UserOnly;

            if (Context.UserOnly)
            {
                lnkLevelWarning.Text = Strings.Item("Config_LevelSuggestUserAct2", Activities.GetActivityText(false));
                lnkLevelWarning.Links.Clear();
            }
            else
            {
                lnkLevelWarning.Text = Strings.Item("Config_LevelSuggestUserAct", Activities.GetActivityText(false));
                Strings.AutoLink(lnkLevelWarning);
            }
        }
    }

    /// <summary>
    /// Page hosted inside frmEditConfig. Form is cleared on dispose, after the base disposal.
    /// </summary>
    public class MainConfigPage : ConfigPage
    {
        #region Internals

        internal frmEditConfig Form;
        internal bool HasBeenDisplayed;

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Form = null;
        }

        #endregion                                                                                                                                                                

        #region Overloads

        public virtual void OnDisplay()
        {
        }

        public virtual void OnHide()
        {
        }

        #endregion

        protected override bool Filling
        {
            //Early terminate to prevent loading other stuff
            get => base.Filling || (Form?.m_Filling ?? true);
            set => base.Filling = value;
        }

        public virtual bool CheckSaveSettings()
        {
            return true;
        }

        //Use Form's tool tip
        public override void SetToolTip(Control control, string tip)
        {
            // Form must be set; all pages share the form's ToolTip.
            Form.ttMain.SetToolTip(control, tip);
        }

        protected override void DoLockIconClick(string key)
        {
            // Gathers the current config for each possible level and opens the locked dialog owned
            // by the form. On OK the form switches to the level the dialog reports as defining the
            // key.
            var configArray = Config.PossibleLevels.Select(level => Context.GetCurrentConfig(level, false));
            using (var dlg = new frmConfigLocked(configArray.ToArray(), key, Context.User, Context.ActivityID,
                Context.SetForKey(key).Level) {Owner = Form})
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    Form.SetLevel(dlg.DefinedLevel, true);
                }
            }
        }
    }
}
