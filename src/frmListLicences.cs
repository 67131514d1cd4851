/*
 * Builds a dialog that lists licences from one text block, with one licence per CRLF-separated
 * line and five pipe-separated fields on each line. The constructor parses each line into an Info
 * record, sorts the records newest first, and adds one list row per record, storing the record in
 * the row's Tag. Clicking a column header re-sorts the rows through the shared m_Sort comparer.
 * Selecting a row enables Copy and Info, which read the selected row's licence text or its Tag.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;

namespace Splash
{
	public class frmListLicences : Form
	{
		private System.ComponentModel.Container components;
		private Button btnClose;
		private ListView lstLicences;
		private ColumnHeader ColumnHeader1;
		private ColumnHeader ColumnHeader2;
		private ColumnHeader ColumnHeader3;
		private ColumnHeader ColumnHeader4;
		private ColumnHeader ColumnHeader5;
		private ColumnHeader ColumnHeader6;
		private ColumnHeader ColumnHeader7;
		internal ColumnHeader ColumnHeader8;
		private Button btnCopy;
		private Button btnInfo;
		private ColumnHeader ColumnHeader9;

		[System.Diagnostics.DebuggerNonUserCode]
		protected override void Dispose(bool disposing)
		{
			try {
				if (disposing && components != null) {
					components.Dispose();
				}
			} finally {
				base.Dispose(disposing);
			}
		}

		[System.Diagnostics.DebuggerStepThrough]
		private void InitializeComponent()
		{
			lstLicences = new ListView();
			Load += frmListLicences_Load;
			lstLicences.ColumnClick += lstLicences_ColumnClick;
			lstLicences.DoubleClick += lstLicences_DoubleClick;
			lstLicences.SelectedIndexChanged += lstLicences_SelectedIndexChanged;
			ColumnHeader1 = new ColumnHeader();
			ColumnHeader2 = new ColumnHeader();
			ColumnHeader3 = new ColumnHeader();
			ColumnHeader4 = new ColumnHeader();
			ColumnHeader5 = new ColumnHeader();
			ColumnHeader6 = new ColumnHeader();
			ColumnHeader7 = new ColumnHeader();
			ColumnHeader8 = new ColumnHeader();
			btnClose = new Button();
			btnCopy = new Button();
			btnCopy.Click += btnCopy_Click;
			btnInfo = new Button();
			btnInfo.Click += btnInfo_Click;
			ColumnHeader9 = new ColumnHeader();
			SuspendLayout();
			// 
			// lstLicences
			// 
			lstLicences.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			lstLicences.Columns.AddRange(new ColumnHeader[] { ColumnHeader1, ColumnHeader2, ColumnHeader3, ColumnHeader4, ColumnHeader5, ColumnHeader6, ColumnHeader7, ColumnHeader8, ColumnHeader9 });
			lstLicences.FullRowSelect = true;
			lstLicences.HideSelection = false;
			lstLicences.Location = new System.Drawing.Point(8, 8);
			lstLicences.MultiSelect = false;
			lstLicences.Name = "lstLicences";
			lstLicences.ShowGroups = false;
			lstLicences.Size = new System.Drawing.Size(802, 454);
			lstLicences.Sorting = SortOrder.Ascending;
			lstLicences.TabIndex = 0;
			lstLicences.UseCompatibleStateImageBehavior = false;
			lstLicences.View = View.Details;
			// 
			// column headers
			// 
			ColumnHeader1.Text = "Name";
			ColumnHeader1.Width = 120;
			ColumnHeader2.Text = "Licence";
			ColumnHeader2.Width = 200;
			ColumnHeader3.Text = "Date";
			ColumnHeader4.Text = "Contact";
			ColumnHeader5.Text = "";
			ColumnHeader5.Width = 30;
			ColumnHeader6.Text = "Creator";
			ColumnHeader6.Width = 70;
			ColumnHeader7.Text = "Age";
			ColumnHeader8.Text = "Level";
			// 
			// btnClose
			// 
			btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnClose.DialogResult = DialogResult.OK;
			btnClose.Location = new System.Drawing.Point(690, 470);
			btnClose.Name = "btnClose";
			btnClose.Size = new System.Drawing.Size(120, 32);
			btnClose.TabIndex = 1;
			btnClose.Text = "Close";
			btnClose.UseVisualStyleBackColor = true;
			// 
			// btnCopy
			// 
			btnCopy.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			btnCopy.Enabled = false;
			btnCopy.Location = new System.Drawing.Point(16, 472);
			btnCopy.Name = "btnCopy";
			btnCopy.Size = new System.Drawing.Size(128, 32);
			btnCopy.TabIndex = 2;
			btnCopy.Text = "Copy";
			btnCopy.UseVisualStyleBackColor = true;
			// 
			// btnInfo
			// 
			btnInfo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			btnInfo.Enabled = false;
			btnInfo.Location = new System.Drawing.Point(152, 472);
			btnInfo.Name = "btnInfo";
			btnInfo.Size = new System.Drawing.Size(128, 32);
			btnInfo.TabIndex = 3;
			btnInfo.Text = "Info";
			btnInfo.UseVisualStyleBackColor = true;
			ColumnHeader9.Text = " ";
			// 
			// frmListLicences
			// 
			AcceptButton = btnClose;
			AutoScaleMode = AutoScaleMode.None;
			CancelButton = btnClose;
			ClientSize = new System.Drawing.Size(823, 509);
			Controls.Add(btnInfo);
			Controls.Add(btnCopy);
			Controls.Add(btnClose);
			Controls.Add(lstLicences);
			Font = new System.Drawing.Font("Microsoft Sans Serif", 10f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			Margin = new Padding(4);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "frmListLicences";
			ShowIcon = false;
			ShowInTaskbar = false;
			Text = "List of licences";
			ResumeLayout(false);
		}

		public frmListLicences(string list)
		{
			InitializeComponent();

			var infos = new List<Info>();
			// RemoveEmptyEntries skips blank lines, but a line with fewer than five fields throws
			// at parts[4].
			foreach (var line in list.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)) {
				var parts = line.Split('|');
				var licence = new Licence(parts[0], false);
				// The second field must be a Windows file time as a base-10 long, or long.Parse
				// throws.
				infos.Add(new Info() {
					Licence = licence,
					Name = licence.Name,
					Created = DateTime.FromFileTimeUtc(long.Parse(parts[1])),
					Contact = parts[2],
					Language = parts[3],
					Creator = parts[4]
				});
			}
			// The records are ordered by Info.CompareTo, so the newest creation date comes first
			// before any rows are added.
			infos.Sort();

			foreach (var info in infos) {
				// The sub-items are added in column order: name, licence text, date, contact,
				// version under the blank header, creator, age, level, and the licence error
				// message under the " " header.
				var item = lstLicences.Items.Add(info.Name);
				item.SubItems.Add(info.Licence.GetText(false));
				item.SubItems.Add(info.Created.ToLongDateString());
				item.SubItems.Add(info.Contact);
				item.SubItems.Add(info.Licence.Data.Version.ToString());
				item.SubItems.Add(info.Creator);
				item.SubItems.Add(LicenceBlock.AgeString(info.Licence.Data.Product));
				item.SubItems.Add(info.Licence.Data.Level.ToString());
				item.SubItems.Add(info.Licence.ErrorMessage);
				item.Tag = info;
			}
			// m_Sort starts with column 0 and SortOrder.None, where Compare returns 0 for every
			// pair, so no column ordering applies until a header is clicked.
			lstLicences.ListViewItemSorter = m_Sort;
		}

		private class Info: IComparable<Info>
		{
			public Licence Licence;
			public string Name;
			public DateTime Created;
			public string Contact;
			public string Language;
			public string Creator;

			public int CompareTo(Info other)
			{
				// The negation reverses the date order, so a record created in 2020 compares less
				// than one from 2019 and is listed above it.
				return -Created.CompareTo(other.Created);
			}
		}


		public void frmListLicences_Load(object sender, EventArgs e)
		{
			Strings.Translate(this, null);
			GUIUtilities.UIFixes(this);
		}


		private readonly ListViewColumnSorter m_Sort = new ListViewColumnSorter();
		public class ListViewColumnSorter: System.Collections.IComparer
		{
			public int SortColumn;
			public SortOrder SortOrder;
			public System.Collections.CaseInsensitiveComparer ObjectCompare;

			public ListViewColumnSorter()
			{
				SortColumn = 0;
				SortOrder = SortOrder.None;
				ObjectCompare = new System.Collections.CaseInsensitiveComparer();
			}

			public int Compare(object x, object y)
			{
				var a = (ListViewItem)x;
				var b = (ListViewItem)y;
				// The displayed cell texts are compared case-insensitively as strings, so numbers
				// and dates sort by their text: "10" comes before "9".
				var compareResult = ObjectCompare.Compare(a.SubItems[SortColumn].Text, b.SubItems[SortColumn].Text);
				if (SortOrder == SortOrder.Ascending) {
					return compareResult;
				} else if (SortOrder == SortOrder.Descending) {
					return (-compareResult);
				} else {
					return 0;
				}
			}
		}

		public void lstLicences_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Clicking the sorted column again toggles the direction. From the initial None state,
			// a first click on column 0 sets Ascending, because None is not Ascending.
			if (e.Column == m_Sort.SortColumn) {
				m_Sort.SortOrder = m_Sort.SortOrder == SortOrder.Ascending ?
					SortOrder.Descending : SortOrder.Ascending ;
			} else {
				m_Sort.SortColumn = e.Column;
				m_Sort.SortOrder = SortOrder.Ascending;
			}
			lstLicences.Sort();
		}

		public void lstLicences_DoubleClick(object sender, EventArgs e)
		{
			btnInfo_Click(sender, e);
		}

		public void lstLicences_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Both buttons depend on a selection, so their handlers can read SelectedItems[0].
			btnCopy.Enabled = lstLicences.SelectedIndices.Count > 0;
			btnInfo.Enabled = lstLicences.SelectedIndices.Count > 0;
		}

		public void btnCopy_Click(object sender, EventArgs e)
		{
			// Column 1 holds the licence text, which is wrapped in "##" markers on the clipboard.
			Clipboard.SetText("##" + lstLicences.SelectedItems[0].SubItems[1].Text + "##");
		}

		public void btnInfo_Click(object sender, EventArgs e)
		{
			// The double-click path reaches this handler directly, so it checks the selection
			// itself rather than relying on the button being enabled.
			if (lstLicences.SelectedIndices.Count == 0) {
				return;
			}

			var info = (Info)lstLicences.SelectedItems[0].Tag;
			var licence = info.Licence;
			var txt = new StringBuilder();
			txt.Append("Product: ").AppendLine(licence.Data.Product.ToString());
			txt.Append("Inclusive images: ").AppendLine(licence.Data.FeatureFlag(LicenceBlock.FeatureFlags.Inclusive).ToString());
			txt.Append("Expires: ");
			if (licence.Data.Expires) {
				txt.AppendLine(licence.Data.ExpiryDate.ToShortDateString());
			} else {
				txt.AppendLine("no");
			}

			MessageBox.Show(txt.ToString());
		}

	}
}
