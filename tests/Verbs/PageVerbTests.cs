using System.Linq;
using Splash.Functions;
using Xunit;

namespace Splash.Tests
{
    [Collection("App")]
    public class PageVerbTests
    {
        public PageVerbTests(AppFixture fixture)
        { }

        [Fact]
        public void PagesAreAddedDuplicatedMovedDeletedAndUndone()
        {
            Document document = VerbTestSupport.NewDocument();
            Page first = document.Page(0);
            VerbTestSupport.AddSquare(0, -20, 10);
            VerbTestSupport.Perform(Codes.PageDuplicate);
            Assert.Equal(2, document.Count);
            Assert.Equal(1, Globals.Root.CurrentPageIndex);
            Assert.Single(document.Page(1).Shapes);
            Assert.NotSame(first.Shapes.Single(), document.Page(1).Shapes.Single());

            VerbTestSupport.Perform(Codes.PageInsertBefore);
            Assert.Equal(3, document.Count);
            Assert.True(Globals.Root.CurrentPage.IsEmpty);
            VerbTestSupport.Perform(Codes.PageMoveUp);
            Assert.Equal(0, Globals.Root.CurrentPageIndex);
            Assert.Same(first, document.Page(1));

            VerbTestSupport.Perform(Codes.PageDelete);
            Assert.Equal(2, document.Count);
            Assert.Same(first, Globals.Root.CurrentPage);
            VerbTestSupport.Perform(Codes.Undo);
            Assert.Equal(3, document.Count);
            Assert.Same(first, document.Page(1));
            Globals.Root.CurrentPageIndex = 2;
            VerbTestSupport.Perform(Codes.PageInsertAfter);
            VerbTestSupport.Perform(Codes.Undo);
            Assert.Same(document.Page(2), Globals.Root.CurrentPage);
        }

        [Fact]
        public void NextPageOnlyAddsAPageAfterOneInUse()
        {
            Document document = VerbTestSupport.NewDocument();
            Assert.False(Verb.Find(Codes.PageNext).IsApplicable());
            VerbTestSupport.AddSquare(0, -20, 10);
            VerbTestSupport.Perform(Codes.PageNext);
            Assert.Equal(2, document.Count);
            Assert.Equal(1, Globals.Root.CurrentPageIndex);
            VerbTestSupport.Perform(Codes.PagePrevious);
            Assert.Equal(0, Globals.Root.CurrentPageIndex);
        }

        [Fact]
        public void ClearGridPaperAndRotateChangeThePage()
        {
            Document document = VerbTestSupport.NewDocument();
            VerbTestSupport.AddSquare(0, -20, 10);
            VerbTestSupport.Perform(Codes.PageGrid5);
            Assert.Equal(Paper.Papers.Square, Globals.Root.CurrentPage.Paper.PaperType);
            Assert.Equal(5, Globals.Root.CurrentPage.Paper.XInterval);

            VerbTestSupport.PerformAnswering<frmPaper>(Codes.EditPaper, form =>
            {
                form.cmbPaper.SelectedIndex = form.cmbPaper.Items.IndexOf(Strings.Item("Paper_" + Paper.Papers.Isometric));
                form.btnOK.PerformClick();
            });
            Assert.Equal(Paper.Papers.Isometric, Globals.Root.CurrentPage.Paper.PaperType);

            float width = Globals.Root.CurrentPage.PhysicalSize.Width;
            VerbTestSupport.Perform(Codes.RotatePageRight);
            Assert.Equal(width, Globals.Root.CurrentPage.PhysicalSize.Height, 2);

            VerbTestSupport.Perform(Codes.PageClear);
            Assert.True(Globals.Root.CurrentPage.IsEmpty);
            VerbTestSupport.Perform(Codes.Undo);
            Assert.Single(Globals.Root.CurrentPage.Shapes);
        }

        [Fact]
        public void PageSizeDialogSetsEveryPage()
        {
            Document document = VerbTestSupport.NewDocument();
            VerbTestSupport.Perform(Codes.PageInsertAfter);
            VerbTestSupport.PerformAnswering<frmPageSize>(Codes.PageSize, form =>
            {
                form.cmbSize.SelectedIndex = 0; // A3
                form.chkLandscape.Checked = true;
                form.btnOK.PerformClick();
            });
            Assert.All(document.Pages, page => Assert.Equal(new System.Drawing.SizeF(420, 297), page.PhysicalSize));
            VerbTestSupport.Perform(Codes.Undo);
            Assert.All(document.Pages, page => Assert.Equal(Page.A4, page.PhysicalSize));
        }

        [Fact]
        public void CancelledPageSizeChangesNothing()
        {
            Document document = VerbTestSupport.NewDocument();
            VerbTestSupport.PerformAnswering<frmPageSize>(Codes.PageSize, form =>
            {
                form.cmbSize.SelectedIndex = 0;
                form.CancelButton.PerformClick();
            });
            Assert.Equal(Page.A4, document.Page(0).PhysicalSize);
            Assert.Empty(document.UndoTransactions);
        }
    }
}
