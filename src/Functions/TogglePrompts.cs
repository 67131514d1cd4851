/*
 * Implements editor commands as Verb subclasses: toggling prompts, document settings, moving
 * between pages, adding, deleting and reordering pages, copying a page to the clipboard, grids,
 * rotation and selection. The registration methods map each command code to one shared instance,
 * so one class such as PageAdd serves several commands through fields set at registration. Each
 * verb pairs Trigger, which makes its change inside the supplied transaction, with IsApplicable2,
 * which decides whether the command is offered. Triggers call transaction.Edit or
 * transaction.Create on an object before changing it, then redraw the view or move the editor with
 * Editor.DisplayPage.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Splash.Functions
{
   /// <summary>
   /// Flips whether prompts are shown, storing the new value in the document's settings.
   /// </summary>
   internal class TogglePrompts : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // The starting state comes from CurrentConfig rather than from the document, so the
            // toggle starts from whatever value is in effect, and defaults to shown when none is
            // set.
            var Showing = Globals.Root.CurrentConfig.ReadBoolean("Show_Prompts", true);
            // Both settings objects are registered with the transaction before either changes.
            // Removing the user-level entry leaves the value written to BothSettings as the
            // document's only copy.
            transaction.Edit(Action.CurrentDocument.GetCreateUserSettings(transaction));
            transaction.Edit(Action.CurrentDocument.GetCreateBothSettings(transaction));
            Action.CurrentDocument.UserSettings.RemoveValue("Show_Prompts");
            Action.CurrentDocument.BothSettings.Write("Show_Prompts", !Showing);
        }
        /// <summary>
        /// Hidden while Exam_Mode is on.
        /// </summary>
        public override bool IsApplicable2(EditableView pnlView)
        {
            return !Globals.Root.CurrentConfig.ReadBoolean("Exam_Mode", false);
        }
    }

    internal class ConfigDocument : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // The editor creates BothSettings if needed, within its own changes (which Cancel undoes)
            ConfigEdit.frmEditConfig.EditConfig(Config.Levels.DocumentBoth, Action.CurrentDocument, false);
        }
        public override bool IsApplicable2(EditableView pnlView)
        {
            // Unavailable under root protection, for palette documents, or in Exam_Mode.
            return !Globals.Root.Protect && !Globals.Root.CurrentDocument.IsPaletteWithin && !Globals.Root.CurrentConfig.ReadBoolean("Exam_Mode", false);
        }
        public override bool MightOpenModalDialog { get { return true; } }
    }
    internal static class PageVerbs
    {
        /// <summary>
        /// PageAdd is registered three times: with the default Offset 1 it inserts after, with
        /// Duplicate it copies, and with Offset 0 it inserts before. The grid and rotate verbs take
        /// their spacing or direction as constructor arguments.
        /// </summary>
        public static void RegisterVerbs()
        {
            Verb.Register(Codes.PageNext, new PageNext());
            Verb.Register(Codes.PagePrevious, new PagePrevious());
            Verb.Register(Codes.PageDelete, new PageDelete());
            Verb.Register(Codes.PageClear, new PageClear());
            Verb.Register(Codes.PageInsertAfter, new PageAdd());
            Verb.Register(Codes.PageDuplicate, new PageAdd{Duplicate=true});
            Verb.Register(Codes.PageInsertBefore, new PageAdd { Offset = 0 });
            Verb.Register(Codes.PageMoveDown, new PageMoveDown());
            Verb.Register(Codes.PageMoveUp, new PageMoveUp());
            Verb.Register(Codes.EditPaper, new EditPaper());
            Verb.Register(Codes.PageSize, new PageSize());
            Verb.Register(Codes.SetOrigin, new SetOrigin());
            Verb.Register(Codes.CopyPage, new CopyPage());
            Verb.Register(Codes.DeletePixels, new DeletePixels());
            Verb.Register(Codes.PageGrid10, new PageGridVerb(10));
            Verb.Register(Codes.PageGrid5, new PageGridVerb(5));
            Verb.Register(Codes.RotatePageRight, new RotatePage(true));
            Verb.Register(Codes.RotatePageLeft, new RotatePage(false));
        }
    }

    /// <summary>
    /// Moves to the following page, adding a new page when already on the last one, so this command
    /// can also extend the document.
    /// </summary>
    internal class  PageNext : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // On the last page a page is added first. If AddPage returns null, nothing is
            // displayed and the current page stays.
            if (Action.CurrentPageIndex >= Action.CurrentDocument.Count - 1)
                if (Action.CurrentDocument.AddPage(Action.CurrentPage, transaction) == null)
                    return;       //Failed to add new page, presumably
            Action.Editor.DisplayPage(Action.CurrentPageIndex + 1);
        }

        /// <summary>
        /// An existing following page only needs to be accessible. Going past the end creates a
        /// page, so it is refused for a Nervous user on an Existing-protection document, during PDF
        /// import, and when the current page is empty with no background image. As a result,
        /// repeated presses never add a run of blank pages.
        /// </summary>
        public override bool IsApplicable2(EditableView pnlView)
        {
            if (Action.CurrentDocument.IsPaletteWithin) return false;
            if (!Action.CurrentDocument.PageAccessible(Action.CurrentPageIndex + 1)) return false;
            if (Action.CurrentPageIndex < Action.CurrentDocument.Count - 1) return true;
            if (Globals.Root.User == Users.Nervous && Globals.Root.CurrentDocument.ProtectionMode == Document.ProtectionModes.Existing) return false;
            if (Activities.IsPDFImport) return false;
            return !Action.CurrentPage.IsEmpty || Action.CurrentPage.BackgroundImage != null;
        }

        public override bool IncludeOnContextMenu { get { return false; } }
    }

    internal class PagePrevious : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // Does nothing on the first page.
            if (Action.CurrentPageIndex > 0)
                Action.Editor.DisplayPage(Action.CurrentPageIndex - 1);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            // Needs an accessible previous page and a document that is not a palette.
            return Action.CurrentPageIndex > 0 && !Action.CurrentDocument.IsPaletteWithin && Action.CurrentDocument.PageAccessible(Action.CurrentPageIndex - 1);
        }

        public override bool IncludeOnContextMenu { get { return false; } }
    }

    internal class PageDelete : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // A document always keeps at least one page. Confirmation is asked only when the page
            // has content; an empty page is deleted at once, and Cancel leaves everything
            // untouched.
            if (Action.CurrentDocument.Count < 2)
                return;
            //Confirm
            if (!Action.CurrentPage.IsEmpty && MessageBox.Show(Strings.Item("Confirm_DeletePage"), "Splash3", MessageBoxButtons.OKCancel) != DialogResult.OK)
                return;
            Action.CurrentDocument.DeletePage(Action.CurrentPageIndex, transaction);
            // After deletion the same index names the following page. When the last page was
            // removed the index is clamped: deleting index 4 of five pages leaves Count 4, so
            // index 3 is shown.
            int ToNavigateTo = Action.CurrentPageIndex;
            if (ToNavigateTo >= Action.CurrentDocument.Count)
                ToNavigateTo = Action.CurrentDocument.Count - 1;
            Action.Editor.DisplayPage(ToNavigateTo);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            // Also unavailable when the document is limited to one page through OnlyPage.
            return Action.CurrentDocument.Count > 1 && !Globals.Root.Protect && !Action.CurrentDocument.IsPaletteWithin && !Action.CurrentDocument.OnlyPage.HasValue;
        }

    }

    /// <summary>
    /// Inserts a new or duplicated page next to the current one. Offset picks the slot relative to
    /// the current index, and Duplicate is passed to AddPage.
    /// </summary>
    internal class PageAdd : Verb
    {
        /// <summary>
        /// Settable so registration can configure instances with object initialisers: 1 places the
        /// page after the current one, 0 before it.
        /// </summary>
        public int Offset = 1;   //By default.  Has to be settable
        public bool Duplicate = false;

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // The editor shows the index the page was inserted at. From index 2, Offset 1 inserts
            // and displays index 3, while Offset 0 inserts and displays index 2.
            if (Action.CurrentDocument.AddPage(Action.CurrentPage, transaction, true, Action.CurrentPageIndex + Offset, Duplicate) != null)
                Action.Editor.DisplayPage(Action.CurrentPageIndex + Offset);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            if (Globals.Root.User == Users.Nervous && Globals.Root.CurrentDocument.ProtectionMode == Document.ProtectionModes.Existing) return false;
            // During PDF import only duplication is offered.
            return !Action.CurrentDocument.IsPaletteWithin && (!Activities.IsPDFImport || Duplicate);
        }
    }

    internal class PageMoveDown : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            if (Action.CurrentPageIndex >= Action.CurrentDocument.Count - 1)
                return;
            // MovePage gets a target two ahead here but one behind in PageMoveUp, while the page
            // then shown is one away in both cases. Keep the two verbs consistent if either
            // changes.
            Action.CurrentDocument.MovePage(Action.CurrentPageIndex, Action.CurrentPageIndex + 2, transaction);
            Action.Editor.DisplayPage(Action.CurrentPageIndex + 1);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            // Requires a following page, plus the same protection, palette and OnlyPage limits as
            // deletion.
            return Action.CurrentPageIndex < Action.CurrentDocument.Count - 1 && !Globals.Root.Protect && !Action.CurrentDocument.IsPaletteWithin && !Action.CurrentDocument.OnlyPage.HasValue;
        }
    }

    internal class PageMoveUp : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            if (Action.CurrentPageIndex == 0)
                return;
            Action.CurrentDocument.MovePage(Action.CurrentPageIndex, Action.CurrentPageIndex - 1, transaction);
            // The editor follows the moved page to its new index.
            Action.Editor.DisplayPage(Action.CurrentPageIndex - 1);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            return Action.CurrentPageIndex > 0 && !Globals.Root.Protect && !Action.CurrentDocument.IsPaletteWithin && !Action.CurrentDocument.OnlyPage.HasValue;
        }
    }

    internal class PageSize : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // A false result from the dialog means nothing was applied, so no notifications are
            // sent.
            if (!frmPageSize.Display(Globals.Root.CurrentDocument, transaction))
                return;
            // Both the page and global listeners are told that the paper size changed.
            Action.CurrentPage.NotifySettingsChanged(Shape.EnvironmentChanges.Paper);
            Globals.Notify(Globals.Notifications.CurrentPageSizeChanged);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            return !Globals.Root.Protect && !Activities.IsPDFImport;
        }
    }

    internal class SetOrigin : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // Hands off to the view to begin setting the origin; nothing is recorded in the
            // transaction here.
            pnlView.StartSetOrigin();
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            // Offered only when ShowAreaEx reports the measurement area as shown (non-zero), and
            // never under protection, for palette documents or during PDF import.
            return Globals.Root.CurrentConfig.ShowAreaEx("Show_InfoMeasurement", false, false) != 0 && !Globals.Root.Protect && !Action.CurrentDocument.IsPaletteWithin && !Activities.IsPDFImport;
        }

        public override bool IncludeOnContextMenu { get { return false; } }
    }

    /// <summary>
    /// Puts the current page on the clipboard in two forms: serialised page data under the "Splash
    /// data" format, and a bitmap rendered from the view.
    /// </summary>
    internal class CopyPage : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            if (Action.CurrentPage == null) return;
            // The page is cloned, and the clone is what gets written.
            var Clone = Datum.CloneList(new[] { Action.CurrentPage }, Globals.Root.CurrentDocument);
            var Bundle = new DataObject();
            // The writer version is the highest minimum version any cloned item needs. The
            // nullable cast makes Max return null on an empty clone, which then falls back to 0.
            var NeedsVersion = Clone.Values.Max(D => (int?)D.GetMinVersionToWrite()) ?? 0;
            using (var Stream = new System.IO.MemoryStream(1000))
            {
                using (var W = new DataWriter(Stream, FileMarkers.SketchItem, NeedsVersion, null))
                {
                    W.WriteDatumList(Clone.Values.ToList());
                    // The buffer is taken while the stream and writer are still open, inside both
                    // using blocks.
                    Bundle.SetData("Splash data", false, Stream.GetBuffer());
                }
            }
            var CopyImage = (System.Drawing.Bitmap)pnlView.CreateImage(false, true, false);
            Bundle.SetImage(CopyImage);
            // Both formats sit on one DataObject, so a single clipboard call offers them together.
            Clipboard.SetDataObject(Bundle);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            // Needs Advanced_Editing and is blocked during PDF import; it stays hidden from menus
            // whenever unavailable.
            return Globals.Root.CurrentConfig.ReadBoolean("Advanced_Editing", false) && !Activities.IsPDFImport;
        }

        public override Action.HideMenuTypes HideFromMenuIfUnavailable { get { return Action.HideMenuTypes.AlwaysHidden; } }
    }

    internal class DeletePixels : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            if (!Action.CurrentPage.HasPixels)
                return;
            // The page is registered with the transaction before its pixels are removed;
            // afterwards only the view's base buffer is redrawn.
            transaction.Edit(Action.CurrentPage);
            Action.CurrentPage.DeletePixels();
            pnlView.InvalidateAll(InvalidationBuffer.Base);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            return !Globals.Root.Protect && Action.CurrentPage.HasPixels;
        }

        public override Action.HideMenuTypes HideFromMenuIfUnavailable { get { return Action.HideMenuTypes.AlwaysHidden; } }
    }

    /// <summary>
    /// Switches the current page to square paper with a visible grid of the given spacing.
    /// </summary>
    internal class PageGridVerb : Verb
    {
        /// <summary>
        /// Spacing used for both axes: 10 or 5 at registration.
        /// </summary>
        public float Size;

        public PageGridVerb(float size)
        {
            Size = size;
        }
        public override bool IncludeOnContextMenu { get { return false; } }

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            transaction.Edit(Action.CurrentPage);
            // A new square Paper is built from the existing one and created in the transaction,
            // because the page now holds a different object rather than an edited one.
            Action.CurrentPage.Paper = Paper.CreateNew(Paper.Papers.Square, Action.CurrentPage.Paper);
            transaction.Create(Action.CurrentPage.Paper);
            // Equal horizontal and vertical intervals make the grid cells square.
            Action.CurrentPage.Paper.SetIntervals(Size, Size, -1);
            Action.CurrentPage.Paper.GridVisible = true;
            Action.CurrentPage.NotifySettingsChanged(Shape.EnvironmentChanges.Paper);
            pnlView.InvalidateAll(InvalidationBuffer.All);
        }
    }

    /// <summary>
    /// Rotates the current page 90⁰ clockwise or anticlockwise, together with its shapes and background image.
    /// </summary>
    internal class RotatePage : Verb
    {
        /// <summary>
        /// True uses a Matrix angle of 90, false an angle of 270.
        /// </summary>
        readonly bool m_Right;

        public RotatePage(bool right)
        {
            m_Right = right;
        }

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // If any shape forbids rotation, the user must answer Yes to go on. All shapes,
            // including those ones, are then rotated.
            if (Action.CurrentPage.Shapes.Any(S=>!S.Allows.HasFlag(Shape.AllowedActions.TransformRotate)))
                if (PlatformUtilities.QuestionBox(Strings.Item("Cannot_Rotate_Page"), MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return;
            // A copy of the pixels is kept for undo, as they are rotated in place below
            if (Action.CurrentPage.HasPixels)
                Action.CurrentPage.StartPixelDrawing(transaction);
            transaction.Edit(Action.CurrentPage);
            var M = new System.Drawing.Drawing2D.Matrix();
            M.Rotate(m_Right ? 90 : 270);
            // The page bounds are rotated about the origin to find where they land. The appended
            // translation by minus that rectangle's X and Bottom then moves its corner (X, Bottom)
            // to the origin.
            var Rotated = Geometry.TransformRectangle(M, Action.CurrentPage.Bounds);
            M.Translate(-Rotated.X, -Rotated.Bottom, System.Drawing.Drawing2D.MatrixOrder.Append);
            // One Move-mode affine transform is applied to every shape, each registered with the
            // transaction first.
            TransformAffine Op = new TransformAffine(Transformation.Modes.Move, M);
            foreach (var S in Action.CurrentPage.Shapes)
            {
                transaction.Edit(S);
                S.ApplyTransformation(Op);
            }
            // Width and height are swapped, each widened by twice the margin: a Size of 180 by 267
            // with Margin 15 gives SetSize(297 by 210, 15).
            Action.CurrentPage.SetSize(new System.Drawing.SizeF(Action.CurrentPage.Size.Height + Action.CurrentPage.Margin * 2, Action.CurrentPage.Size.Width + Action.CurrentPage.Margin * 2), Action.CurrentPage.Margin);  //Okay, given portraits are more common
            // The background image and the pixels, if present, are rotated in the same direction.
            Action.CurrentPage.BackgroundImage?.GetNetImage(32).RotateFlip(m_Right ? System.Drawing.RotateFlipType.Rotate90FlipNone : System.Drawing.RotateFlipType.Rotate270FlipNone);
            Action.CurrentPage.Pixels?.RotateFlip(m_Right ? System.Drawing.RotateFlipType.Rotate90FlipNone : System.Drawing.RotateFlipType.Rotate270FlipNone);
            // The transaction is flagged as a page size change, then the view is fully redrawn and
            // redisplays the page in its new shape.
            transaction.IsPageSizeChange = true;
            pnlView.InvalidateAll(InvalidationBuffer.All);
            pnlView.DisplayPage(Action.CurrentPage, Action.CurrentDocument, false);
        }
    }

    /// <summary>
    /// Base for the selection commands; none of them appear on context menus.
    /// </summary>
    internal abstract class SelectionVerb : Verb
    {
        /// <summary>
        /// Next and previous share one class, told apart by a direction of +1 or -1.
        /// </summary>
        public static void RegisterSelectionVerbs()
        {
            Register(Codes.SelectNone, new SelectNone());
            Register(Codes.SelectAll, new SelectAll());
            Register(Codes.SelectNext, new SelectNextPrevious(1));
            Register(Codes.SelectPrevious, new SelectNextPrevious(-1));
        }

        public override bool IncludeOnContextMenu { get { return false; } }
    }

    internal class SelectNone : SelectionVerb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            Globals.Root.CurrentPage.DeselectAll();
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            // Disabled while a shape is still being drawn (OngoingShape set) or when nothing is
            // selected.
            return Globals.Root.CurrentPage.SelectedCount > 0 && pnlView.OngoingShape == null;
        }
    }

    internal class SelectAll : SelectionVerb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            Globals.Root.CurrentPage.SelectAll();
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            // Needs at least one shape on the page, and no shape still being drawn.
            return Globals.Root.CurrentPage.Any() && pnlView.OngoingShape == null;
        }
    }

    internal class SelectNextPrevious : SelectionVerb
    {
        private int m_Direction;

        public SelectNextPrevious(int direction)
        {
            m_Direction = direction;
        }

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // The page works out the next selection in the given direction, and the view steps the
            // selection to it.
            pnlView.IterateSelectionTo(Globals.Root.CurrentPage.NextSelection(m_Direction));
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            // There must be more shapes than selected ones, counting at least one. With 3 shapes
            // and 0 or 1 selected, 3 > 1 enables it; with all 3 selected, 3 > 3 disables it; a
            // single shape never qualifies.
            return Globals.Root.CurrentPage.Count() > Math.Max(1, Globals.Root.CurrentPage.SelectedCount) && pnlView.OngoingShape == null;
        }
    }

    /// <summary>
    /// A Null verb, ie one that does nothing, but is useful for interesting labelling purposes.
    /// </summary>
    internal class NullVerb : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // Reaching Trigger is logged as a sub-error, because this verb performs no action.
            PlatformUtilities.LogSubError("Triggering null verb");
        }
    }
}
