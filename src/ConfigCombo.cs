/*
 * Wraps a drop-down list in a control that maps each entry to an int value through a parallel
 * list. While AllowDefault is on, entry 0 is a "default" entry whose value is int.MinValue and
 * whose label names the inherited value. Code that changes the entries or the selection sets
 * m_Filling, so UserChangedValue is raised only when the user picks an entry. Opening the list
 * turns prompts off on the hosting frmEditConfig, and closing it turns them back on. Mouse-wheel
 * turns are ignored while the list is closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
	/// <summary>
	/// A drop-down UI element used to select from a series of values.
	/// 
	/// Special considerations: We need combos that are embedded in other
	/// controls, and do nice things for them like automatically expanding
	/// to accommodate the max width value, and passing mouse-wheel actions
	/// through to the container instead of having the combo respond.
	/// </summary>
	[DefaultEvent(nameof(UserChangedValue))]
	public class ConfigCombo : Control
	{
		public ConfigCombo() : base()
		{
			// DropDownList stops the user typing free text, so every selected index has a matching
			// entry in m_Values.
			m_cmb = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
			Controls.Add(m_cmb);
			m_cmb.SelectedIndexChanged += m_cmb_SelectedIndexChanged;
			m_cmb.DropDown += m_cmb_DropDown;
			m_cmb.DropDownClosed += m_cmb_DropDownClosed;
			if (!DesignMode)
			{
				// The flag is set so that selecting the new default entry does not raise
				// UserChangedValue.
				m_Filling = true;
				m_cmb.Items.Add(Strings.Item("Config_Default"));
				m_Values.Add(int.MinValue);
				m_cmb.SelectedIndex = 0;
				m_Filling = false;
			}
			SetAutoSizeMode(AutoSizeMode.GrowAndShrink);

			BackColorChanged += (@s, e) => m_cmb.BackColor = BackColor;
			Resize += (@s, e) => m_cmb.Bounds = new Rectangle(0, 0, Width, Height);
			// Marking the wheel event handled stops a closed combo from changing its selection.
			m_cmb.MouseWheel += (s, e) =>
			{
				var c = (ComboBox)s;
				if (!c.DroppedDown)
					((HandledMouseEventArgs)e).Handled = true;
			};
		}

		private readonly ComboBox m_cmb;
		/// <summary>
		/// True while code changes entries or the selection; it suppresses UserChangedValue.
		/// </summary>
		private bool m_Filling;

		private int m_Default = 0;
		/// <summary>
		/// Kept index-for-index with m_cmb.Items, so an item index is also an index into this list.
		/// </summary>
		private readonly List<int> m_Values = new List<int>();
		private bool m_AllowDefault = true;
		public Func<int, string> NameForDefaultFunction = null;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int DefaultValue
		{
			set
			{
				m_Default = value;
				if (DesignMode || !m_AllowDefault)
					return;
				m_Filling = true;
				// Relabels the default entry so it names the new value, for example showing
				// "Normal" in brackets when the default is 40 and BUTTONSIZELIST was added.
				m_cmb.Items[0] = GetDefaultText();
				m_Filling = false;
			}
			get { return (m_Default); }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Value
		{
			set
			{
				// A value that is not in the list is ignored, and the current selection stays as
				// it was.
				int index = IndexOfValue(value);
				if (index >= 0)
				{
					m_Filling = true;
					m_cmb.SelectedIndex = index;
					m_Filling = false;
				}
			}
			// With no selection this returns int.MinValue, the same value as the default entry.
			get { return ((m_cmb.SelectedIndex < 0) ? int.MinValue : m_Values[m_cmb.SelectedIndex]); }
		}

		/// <summary>
		/// Obtains the current value, but takes into account AllowDefault... hence, when it's set to denote Default,
		/// this returns the default value stored for the control
		/// </summary>
		public int ValueDefaultResolved
		{
			get
			{
				int v = Value;
				// With the default entry selected and m_Default set to 60, this returns 60.
				return ((v == int.MinValue) ? m_Default : v);
			}
		}

		[DefaultValue(true)]
		public bool AllowDefault
		{
			set
			{
				if (AllowDefault == value)
					return;
				m_AllowDefault = value;
				if (DesignMode)
					return;
				m_Filling = true;
				if (!value)
				{
					// Entry 0 is assumed to be the default entry, so the two lists stay aligned.
					m_cmb.Items.RemoveAt(0);
					m_Values.RemoveAt(0);
				}
				else
				{
					m_cmb.Items.Insert(0, GetDefaultText());
					m_Values.Insert(0, int.MinValue);
				}
				m_Filling = false;
			}

			get { return (m_AllowDefault); }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), Browsable(true)]
		public override bool AutoSize
		{
			set { base.AutoSize = value; }
			get { return (base.AutoSize); }
		}

		public override Size GetPreferredSize(Size proposedSize)
		{
			if (m_cmb.Items.Count == 0)
				return (new Size(100, m_cmb.ItemHeight + 8));
			// While AllowDefault is on, the loop skips entry 0 and measures the other entries. The default label is covered
			// instead by adding the width of its text plus "()" on top of the widest entry.
			var width = 25;
			for (int i = m_AllowDefault ? 1 : 0; i < m_cmb.Items.Count; ++i)
				width = Math.Max(width, TextRenderer.MeasureText(((string)m_cmb.Items[i]), m_cmb.Font).Width);
			width += TextRenderer.MeasureText(Strings.Item("Config_Default") + "()", m_cmb.Font).Width;
			width += SystemInformation.VerticalScrollBarWidth;
			return (new Size(width, m_cmb.ItemHeight + 8));
		}

		public void AddItem(string textID, int value)
		{
			// Ampersands are removed from the looked-up text before it is shown.
			m_cmb.Items.Add(Strings.Item(textID).Replace("&", ""));
			m_Values.Add(value);
		}

		public void AddItems(System.Collections.Generic.IEnumerable<(string, int)> list)
		{
			foreach (var (text, value) in list)
				AddItem(text, value);
		}

		private int IndexOfValue(int value)
		{
			for (int i = 0; i <= (m_Values.Count - 1); ++i)
				if (m_Values[i] == value)
					return (i);
			return (-1);
		}

		private string NameOfValue(int value)
		{
			var index = IndexOfValue(value);
			if (index < 0)
				return ("?");
			// Entry 0 returns the plain default text rather than its own label, which avoids
			// nesting the brackets when the default label is rebuilt.
			if (index == 0)
				return (Strings.Item("Config_Default"));
			return (m_cmb.Items[index].ToString());
		}

		// requires Strings_With_Holes.Config_Default
		private string GetDefaultText()
		{
			// The callback is tried first. If it is missing or returns null, the entry's own text
			// is used, and a value not in the list shows "?".
			var str = NameForDefaultFunction?.Invoke(m_Default) ?? NameOfValue(m_Default);
			return (Strings.Item("Config_Default") + " (" + str + ")");
		}

		public event EventHandler UserChangedValue;

		private void m_cmb_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_Filling)
				return;
			UserChangedValue?.Invoke(this, EventArgs.Empty);
		}

		private void m_cmb_DropDownClosed(object sender, EventArgs e)
		{
			if (FindForm() is ConfigEdit.frmEditConfig frm)
				frm.InhibitPrompts = false;
		}

		private void m_cmb_DropDown(object sender, EventArgs e)
		{
			// Paired with the DropDownClosed handler, which clears the flag again.
			if (FindForm() is ConfigEdit.frmEditConfig frm)
				frm.InhibitPrompts = true;
		}

		/// <summary>
		/// Pass these lists to AddItems.
		/// </summary>
		internal static readonly IEnumerable<(string Text, int Value)> SIDESLIST = new[] {
			("Align_Left", 3), ("Align_Right", 4), ("Align_Top", 1), ("Align_Bottom", 2)
		};

		internal static readonly IEnumerable<(string Text, int Value)> BUTTONSIZELIST = new[] {
			("Config_Toolbar_Size_Normal", 40),
			("Config_Toolbar_Size_Larger", 60),
			("Config_Toolbar_Size_Huge", 80)
		};
	}
}
