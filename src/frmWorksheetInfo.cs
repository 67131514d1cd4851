/*
 * Edits a document's age range, subject and topic in a dialog: the constructor copies them from
 * the given info into text boxes, and only when OK is pressed does Display call Apply to write
 * them back and mark the document changed.
 */
using System.Windows.Forms;

namespace Splash
{
    /// <summary>
    /// Edits the information about the current document shown with it as a worksheet: the age range, subject and topic
    /// </summary>
    internal class frmWorksheetInfo : FormX
    {
        internal readonly TextBox txtAgeRange = new TextBox { Name = "txtAgeRange", Width = 240 };
        internal readonly TextBox txtSubject = new TextBox { Name = "txtSubject", Width = 240 };
        internal readonly TextBox txtTopic = new TextBox { Name = "txtTopic", Width = 240 };
        internal readonly Button btnOK = new Button { Text = "[OK]", DialogResult = DialogResult.OK, Name = "btnOK" };

        public frmWorksheetInfo(Document.DocumentInfo info)
        {
            Text = Strings.Item("Verb_WorksheetInfo");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            TableLayoutPanel table = DialogLayout.Create(this, btnOK);
            DialogLayout.AddRow(table, "[WorksheetInfo_AgeRange]", txtAgeRange);
            DialogLayout.AddRow(table, "[WorksheetInfo_Subject]", txtSubject);
            DialogLayout.AddRow(table, "[WorksheetInfo_Topic]", txtTopic);
            // Translation runs before the boxes are filled, so it only touches labels and buttons.
            Strings.Translate(this);
            txtAgeRange.Text = info.AgeRange;
            txtSubject.Text = info.SubjectName;
            txtTopic.Text = info.Topic;
        }

        internal void Apply(Document document)
        {
            // A new DocumentInfo replaces the old one; UserFlag is copied across, and any other
            // members of DocumentInfo take their defaults.
            document.Info = new Document.DocumentInfo { AgeRange = txtAgeRange.Text, SubjectName = txtSubject.Text, Topic = txtTopic.Text, UserFlag = document.Info.UserFlag };
            document.Changed = true;
        }

        public static void Display()
        {
            Document document = Globals.Root.CurrentDocument;
            using (frmWorksheetInfo form = new frmWorksheetInfo(document.Info))
                if (form.ShowModalX())
                    form.Apply(document);
        }
    }
}
