/*
 * A hand-cursor button that edits one keyed show-state setting in an edit context. A click opens a
 * selection dialog, and a chosen state is written, or the key is removed for _NotDefined. After
 * that, UserChangedValue fires and the caption refreshes. The caption shows the stored state or,
 * if there is none, the applied one, marked as the default unless the context is at the automatic
 * level.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Splash.ConfigEdit
{
    [ToolboxItem( false ), DefaultEvent( "UserChangedValue" )]
    public sealed class ShowStateSelector : Button
    {
        private readonly EditContext Context;
        private readonly string m_Key;
        public event EventHandler UserChangedValue;

        internal ShowStateSelector(EditContext context, string key) : base()
        {
            Cursor = Cursors.Hand;
            this.Context = context;
            this.m_Key = key;
            UpdateText();
            this.Click += ( s, e ) =>
            {
                var value = frmShowStateForm.Display( key, context, FindForm() );
                // A null result means no choice was made, so the setting and the caption stay as
                // they were.
                if (value.HasValue)
                {
                    if (value.Value == Config.ShowStates._NotDefined)
                        context.RemoveValue(key, false);
                    else
                        context.Write(key, (int)value.Value);
                    // This fires before UpdateText, so handlers see the new stored value while the
                    // caption is still the old one.
                    UserChangedValue?.Invoke(this, EventArgs.Empty);
                    UpdateText();
                }
            };
        }

        public void UpdateText()
        {
            // Black marks a stored value or a non-automatic level, and dark blue marks an
            // inherited value at the automatic level.
            ForeColor = Context.HasValue( m_Key ) || Context.Level != Config.Levels._Auto ? Color.Black : Color.FromArgb( 0, 0, 120 );
            if (Context.HasValue(m_Key))
                Text = AppliedConfig.ShowValueName(AppliedConfig.ParseShowValue(Context.ReadString(m_Key)), true);
            else
            {
                if (Context.Level == Config.Levels._Auto)
                    Text = AppliedConfig.ShowValueName(Context.Applied.ShowAreaEx(m_Key, true, true), true);
                else
                    Text = Strings.Item("Config_Default", false) + " = " + AppliedConfig.ShowValueName(Context.Applied.ShowAreaEx(m_Key, true, true), true);
            }
        }

        public Config.ShowStates Value
        {
            get
            {
                // With no stored value this returns _NotDefined rather than the applied state,
                // which ShowAreaEx gives instead.
                if (!Context.HasValue(m_Key))
                    return Config.ShowStates._NotDefined;
                return AppliedConfig.ParseShowValue(Context.ReadString(m_Key));
            }
        }

        public Config.ShowStates ShowAreaEx
        {
            get
            {
                // This differs from the caption's lookup only in its last argument, false instead
                // of true.
                return Context.Applied.ShowAreaEx(m_Key, true, false);
            }
        }
    }
}
