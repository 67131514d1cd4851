using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Splash.ConfigEdit
{
    /// <summary>
    /// A check box for a setting which the level being edited may leave unset: State is null when the level does not set it,
    /// and the box then shows DefaultState (the value which the other levels give), in blue.  OverrideState is a value set
    /// by a level which takes priority: it is shown instead, and cannot be changed here
    /// </summary>
    [ToolboxItem(false), DefaultEvent(nameof(UserChangedState))]
    public class ThreeCheck : CheckBox
    {
        private bool? m_State;
        private bool? m_OverrideState;
        private bool m_DefaultState;
        private bool m_ExplicitOffMode;

        private static readonly Color INHERITEDCOLOUR = Color.FromArgb(0, 0, 120);

        /// <summary>Raised when the state shown changes (whether by the user or the code)</summary>
        public event EventHandler StateChanged;
        /// <summary>Raised when the user changes State</summary>
        public event EventHandler UserChangedState;

        public ThreeCheck()
        {
            AutoCheck = false;
        }

        /// <summary>The value set at this level; null if none</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool? State
        {
            get { return m_State; }
            set
            {
                m_State = value;
                UpdateDisplay();
            }
        }

        /// <summary>The value set by a level which takes priority; null if none</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool? OverrideState
        {
            get { return m_OverrideState; }
            set
            {
                m_OverrideState = value;
                UpdateDisplay();
            }
        }

        /// <summary>The value which applies if State is null</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool DefaultState
        {
            get { return m_DefaultState; }
            set
            {
                m_DefaultState = value;
                UpdateDisplay();
            }
        }

        /// <summary>True if an unset value means off here, whatever the other levels give (the level lists only what is on)</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool ExplicitOffMode
        {
            get { return m_ExplicitOffMode; }
            set
            {
                m_ExplicitOffMode = value;
                UpdateDisplay();
            }
        }

        /// <summary>The value which applies</summary>
        public bool EffectiveState => m_OverrideState ?? m_State ?? (!m_ExplicitOffMode && m_DefaultState);

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (m_OverrideState.HasValue)
                return;
            if (m_ExplicitOffMode)
                State = EffectiveState ? (bool?)null : true;
            else
                State = !EffectiveState;
            UserChangedState?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateDisplay()
        {
            bool previous = Checked;
            Checked = EffectiveState;
            ForeColor = m_State.HasValue || m_OverrideState.HasValue ? SystemColors.ControlText : INHERITEDCOLOUR;
            if (Checked != previous)
                StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
