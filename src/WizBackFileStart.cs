/*
 * Lets the user pick a document for a file-based background, passes it to the shared
 * WizardBackFileState to start a conversion, and moves the wizard on when that succeeds. Display
 * binds the state each time the page is shown, and opens any file given to the constructor a
 * moment later. If a conversion fails, the page becomes an error-report prompt. Commit starts a
 * conversion if none is running and there are no pages yet, then returns a conversion page or the
 * state's post-conversion page.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;


namespace Splash {

  /// <summary>
  /// First page for file based background source wizard
  /// </summary>
  [ToolboxItem(false)]
  public class wizBackFileStart : UserControl, IWizardPage {

    /// <summary>
    /// Page constructor
    /// </summary>
    public wizBackFileStart(String initialFile = null) {

      // This call is required by the Windows.Forms Designer.
      InitializeComponent();
      // Opened once, from the first Display call after construction.
      m_InitialFile = initialFile;
    }


    /// <summary>
    /// Required designer variable
    /// </summary>
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// Cleanup any resources being used
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    protected override void Dispose(bool disposing) {
      try {
        if (disposing && components != null) {
          components.Dispose();
        }
      }
      finally {
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// initialse UI components
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    private void InitializeComponent() {
      this.lblInfo = new System.Windows.Forms.Label();
      this.btnFile = new System.Windows.Forms.Button();
      this.lblSendError = new System.Windows.Forms.Label();
      System.Windows.Forms.TableLayoutPanel TableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      TableLayoutPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // TableLayoutPanel1
      // 
      TableLayoutPanel1.ColumnCount = 1;
      TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      TableLayoutPanel1.Controls.Add(this.lblInfo, 0, 0);
      TableLayoutPanel1.Controls.Add(this.btnFile, 0, 2);
      TableLayoutPanel1.Controls.Add(this.lblSendError, 0, 1);
      TableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
      TableLayoutPanel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      TableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
      TableLayoutPanel1.Name = "TableLayoutPanel1";
      TableLayoutPanel1.RowCount = 4;
      TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
      TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
      TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      TableLayoutPanel1.Size = new System.Drawing.Size(326, 267);
      TableLayoutPanel1.TabIndex = 0;
      // 
      // lblInfo
      // 
      this.lblInfo.AutoSize = true;
      this.lblInfo.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lblInfo.Location = new System.Drawing.Point(3, 0);
      this.lblInfo.Name = "lblInfo";
      this.lblInfo.Size = new System.Drawing.Size(320, 17);
      this.lblInfo.TabIndex = 0;
      this.lblInfo.Text = "[WizardBackFile_Intro]";
      // 
      // btnFile
      // 
      this.btnFile.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.btnFile.AutoSize = true;
      this.btnFile.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.btnFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btnFile.Location = new System.Drawing.Point(31, 120);
      this.btnFile.Name = "btnFile";
      this.btnFile.Padding = new System.Windows.Forms.Padding(5, 3, 5, 3);
      this.btnFile.Size = new System.Drawing.Size(264, 40);
      this.btnFile.TabIndex = 1;
      this.btnFile.Text = "[WizardBackFile_FileButton]";
      this.btnFile.UseVisualStyleBackColor = true;
      this.btnFile.Click += new System.EventHandler(this.btnFile_Click);
      // 
      // lblSendError
      // 
      this.lblSendError.AutoSize = true;
      this.lblSendError.Location = new System.Drawing.Point(3, 17);
      this.lblSendError.Name = "lblSendError";
      this.lblSendError.Size = new System.Drawing.Size(82, 17);
      this.lblSendError.TabIndex = 2;
      this.lblSendError.Text = "Error report";
      this.lblSendError.Visible = false;
      // 
      // wizBackFileStart
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(TableLayoutPanel1);
      this.Name = "wizBackFileStart";
      this.Size = new System.Drawing.Size(326, 267);
      TableLayoutPanel1.ResumeLayout(false);
      TableLayoutPanel1.PerformLayout();
      this.ResumeLayout(false);
    }

    private Button btnFile;
    private Label lblInfo;
    private Label lblSendError;
    private WizardBackFileState m_State;
    private String m_InitialFile;
    /// <summary>
    /// Files of this size or larger are never attached to error reports.
    /// </summary>
    private const Int32 MAXSENDSIZE = 1572864; // 1.5 MiB limit

    /// <summary>
    /// Display the page
    /// </summary>
    public void Display(WizardState state) {

      m_State = (WizardBackFileState)state;
      // A conversion left over from an earlier pass is dropped before the page is shown again.
      if (m_State.Conversion != null) { m_State.AbandonConversion(); }
      m_State.CanContinue = !String.IsNullOrEmpty(m_State.File);
      m_State.Title = Strings.Item("Intro_Create_UseFileBackground");
      m_State.Image = Resources.AM.Wizard_Back_Start;

      if (m_InitialFile != null) {
        // The background task waits 200 ms, then runs StartFile on the UI thread through Invoke
        // because it updates controls. Invoke blocks until StartFile returns, so the field is
        // cleared only afterwards, and later Display calls do not reopen the file.
        Task.Run(() => {
          Thread.Sleep(200);
          this.Invoke(new Action(() => { StartFile(m_InitialFile); }));
          m_InitialFile = null;
        });
      }
    }

    /// <summary>
    /// Commit any page settings state and return the next page to display.
    /// existingNext : the wizard has already traversed through this page
    ///                at least once and has an existing instance of the 
    ///                next page already.
    ///                Return this for better responsiveness. The initialiser
    ///                is responsible for casting the control to the proper
    ///                type and resetting any controls.
    /// If we return null we terminate the wizard.
    /// </summary>
    public IWizardPage Commit(IWizardPage existingNext) {

      if (m_State.Pages <= 0 && m_State.Conversion == null) {
        m_State.StartConversion();
      }

      // With no conversion running, the state chooses the next page.
      if (m_State.Conversion == null) { return m_State.GetPostConversionPage(existingNext); }
      // An existing page is reused only if it is a conversion page. Otherwise a new one is created
      // and its VisibleChanged handler is attached.
      if (!(existingNext is wizBackConvert)) {
        existingNext = new wizBackConvert();
        ((wizBackConvert)existingNext).VisibleChanged += ((wizBackConvert)existingNext).wizBackConvert_VisibleChanged;
      }
      Thread.Sleep(100);
      return existingNext;
    }

    /// <summary>
    /// true if we are the last page in the wizard
    /// </summary>
    public bool IsLast { get { return false; } }

    /// <summary>
    /// Pick a file button click
    /// </summary>
    public void btnFile_Click(Object sender, EventArgs e) {

      String sAttach;

      // After a failed import, this button sends an error report instead, attaching the file only
      // when it is smaller than MAXSENDSIZE.
      if (m_State.NewPDFFail) {

        if (Utilities.FileSize(m_State.File) < MAXSENDSIZE) { sAttach = m_State.File; } else { sAttach = null; }
        frmErrorReport.ProcessErrorReport("Failed PDF import", "", true, sAttach);
      }
      else {
        String sFile = FileDialog.ShowOpen(FileDialog.Context.BackgroundDocument, "", "");
        // A cancelled dialog leaves the page unchanged.
        if (String.IsNullOrEmpty(sFile)) { return; }
        StartFile(sFile);
      }
    }

    public void StartFile(String file) {

      m_State.File = file;
      // On success, Continue is enabled and the wizard advances. A failure that was not an
      // abandonment switches the labels and button to error-report mode, and the attach hint
      // appears only for files under MAXSENDSIZE.
      if (m_State.StartConversion()) {

        m_State.CanContinue = true;
        m_State.TriggerNext();
      }
      else if (!m_State.IsAbandoned) {

        lblInfo.Text = Strings.Item("WizardBackFile_PDFFail");
        lblInfo.ForeColor = Color.Red;
        lblSendError.Text = Strings.Item("WizardBackFile_SendError1");
        if (Utilities.FileSize(m_State.File) < MAXSENDSIZE) { lblSendError.Text += " " + Strings.Item("WizardBackFile_SendError2"); }
        lblSendError.Visible = true;
        btnFile.Text = Strings.Item("WizardBackFile_SendErrorButton");
      }
    }


    /// <summary>
    /// Called prior to page being hidden
    /// </summary>
    public void Hiding() { }
  }
}
