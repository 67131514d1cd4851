using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// A list of items (each a text with an image), one below another, of which one is selected by clicking it
    /// </summary>
    [DefaultEvent(nameof(UserSelected))]
    public class SelectionPanel : Panel
    {
        private readonly List<Button> m_Items = new List<Button>();
        private int m_SelectedIndex = -1;

        /// <summary>Raised when the selection changes (whether by the user or the code)</summary>
        public event EventHandler SelectedIndexChanged;
        /// <summary>Raised when the user selects an item (after SelectedIndexChanged)</summary>
        public event EventHandler UserSelected;

        /// <summary>The least height of an item (it is also at least the height of its image)</summary>
        [DefaultValue(0)]
        public int MinimumItemHeight { get; set; }

        public void AddWithImage(string text, Image image)
        {
            int index = m_Items.Count;
            Button item = new Button
            {
                Text = text,
                Image = image,
                ImageAlign = ContentAlignment.MiddleLeft,
                TextAlign = ContentAlignment.MiddleLeft,
                TextImageRelation = TextImageRelation.ImageBeforeText,
                FlatStyle = FlatStyle.Flat,
                Dock = DockStyle.Top,
                Cursor = Cursors.Hand,
                Height = Math.Max(MinimumItemHeight, (image?.Height ?? 0) + 8),
                UseVisualStyleBackColor = false
            };
            item.FlatAppearance.BorderSize = 0;
            item.Click += (sender, e) =>
            {
                SelectedIndex = index;
                UserSelected?.Invoke(this, EventArgs.Empty);
            };
            m_Items.Add(item);
            Controls.Add(item);
            // docked controls are placed in reverse order, so this goes below those added before
            Controls.SetChildIndex(item, 0);
        }

        /// <summary>The index of the selected item; -1 if none</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public int SelectedIndex
        {
            get { return m_SelectedIndex; }
            set
            {
                if (value < -1 || value >= m_Items.Count)
                    value = -1;
                if (value == m_SelectedIndex)
                    return;
                m_SelectedIndex = value;
                for (int index = 0; index < m_Items.Count; index++)
                    m_Items[index].BackColor = index == value ? GUIUtilities.ORANGESELECT : BackColor;
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
