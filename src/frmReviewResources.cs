/*
 * Finds document files under a folder tree, loads each one into memory and lists them in a details
 * ListView in which every row holds every column's cell. A group of radio buttons sets m_Section,
 * and SetColumnWidths then gives nonzero width only to that section's columns. The constructor
 * scans the folder, makes sure activities are loaded, and only then fills the list. m_Documents is
 * shared by the list, the delta tool, the text export and the save on closing. Applying a delta to
 * all documents sets m_Changed, and closing the form then offers to write every loaded document
 * back to its file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Splash
{
    public class frmReviewResources : System.Windows.Forms.Form
    {

        // Form overrides dispose to clean up the component list.
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                // Runs in finally so the base form is disposed even if disposing the component
                // list throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Builds the layout as a 5-row, 2-column table whose second row, the list, takes all spare
        /// height. Every radio button's Click goes to rdoPath_Clicked. The order of columns in
        /// AddRange sets the subitem index each column shows, so FillDisplay must add cells in that
        /// same order. DisplayIndex only changes the order in which columns appear on screen.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            chkConfigAll = new System.Windows.Forms.CheckBox();
            this.FormClosing += frmReviewResources_FormClosing;
            this.Load += frmReviewResources_Load;
            btnClose = new System.Windows.Forms.Button();
            btnClose.Click += btnClose_Click;
            rdoPath = new System.Windows.Forms.RadioButton();
            rdoPath.Click += rdoPath_Clicked;
            rdoTools = new System.Windows.Forms.RadioButton();
            rdoTools.Click += rdoPath_Clicked;
            rdoScreen = new System.Windows.Forms.RadioButton();
            rdoScreen.Click += rdoPath_Clicked;
            rdoProtection = new System.Windows.Forms.RadioButton();
            rdoProtection.Click += rdoPath_Clicked;
            rdoInfo = new System.Windows.Forms.RadioButton();
            rdoInfo.Click += rdoPath_Clicked;
            rdoContent = new System.Windows.Forms.RadioButton();
            rdoContent.Click += rdoPath_Clicked;
            lstMain = new System.Windows.Forms.ListView();
            lstMain.DoubleClick += lstMain_DoubleClick;
            lstMain.Resize += lstMain_Resize;
            colName = new System.Windows.Forms.ColumnHeader();
            colPath = new System.Windows.Forms.ColumnHeader();
            colModDate = new System.Windows.Forms.ColumnHeader();
            colCreateDate = new System.Windows.Forms.ColumnHeader();
            colTools = new System.Windows.Forms.ColumnHeader();
            colCustomTools = new System.Windows.Forms.ColumnHeader();
            colToolsOnly = new System.Windows.Forms.ColumnHeader();
            colScreen = new System.Windows.Forms.ColumnHeader();
            colScreenOnly = new System.Windows.Forms.ColumnHeader();
            colPages = new System.Windows.Forms.ColumnHeader();
            colPageSize = new System.Windows.Forms.ColumnHeader();
            colZoom = new System.Windows.Forms.ColumnHeader();
            colGrid = new System.Windows.Forms.ColumnHeader();
            colActivity = new System.Windows.Forms.ColumnHeader();
            colProtected = new System.Windows.Forms.ColumnHeader();
            colPassword = new System.Windows.Forms.ColumnHeader();
            colTyped = new System.Windows.Forms.ColumnHeader();
            colRestricted = new System.Windows.Forms.ColumnHeader();
            colAge = new System.Windows.Forms.ColumnHeader();
            colKeywords = new System.Windows.Forms.ColumnHeader();
            colSubject = new System.Windows.Forms.ColumnHeader();
            colFlags = new System.Windows.Forms.ColumnHeader();
            lnkEdit = new System.Windows.Forms.LinkLabel();
            lnkEdit.LinkClicked += lnkEdit_LinkClicked;
            Label3 = new System.Windows.Forms.Label();
            btnApplyDelta = new System.Windows.Forms.Button();
            btnApplyDelta.Click += btnApplyDelta_Click;
            dlgOpen = new System.Windows.Forms.OpenFileDialog();
            FlowLayoutPanel1 = new FlowLayoutPanel();
            lnkExportText = new LinkLabel();
            lnkExportText.LinkClicked += lnkExportText_LinkClicked;
            dlgSave = new SaveFileDialog();
            TableLayoutPanel TableLayoutPanel1 = new TableLayoutPanel();
            FlowLayoutPanel pnlDisplay = new FlowLayoutPanel();
            Label Label1 = new Label();
            Label Label2 = new Label();
            TableLayoutPanel1.SuspendLayout();
            pnlDisplay.SuspendLayout();
            FlowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // TableLayoutPanel1
            // 
            TableLayoutPanel1.ColumnCount = 2;
            TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100.0f));
            TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            TableLayoutPanel1.Controls.Add(chkConfigAll, 1, 3);
            TableLayoutPanel1.Controls.Add(btnClose, 1, 4);
            TableLayoutPanel1.Controls.Add(pnlDisplay, 0, 0);
            TableLayoutPanel1.Controls.Add(lstMain, 0, 1);
            TableLayoutPanel1.Controls.Add(Label2, 0, 4);
            TableLayoutPanel1.Controls.Add(Label3, 0, 2);
            TableLayoutPanel1.Controls.Add(btnApplyDelta, 1, 2);
            TableLayoutPanel1.Controls.Add(FlowLayoutPanel1, 0, 3);
            TableLayoutPanel1.Dock = DockStyle.Fill;
            TableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            TableLayoutPanel1.Name = "TableLayoutPanel1";
            TableLayoutPanel1.RowCount = 5;
            TableLayoutPanel1.RowStyles.Add(new RowStyle());
            TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100.0f));
            TableLayoutPanel1.RowStyles.Add(new RowStyle());
            TableLayoutPanel1.RowStyles.Add(new RowStyle());
            TableLayoutPanel1.RowStyles.Add(new RowStyle());
            TableLayoutPanel1.Size = new System.Drawing.Size(821, 510);
            TableLayoutPanel1.TabIndex = 0;
            // 
            // chkConfigAll
            // 
            chkConfigAll.AutoSize = true;
            chkConfigAll.Location = new System.Drawing.Point(709, 457);
            chkConfigAll.Name = "chkConfigAll";
            chkConfigAll.Size = new System.Drawing.Size(107, 21);
            chkConfigAll.TabIndex = 8;
            chkConfigAll.Text = "...apply to all";
            chkConfigAll.UseVisualStyleBackColor = true;
            // 
            // btnClose
            // 
            btnClose.Location = new System.Drawing.Point(709, 484);
            btnClose.Name = "btnClose";
            btnClose.Size = new System.Drawing.Size(75, 23);
            btnClose.TabIndex = 0;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            // 
            // pnlDisplay
            // 
            pnlDisplay.AutoSize = true;
            pnlDisplay.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            TableLayoutPanel1.SetColumnSpan(pnlDisplay, 2);
            pnlDisplay.Controls.Add(Label1);
            pnlDisplay.Controls.Add(rdoPath);
            pnlDisplay.Controls.Add(rdoTools);
            pnlDisplay.Controls.Add(rdoScreen);
            pnlDisplay.Controls.Add(rdoProtection);
            pnlDisplay.Controls.Add(rdoInfo);
            pnlDisplay.Controls.Add(rdoContent);
            pnlDisplay.Dock = DockStyle.Fill;
            pnlDisplay.Location = new System.Drawing.Point(3, 3);
            pnlDisplay.Name = "pnlDisplay";
            pnlDisplay.Size = new System.Drawing.Size(815, 27);
            pnlDisplay.TabIndex = 1;
            // 
            // Label1
            // 
            Label1.Anchor = AnchorStyles.Left;
            Label1.AutoSize = true;
            Label1.Location = new System.Drawing.Point(3, 5);
            Label1.Name = "Label1";
            Label1.Size = new System.Drawing.Size(58, 17);
            Label1.TabIndex = 0;
            Label1.Text = "Display:";
            Label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // rdoPath
            // 
            rdoPath.AutoSize = true;
            rdoPath.Location = new System.Drawing.Point(67, 3);
            rdoPath.Name = "rdoPath";
            rdoPath.Size = new System.Drawing.Size(88, 21);
            rdoPath.TabIndex = 1;
            rdoPath.Text = "File folder";
            rdoPath.UseVisualStyleBackColor = true;
            // 
            // rdoTools
            // 
            rdoTools.AutoSize = true;
            rdoTools.Location = new System.Drawing.Point(161, 3);
            rdoTools.Name = "rdoTools";
            rdoTools.Size = new System.Drawing.Size(61, 21);
            rdoTools.TabIndex = 2;
            rdoTools.Text = "Tools";
            rdoTools.UseVisualStyleBackColor = true;
            // 
            // rdoScreen
            // 
            rdoScreen.AutoSize = true;
            rdoScreen.Location = new System.Drawing.Point(228, 3);
            rdoScreen.Name = "rdoScreen";
            rdoScreen.Size = new System.Drawing.Size(111, 21);
            rdoScreen.TabIndex = 5;
            rdoScreen.TabStop = true;
            rdoScreen.Text = "Screen areas";
            rdoScreen.UseVisualStyleBackColor = true;
            // 
            // rdoProtection
            // 
            rdoProtection.AutoSize = true;
            rdoProtection.Location = new System.Drawing.Point(345, 3);
            rdoProtection.Name = "rdoProtection";
            rdoProtection.Size = new System.Drawing.Size(90, 21);
            rdoProtection.TabIndex = 3;
            rdoProtection.Text = "Protection";
            rdoProtection.UseVisualStyleBackColor = true;
            // 
            // rdoInfo
            // 
            rdoInfo.AutoSize = true;
            rdoInfo.Checked = true;
            rdoInfo.Location = new System.Drawing.Point(441, 3);
            rdoInfo.Name = "rdoInfo";
            rdoInfo.Size = new System.Drawing.Size(98, 21);
            rdoInfo.TabIndex = 4;
            rdoInfo.TabStop = true;
            rdoInfo.Text = "Search Info";
            rdoInfo.UseVisualStyleBackColor = true;
            // 
            // rdoContent
            // 
            rdoContent.AutoSize = true;
            rdoContent.Location = new System.Drawing.Point(545, 3);
            rdoContent.Name = "rdoContent";
            rdoContent.Size = new System.Drawing.Size(75, 21);
            rdoContent.TabIndex = 6;
            rdoContent.TabStop = true;
            rdoContent.Text = "Content";
            rdoContent.UseVisualStyleBackColor = true;
            // 
            // lstMain
            // 
            lstMain.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { colName, colPath, colModDate, colCreateDate, colTools, colCustomTools, colToolsOnly, colScreen, colScreenOnly, colPages, colPageSize, colZoom, colGrid, colActivity, colProtected, colPassword, colTyped, colRestricted, colAge, colKeywords, colSubject, colFlags });
            TableLayoutPanel1.SetColumnSpan(lstMain, 2);
            lstMain.Dock = DockStyle.Fill;
            lstMain.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lstMain.FullRowSelect = true;
            lstMain.HideSelection = false;
            lstMain.Location = new System.Drawing.Point(3, 36);
            lstMain.MultiSelect = false;
            lstMain.Name = "lstMain";
            lstMain.ShowGroups = false;
            lstMain.Size = new System.Drawing.Size(815, 382);
            lstMain.Sorting = System.Windows.Forms.SortOrder.Ascending;
            lstMain.TabIndex = 2;
            lstMain.UseCompatibleStateImageBehavior = false;
            lstMain.View = System.Windows.Forms.View.Details;
            // 
            // colName
            // 
            colName.Text = "Name";
            colName.Width = 200;
            // 
            // colPath
            // 
            colPath.Text = "Location";
            // 
            // colModDate
            // 
            colModDate.DisplayIndex = 18;
            colModDate.Text = "Modified";
            // 
            // colCreateDate
            // 
            colCreateDate.DisplayIndex = 19;
            colCreateDate.Text = "Created";
            // 
            // colTools
            // 
            colTools.DisplayIndex = 2;
            colTools.Text = "Tools";
            // 
            // colCustomTools
            // 
            colCustomTools.DisplayIndex = 21;
            colCustomTools.Text = "Custom";
            // 
            // colToolsOnly
            // 
            colToolsOnly.DisplayIndex = 3;
            colToolsOnly.Text = "Only";
            // 
            // colScreen
            // 
            colScreen.DisplayIndex = 4;
            colScreen.Text = "Screen areas";
            // 
            // colScreenOnly
            // 
            colScreenOnly.DisplayIndex = 5;
            colScreenOnly.Text = "Only";
            // 
            // colPages
            // 
            colPages.DisplayIndex = 6;
            colPages.Text = "Pages";
            // 
            // colPageSize
            // 
            colPageSize.DisplayIndex = 7;
            colPageSize.Text = "Size";
            // 
            // colZoom
            // 
            colZoom.DisplayIndex = 8;
            colZoom.Text = "Zoom";
            // 
            // colGrid
            // 
            colGrid.DisplayIndex = 9;
            colGrid.Text = "Grid snap";
            // 
            // colActivity
            // 
            colActivity.DisplayIndex = 20;
            colActivity.Text = "Activity";
            // 
            // colProtected
            // 
            colProtected.DisplayIndex = 10;
            colProtected.Text = "Prot.";
            colProtected.TextAlign = HorizontalAlignment.Center;
            // 
            // colPassword
            // 
            colPassword.DisplayIndex = 11;
            colPassword.Text = "P/W";
            colPassword.TextAlign = HorizontalAlignment.Center;
            // 
            // colTyped
            // 
            colTyped.DisplayIndex = 12;
            colTyped.Text = "Typed";
            colTyped.TextAlign = HorizontalAlignment.Center;
            // 
            // colRestricted
            // 
            colRestricted.DisplayIndex = 13;
            colRestricted.Text = "Rest. where user creates";
            colRestricted.TextAlign = HorizontalAlignment.Center;
            // 
            // colAge
            // 
            colAge.DisplayIndex = 14;
            colAge.Text = "Ages";
            // 
            // colKeywords
            // 
            colKeywords.DisplayIndex = 15;
            colKeywords.Text = "Keywords";
            // 
            // colSubject
            // 
            colSubject.DisplayIndex = 16;
            colSubject.Text = "Subject";
            // 
            // colFlags
            // 
            colFlags.DisplayIndex = 17;
            colFlags.Text = "Flags";
            // 
            // lnkEdit
            // 
            lnkEdit.Anchor = AnchorStyles.Left;
            lnkEdit.AutoSize = true;
            lnkEdit.Location = new System.Drawing.Point(3, 0);
            lnkEdit.Name = "lnkEdit";
            lnkEdit.Size = new System.Drawing.Size(120, 17);
            lnkEdit.TabIndex = 3;
            lnkEdit.TabStop = true;
            lnkEdit.Text = "Open file in editor";
            // 
            // Label2
            // 
            Label2.Anchor = AnchorStyles.Left;
            Label2.AutoSize = true;
            Label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            Label2.Location = new System.Drawing.Point(3, 489);
            Label2.Name = "Label2";
            Label2.Size = new System.Drawing.Size(456, 13);
            Label2.TabIndex = 4;
            Label2.Text = "Note: if file is edited, changes will not be reflected here until this screen is closed and re-opened";
            // 
            // Label3
            // 
            Label3.AutoSize = true;
            Label3.Dock = DockStyle.Fill;
            Label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            Label3.Location = new System.Drawing.Point(3, 421);
            Label3.Name = "Label3";
            Label3.Size = new System.Drawing.Size(700, 33);
            Label3.TabIndex = 5;
            Label3.Text = "Double click any line to see preview image for document.  If any line has a red background indicates accessibility settings set within the document";
            // 
            // btnApplyDelta
            // 
            btnApplyDelta.AutoSize = true;
            btnApplyDelta.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            btnApplyDelta.Dock = DockStyle.Fill;
            btnApplyDelta.Enabled = true;
            btnApplyDelta.Location = new System.Drawing.Point(709, 424);
            btnApplyDelta.Name = "btnApplyDelta";
            btnApplyDelta.Size = new System.Drawing.Size(109, 27);
            btnApplyDelta.TabIndex = 6;
            btnApplyDelta.Text = "Change config";
            btnApplyDelta.UseVisualStyleBackColor = true;
            // 
            // dlgOpen
            // 
            dlgOpen.Filter = "Configuration difference file(*.delta)|*.delta";
            // 
            // FlowLayoutPanel1
            // 
            FlowLayoutPanel1.Controls.Add(lnkEdit);
            FlowLayoutPanel1.Controls.Add(lnkExportText);
            FlowLayoutPanel1.Dock = DockStyle.Fill;
            FlowLayoutPanel1.Location = new System.Drawing.Point(0, 454);
            FlowLayoutPanel1.Margin = new Padding(0);
            FlowLayoutPanel1.Name = "FlowLayoutPanel1";
            FlowLayoutPanel1.Size = new System.Drawing.Size(706, 27);
            FlowLayoutPanel1.TabIndex = 9;
            // 
            // lnkExportText
            // 
            lnkExportText.AutoSize = true;
            lnkExportText.Location = new System.Drawing.Point(129, 0);
            lnkExportText.Name = "lnkExportText";
            lnkExportText.Size = new System.Drawing.Size(84, 17);
            lnkExportText.TabIndex = 4;
            lnkExportText.TabStop = true;
            lnkExportText.Text = "Save all text";
            // 
            // dlgSave
            // 
            dlgSave.Filter = "*.txt|*.txt";
            // 
            // frmReviewResources
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(821, 510);
            this.Controls.Add(TableLayoutPanel1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.Margin = new Padding(4);
            this.MinimumSize = new System.Drawing.Size(600, 400);
            this.Name = "frmReviewResources";
            this.ShowIcon = false;
            this.Text = "Review resources";
            TableLayoutPanel1.ResumeLayout(false);
            TableLayoutPanel1.PerformLayout();
            pnlDisplay.ResumeLayout(false);
            pnlDisplay.PerformLayout();
            FlowLayoutPanel1.ResumeLayout(false);
            FlowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
        private System.ComponentModel.Container components;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.ListView lstMain;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.ColumnHeader colPath;
        private System.Windows.Forms.ColumnHeader colTools;
        private System.Windows.Forms.ColumnHeader colProtected;
        private System.Windows.Forms.ColumnHeader colPassword;
        private System.Windows.Forms.ColumnHeader colTyped;
        private System.Windows.Forms.ColumnHeader colRestricted;
        private System.Windows.Forms.ColumnHeader colAge;
        private System.Windows.Forms.ColumnHeader colKeywords;
        private System.Windows.Forms.ColumnHeader colSubject;
        private System.Windows.Forms.ColumnHeader colFlags;
        private System.Windows.Forms.ColumnHeader colPages;
        private System.Windows.Forms.RadioButton rdoPath;
        private System.Windows.Forms.RadioButton rdoTools;
        private System.Windows.Forms.RadioButton rdoProtection;
        private System.Windows.Forms.RadioButton rdoInfo;
        private System.Windows.Forms.ColumnHeader colPageSize;
        private System.Windows.Forms.ColumnHeader colToolsOnly;
        private System.Windows.Forms.RadioButton rdoScreen;
        private System.Windows.Forms.ColumnHeader colScreenOnly;
        private System.Windows.Forms.ColumnHeader colScreen;
        private System.Windows.Forms.ColumnHeader colZoom;
        private System.Windows.Forms.LinkLabel lnkEdit;
        private System.Windows.Forms.Label Label3;
        private System.Windows.Forms.Button btnApplyDelta;
        private System.Windows.Forms.OpenFileDialog dlgOpen;
        private System.Windows.Forms.ColumnHeader colGrid;
        private System.Windows.Forms.RadioButton rdoContent;
        private System.Windows.Forms.ColumnHeader colModDate;
        private System.Windows.Forms.ColumnHeader colCreateDate;
        private System.Windows.Forms.ColumnHeader colActivity;
        private System.Windows.Forms.ColumnHeader colCustomTools;
        private System.Windows.Forms.CheckBox chkConfigAll;
        private System.Windows.Forms.FlowLayoutPanel FlowLayoutPanel1;
        private System.Windows.Forms.LinkLabel lnkExportText;
        private System.Windows.Forms.SaveFileDialog dlgSave;

        /// <summary>
        /// Sentinel values of the Default_Zoom setting. Any other value is read as a percentage.
        /// </summary>
        private const float ZoomSettingFitPage = -100f;
        private const float ZoomSettingFitWidth = -200f;

        /// <summary>
        /// Every document found by ScanFolder, loaded once. Each list row's Tag points at one of
        /// these same objects.
        /// </summary>
        private List<Document> m_Documents = new List<Document>();
        /// <summary>
        /// Set only by the apply-to-all path of btnApplyDelta_Click. It is what makes FormClosing
        /// offer to save.
        /// </summary>
        private bool m_Changed = false;
        /// <summary>
        /// Starts as Info, which matches rdoInfo being checked in the designer.
        /// </summary>
        private Sections m_Section = Sections.Info;
        /// <summary>
        /// Makes sure the missing-activity warning appears at most once, however many documents
        /// lack their activity.
        /// </summary>
        private bool m_ActivityWarningGiven = false;

        /// <summary>
        /// The controls must exist before FillDisplay adds rows. Activities are loaded before
        /// filling because FillDisplay checks that each activity exists and reads its text. The
        /// root folder starts with an empty age.
        /// </summary>
        public frmReviewResources(string folder)
        {
            InitializeComponent();
            ScanFolder(folder, "");
            Activities.EnsureAllActivitiesLoaded();
            FillDisplay();
        }

        /// <summary>
        /// Writes each document with a fresh first-page thumbnail. A failure on one file is caught
        /// and its name recorded so the rest are still saved. All failures are then reported in one
        /// message, and the form closes either way.
        /// </summary>
        public void frmReviewResources_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_Changed && PlatformUtilities.QuestionBox("Save changes to all documents?", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                Cursor = Cursors.WaitCursor;
                var failedSaves = new System.Text.StringBuilder();

                foreach (var doc in m_Documents)
                {
                    try
                    {
                        var thumb = doc.Page(0).GenerateThumbnail2(Page.FILEDOCUMENTTHUMBNAILSIZE, doc.ApproxUnitScale, 96);
                        // The using block closes the file even if Write throws, and that exception
                        // then lands in the catch below.
                        using (var writer = new DataWriter(doc.Filename, FileMarkers.Document, doc.GetMinVersionToWrite(), thumb, -1f))
                            writer.Write(doc);
                    }
                    catch (Exception)
                    {
                        failedSaves.Append(doc.Filename).Append("\r\n");
                    }

                }

                Cursor = Cursors.Default;

                if (failedSaves.Length > 0) System.Windows.Forms.MessageBox.Show("Saving one or more files failed: \r\n" + failedSaves.ToString());

            }
        }

        public void frmReviewResources_Load(object sender, EventArgs e)
        {
            Strings.Translate(this);
            GUIUtilities.UIFixes(this);
        }

        /// <summary>
        /// Recurses depth-first, handling files before subfolders. A subfolder named "age ..." sets
        /// the age for itself and everything below it until a deeper "age " folder overrides it.
        /// For example, "AGE 5-7" matches through ToLower, and Substring(4) on the original name
        /// gives "5-7". Documents that already have an AgeRange keep it. Exceptions from reading
        /// folders or loading files are not caught here.
        /// </summary>
        private void ScanFolder(string folder, string age)
        {

            foreach (string file in System.IO.Directory.GetFiles(folder))
            {
                var extn = Path.GetExtension(file).ToLower();
                // The extension is lowercased first, so ".SPLASH" also matches.
                if (extn == ".splash" | extn == ".splat")
                {
                    var doc = Document.FromFile(file);

                    if (string.IsNullOrEmpty(doc.Info.AgeRange)) doc.Info.AgeRange = age;
                    m_Documents.Add(doc);
                }

            }

            foreach (var dir in System.IO.Directory.GetDirectories(folder))
            {
                var d = Path.GetFileName(dir);
                ScanFolder(dir, d.ToLower().StartsWith("age ") ? d.Substring(4) : age);
            }
        }

        /// <summary>
        /// Rebuilds every row from m_Documents. Each row gets all 22 cells in column order, and
        /// SetColumnWidths hides the ones not in view.
        /// </summary>
        private void FillDisplay()
        {
            lstMain.Items.Clear();
            foreach (var doc in m_Documents)
            {
                var line = new ListViewItem(Path.GetFileNameWithoutExtension(doc.Filename));
                line.SubItems.Add(Path.GetDirectoryName(doc.Filename));
                line.SubItems.Add(System.IO.File.GetLastWriteTime(doc.Filename).ToShortDateString());
                line.SubItems.Add(System.IO.File.GetCreationTime(doc.Filename).ToShortDateString());

                var tools = "";

                // The effective settings for this document are built from the system config and
                // the user config, with the document's own settings added with priority further
                // down.
                var cfg = new AppliedConfig();
                cfg.AddConfigAtEnd(Config.SystemConfig);
                cfg.AddConfigWithPriority(Config.UserUser);

                var actID = doc.ActivityID;
                // The row is still added. Only the first missing activity ID is named in the
                // warning.
                if (!actID.Equals(System.Guid.Empty) && !Activities.Exists(actID, true))
                {
                    if (!m_ActivityWarningGiven) PlatformUtilities.Message("WARNING: one or more documents cannot be displayed correctly because the activity for it is missing from this machine.  (First missing activity = " + actID.ToString() + ")");
                    m_ActivityWarningGiven = true;
                }


                // Five placeholder cells keep the later cells under the right columns when the
                // document has no settings of its own.
                if (doc.UserSettings == null)
                {
                    line.SubItems.Add("(Default)");
                    line.SubItems.Add("");
                    line.SubItems.Add("--");
                    line.SubItems.Add("(Default)");
                    line.SubItems.Add("--");
                }
                else
                {
                    // A Tomato background marks any of these four accessibility keys being
                    // present, as Label3 explains to the user.
                    if (doc.UserSettings.HasValue("Access_Method")           // can be defined or not defined
                    || doc.UserSettings.HasValue("Separate_Cursors")         // can be defined or not defined
                    || doc.UserSettings.HasValue("Display_Jumps")            // can be defined or not defined
                    || doc.UserSettings.HasValue("Shapes_Menu"))             // can be defined or not defined
                    {
                        line.BackColor = System.Drawing.Color.Tomato;
                    }

                    cfg.AddConfigWithPriority(doc.UserSettings);

                    // Lists at most the first four enabled user shapes. For example, with 7
                    // enabled, four names are built and then replaced by "[7]".
                    int shapeCount = 0;
                    foreach (Shape.Shapes sh in Shape.UserShapes)
                    {
                        if (cfg.ShapeEnabled(sh))
                        {
                            shapeCount += 1;
                            if (shapeCount < 5) tools += Strings.Item("Shape_" + sh.ToString()) + "; ";
                        }
                    }
                    if (shapeCount >= 5) tools = "[" + shapeCount + "]";
                    // && binds tighter than ||. Tools are hidden when Show_Tools is false, or when
                    // Show_DefaultOff is true and ReadBooleanEx of Show_Tools is false.
                    if (!(doc.UserSettings.ReadBoolean("Show_Tools") ?? true) || (doc.UserSettings.ReadBoolean("Show_DefaultOff") ?? false) && !doc.UserSettings.ReadBooleanEx("Show_Tools")) tools = "[Hidden]";

                    line.SubItems.Add(tools);
                    var cfgsToShowSystem = doc.BothSettings;
                    // Joins the palette shape names with "; ". It gives an empty string when
                    // BothSettings is null.
                    line.SubItems.Add(cfgsToShowSystem?.PaletteShapes.Aggregate("", (T, objPS) => T + objPS.Name + "; ") ?? "");

                    AddBooleanColumn(line, doc.UserSettings.ReadBooleanEx("Shapes_DefaultOff"));


                    tools = "";
                    // Toolbar parts count as shown by default unless the merged config turns the
                    // default off.
                    var defaultOn = !cfg.ReadBoolean("Show_DefaultOff", false);

                    // Builds a summary of the screen areas, for example "Tools; TB+User+Snap;
                    // Pages; ".
                    if (cfg.ShowAreaSimple("Show_Tools")) tools += "Tools; ";
                    if (cfg.ShowAreaSimple("Show_Toolbar"))
                    {
                        tools += "TB";
                        if (cfg.ReadBoolean("Show_ToolbarUser", defaultOn)) tools += "+User";
                        if (cfg.ReadBoolean("Show_ToolbarSnap", defaultOn)) tools += "+Snap";
                        if (cfg.ReadBoolean("Show_ToolbarVerbs", defaultOn)) tools += "+Btns";
                        tools += "; ";
                    }

                    // The page list is only counted when protection is off or the document has
                    // more than one page.
                    if (doc.ProtectionMode == Document.ProtectionModes.Disabled || doc.Count > 1) if (cfg.ShowAreaSimple("Show_PageList")) tools += "Pages; ";
                    if (cfg.ShowAreaSimple("Show_InfoMeasurement")) tools += "Info line; ";
                    if (cfg.ShowAreaSimple("Show_Prompts")) tools += "Prompts; ";
                    if (cfg.ShowAreaSimple(Config.ShowPaletteKey(Parameters.LineColour))) tools += "LineClr; ";
                    if (cfg.ShowAreaSimple(Config.ShowPaletteKey(Parameters.LinePattern))) tools += "LineStyle; ";
                    if (cfg.ShowAreaSimple(Config.ShowPaletteKey(Parameters.FillColour))) tools += "FillClr; ";
                    if (cfg.ShowAreaSimple(Config.ShowPaletteKey(Parameters.FillPattern))) tools += "FillPtrn; ";
                    if (cfg.ShowAreaSimple(Config.ShowPaletteKey(Parameters.MarkerType))) tools += "Markers; ";
                    if (cfg.ShowAreaSimple(Config.ShowPaletteKey(Parameters.FontSize))) tools += "Font; ";
                    if (cfg.ShowAreaSimple(Config.ShowPaletteKey(Parameters.NumberStart))) tools += "Number; ";
                    // A summary longer than 60 characters is replaced by a marker so the cell
                    // stays readable.
                    if (tools.Length > 60) tools = "[Various]";

                    line.SubItems.Add(tools);

                    AddBooleanColumn(line, doc.UserSettings.ReadBooleanEx("Show_DefaultOff"));
                }

                line.SubItems.Add(doc.Count.ToString());
                line.SubItems.Add(doc.Page(0).SizeName);
                // A stored zoom of 150 is divided by 100 and formatted with "0%" to give "150%".
                // The two sentinels show as words instead.
                if (doc.BothSettings == null || !doc.BothSettings.HasValue("Default_Zoom")) { line.SubItems.Add(""); }
                else if (doc.BothSettings.ReadSingle("Default_Zoom") == ZoomSettingFitPage) { line.SubItems.Add("Fit"); }
                else if (doc.BothSettings.ReadSingle("Default_Zoom") == ZoomSettingFitWidth) { line.SubItems.Add("Fit width"); }
                else { line.SubItems.Add((doc.BothSettings.ReadSingle("Default_Zoom") / 100f).ToString("0%")); }

                line.SubItems.Add(doc.SnapMode.ToString());

                // An empty activity ID gives a blank cell rather than a lookup.
                if (doc.ActivityID.Equals(Guid.Empty)) line.SubItems.Add("");
                else
                {
                    var activityDoc = Activities.GetActivitySettings(doc.ActivityID);
                    line.SubItems.Add(Activities.GetActivityText(activityDoc.ActivityID, true, false));
                }

                // These four cells fill the Prot., P/W, Typed and Rest. columns, in that order.
                AddBooleanColumn(line, doc.ProtectionMode != Document.ProtectionModes.Disabled);
                AddBooleanColumn(line, !string.IsNullOrEmpty(doc.Password));
                AddBooleanColumn(line, doc.Page(0).TypedAnswers);
                AddBooleanColumn(line, doc.Pages.First().EffectiveRestrictCreation);

                line.SubItems.Add(doc.Info.AgeRange);
                // Topic is shown in the column headed "Keywords".
                line.SubItems.Add(doc.Info.Topic);
                line.SubItems.Add(doc.Info.SubjectName);
                tools = "";
                if (doc.RequiresKeyboard) tools += "Needs kbd ";
                if (doc.RequiresMouse) tools += "Needs mouse ";
                // Tests the Incomplete bit of the user flags. Such rows are greyed.
                if ((doc.Info.UserFlag & Document.DocumentInfo.DocumentStatus.Incomplete) > 0)
                {
                    tools += "Incomplete ";
                    line.ForeColor = System.Drawing.Color.Gray;
                }

                line.SubItems.Add(tools);

                // The handlers get the document back from the selected row through Tag.
                line.Tag = doc;

                lstMain.Items.Add(line);
            }
        }

        /// <summary>
        /// Adds one cell: "Yes" on green when true, or empty on light grey when false.
        /// </summary>
        private void AddBooleanColumn(ListViewItem line, bool value)
        {
            var x = line.SubItems.Add("");
            if (value)
            {
                x.BackColor = System.Drawing.Color.Green;
                x.Text = "Yes";
            }
            else
            {
                x.BackColor = System.Drawing.Color.LightGray;
            }
        }

        /// <summary>
        /// Splits the list width, less 24, among the visible columns. For example, a width of 824
        /// gives tot = 800. Location then gives Name 240, Location 400 and 80 for each date. Info
        /// gives Name 320, Ages 80, Keywords 160, Subject 120 and Flags 120. Every other column is
        /// set to 0 so it vanishes.
        /// </summary>
        private void SetColumnWidths()
        {
            var tot = lstMain.Width - 24;
            // Skips very small widths so no column is given a tiny or negative size.
            if (tot < 10) return;

            colName.Width = (int)(tot * (m_Section == Sections.Location ? 0.3 : 0.4));
            lstMain.SuspendLayout();
            {
                colPath.Width = (int)(m_Section == Sections.Location ? tot * 0.5 : 0);
                colModDate.Width = (int)(m_Section == Sections.Location ? tot * 0.1 : 0);
                colCreateDate.Width = (int)(m_Section == Sections.Location ? tot * 0.1 : 0);

                colTools.Width = (int)(m_Section == Sections.Tools ? tot * 0.3 : 0);
                colCustomTools.Width = (int)(m_Section == Sections.Tools ? tot * 0.2 : 0);
                colToolsOnly.Width = (int)(m_Section == Sections.Tools ? tot * 0.1 : 0);
                colScreen.Width = (int)(m_Section == Sections.ScreenAreas ? tot * 0.5 : 0);
                colScreenOnly.Width = (int)(m_Section == Sections.ScreenAreas ? tot * 0.1 : 0);

                colPages.Width = (int)(m_Section == Sections.Content ? tot * 0.1 : 0);
                colPageSize.Width = (int)(m_Section == Sections.Content ? tot * 0.15 : 0);
                colZoom.Width = (int)(m_Section == Sections.Content ? tot * 0.1 : 0);
                colGrid.Width = (int)(m_Section == Sections.Content ? tot * 0.15 : 0);
                colActivity.Width = (int)(m_Section == Sections.Content ? tot * 0.2 : 0);

                colProtected.Width = (int)(m_Section == Sections.Protection ? tot * 0.1 : 0);
                colPassword.Width = (int)(m_Section == Sections.Protection ? tot * 0.1 : 0);
                colTyped.Width = (int)(m_Section == Sections.Protection ? tot * 0.1 : 0);
                colRestricted.Width = (int)(m_Section == Sections.Protection ? tot * 0.2 : 0);

                colAge.Width = (int)(m_Section == Sections.Info ? tot * 0.1 : 0);
                colKeywords.Width = (int)(m_Section == Sections.Info ? tot * 0.2 : 0);
                colSubject.Width = (int)(m_Section == Sections.Info ? tot * 0.15 : 0);
                colFlags.Width = (int)(m_Section == Sections.Info ? tot * 0.15 : 0);
            }
            lstMain.ResumeLayout();
        }

        /// <summary>
        /// Shared by all six radio buttons. It reads which one is checked rather than using sender,
        /// and falls back to Info.
        /// </summary>
        public void rdoPath_Clicked(object sender, EventArgs e)
        {
            if (rdoPath.Checked) m_Section = Sections.Location;
            else if (rdoProtection.Checked) m_Section = Sections.Protection;
            else if (rdoTools.Checked) m_Section = Sections.Tools;
            else if (rdoScreen.Checked) m_Section = Sections.ScreenAreas;
            else if (rdoContent.Checked) m_Section = Sections.Content;
            else m_Section = Sections.Info;

            SetColumnWidths();
        }

        /// <summary>
        /// MultiSelect is off, so the first selected item is the only one. The thumbnail is made on
        /// demand, and a message replaces the preview when none can be produced.
        /// </summary>
        public void lstMain_DoubleClick(object sender, System.EventArgs e)
        {
            if (lstMain.SelectedIndices.Count == 0) return;
            var doc = (Document)lstMain.SelectedItems[0].Tag;
            doc.Page(0).EnsureThumbnail(Page.FILEDOCUMENTTHUMBNAILSIZE, doc.ApproxUnitScale, true);
            if (doc.Page(0).Thumbnail == null)
            {
                System.Windows.Forms.MessageBox.Show("No preview of page 1 of this document available");
            }
            else
            {
                frmPreview.Display(doc);
            }
        }

        public void lstMain_Resize(object sender, System.EventArgs e)
        {
            SetColumnWidths();
        }

        public void btnClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Switches to the document if it is already open in the main application, and otherwise
        /// asks the main window to load it. e is never read, so btnApplyDelta_Click can pass null.
        /// </summary>
        public void lnkEdit_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            if (lstMain.SelectedIndices.Count == 0) return;

            // check whether it's open
            var doc = (Document)lstMain.SelectedItems[0].Tag;
            lstMain.Items[lstMain.SelectedIndices[0]].ForeColor = System.Drawing.Color.Red; // mark dirty as it will be saved automatically
            for (int i = 0; i <= Globals.Root.DocumentsCount - 1; i++)
            {
                if (Globals.Root.Documents(i).Filename == doc.Filename)
                {
                    Globals.Root.SelectDocumentAtIndex(i);
                    return;
                }
            }

            Globals.WindowsRoot.LoadDocumentTriggeredExternally(doc.Filename);

        }

        /// <summary>
        /// Loads deltas from the chosen file and applies the one under key "X". With "apply to all"
        /// checked, it goes to every listed document's user settings, and m_Changed makes closing
        /// offer to save them. Otherwise it first opens the selected document in the editor and
        /// applies the delta to each open copy whose filename matches. The list is not refilled
        /// either way.
        /// </summary>
        public void btnApplyDelta_Click(object sender, System.EventArgs e)
        {
            if (dlgOpen.ShowDialog() != DialogResult.OK) return;
            var allDeltas = Config.Delta.LoadDeltas(dlgOpen.FileName);

            var selected = new List<Config>();

            if (chkConfigAll.Checked)
            {
                foreach (var doc in m_Documents)
                {
                    selected.Add(doc.GetCreateUserSettings());
                    doc.Changed = true;
                }
                m_Changed = true;
            }
            else
            {
                if (lstMain.SelectedItems.Count == 0)
                {
                    System.Windows.Forms.MessageBox.Show("No line selected");
                    return;
                }
                lnkEdit_LinkClicked(sender, null);

                // if the selected doc is now open, apply to that copy too
                var doc = (Document)lstMain.SelectedItems[0].Tag;
                for (int i = 0; i <= Globals.Root.DocumentsCount - 1; i++)
                {
                    if (Globals.Root.Documents(i).Filename == doc.Filename)
                    {
                        selected.Add(Globals.Root.Documents(i).GetCreateUserSettings());
                        doc.Changed = true;
                    }
                }
            }

            Config.Delta.ApplySingleDelta(allDeltas["X"], selected);

        }

        /// <summary>
        /// Writes each document's file name, then the label text of every shape on every page, then
        /// a blank line. The using block flushes and closes the file even if a write fails.
        /// </summary>
        public void lnkExportText_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (dlgSave.ShowDialog() != DialogResult.OK) return;
            using (var output = new System.IO.StreamWriter(dlgSave.FileName))
            {
                foreach (var doc in m_Documents)
                {
                    output.WriteLine(System.IO.Path.GetFileNameWithoutExtension(doc.Filename));
                    for (int i = 0; i <= doc.Count - 1; i++)
                    {
                        var page = doc.Page(i);
                        foreach (Shape s in page.Shapes)
                        {
                            WriteShape(s, output);
                        }
                    }
                    output.WriteLine();
                }
            }
        }

        /// <summary>
        /// Recurses into container shapes so text nested inside them is exported too. Only labels
        /// longer than 3 characters are written, so "Yes" is skipped and "Four" is kept. A null
        /// label compares as not greater than 3, so it is skipped.
        /// </summary>
        private void WriteShape(Shape shape, System.IO.StreamWriter output)
        {
            if (shape.HasText(true))
            {
                if (shape.LabelText?.Length > 3) output.WriteLine(shape.LabelText);
            }

            if (shape is IShapeContainer grid)
            {
                foreach (var subshape in grid.DirectContents)
                {
                    WriteShape(subshape, output);
                }
            }
        }

        /// <summary>
        /// Each value selects one group of visible columns in SetColumnWidths.
        /// </summary>
        enum Sections : int { Location, Tools, Protection, Info, ScreenAreas, Content }
    }
}
