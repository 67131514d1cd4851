/*
 * Implements editing, selection, navigation, drawing and font handling for an equation shape whose
 * content is a tree of fragments. Each fragment's Children[0] holds the continuation (what follows
 * it on the same level), while higher child indices hold structural parts such as a bracket's
 * contents. Typing and deleting verbs change this tree, then call CustomText.FormatText so that
 * layout is redone before CaretRealculateCoordinates repositions the caret. Selection is kept as
 * an anchor (SelectionLocation) plus a normalised SelectionRange pair, which DeleteSelection and
 * the drawing code both read. Fonts and font metrics are cached per glyph type and text level, and
 * ReleaseDraw disposes the cached fonts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Splash.Equations
{
    public partial class Equation : Shape, ISupportsNumberGrid
    {
        #region Equation behavioural verbs

        /// <summary>
        /// Handles backspace (direction &lt; 0) and forward delete (direction &gt; 0). It tries
        /// these in turn: delete the selection, delete an empty leaf, remove the enclosing
        /// structure, and finally remove one character. The triedMoving flag limits the
        /// step-out-and-retry recursion to a single level.
        /// </summary>
        private VerbResult EquationTextDelete(int direction, bool triedMoving = false)
        {
            if (HasSelection)
                return DeleteSelection();

            // An empty fragment with no content children cannot lose a character, so removing the
            // fragment itself is handed to RequestDeleteEmpty.
            if (Caret.Fragment.Text.Length == 0 && !CaretEquationFragment.HasChildren(false, false))
                return RequestDeleteEmpty((EquationFragment)Caret.Fragment, direction);

            // Stays -1 at the root. Otherwise it is the caret fragment's slot in its parent, which
            // tells the parent which child the user is deleting from.
            int maintainChildIndex = -1;
            if (CaretEquationFragment.Parent != null)
                maintainChildIndex = Array.IndexOf(CaretEquationFragment.Parent.Children, CaretEquationFragment);

            // The caret is on the boundary of its fragment: at its start for backspace, or at the
            // end of a linear fragment for delete.
            if ((direction < 0 && Caret.CharacterOffset == 0) ||
                (direction > 0 && CaretEquationFragment is LinearFragment && Caret.CharacterOffset == CaretEquationFragment.Text.Length))
            {
                if (CaretEquationFragment.Parent != null)
                {
                    // The parent's answer is read as follows: an index of zero or more means the
                    // structure can be removed while keeping that child, -2 means it should be
                    // selected rather than deleted, and any other value means neither.
                    int index = CaretEquationFragment.Parent.IsDeleteableStructural(maintainChildIndex);
                    if (index >= 0)
                    {
                        // The structure is unwrapped, and the chosen child takes its place in the
                        // tree.
                        DoTextDeleteStructural(CaretEquationFragment.Parent, index);
                        return VerbResult.Continuing;
                    }
                    else if (index == -2)
                    {
                        // Selects from the start of the caret fragment to offset 1000 in it. A
                        // second keypress then enters the HasSelection branch and deletes the
                        // selection.
                        SetCaret((EquationFragment)Caret.Fragment, 0, false);
                        SelectTextTo(new TextLocation(Caret.Fragment.Index, 1000, this));
                        SetSelectionRange();
                        return VerbResult.Continuing;
                    }

                    if (!triedMoving)
                    {
                        // Moves the caret out of this fragment and into the parent's level, then
                        // retries once from there with triedMoving set.
                        CaretEquationFragment.Parent.NavigateOut(Direction.Left, CaretEquationFragment, Caret, false);
                        CaretRealculateCoordinates(false, false);
                        return EquationTextDelete(direction, true);
                    }
                }
            }
            if ((direction > 0 && Caret.CharacterOffset == 0) ||
               (direction < 0 && Caret.CharacterOffset > 0))
            {
                // backspace and caret is not at start, or delete and caret is at start
                if (Caret.Fragment.Text.Length == 0)
                {
                    // With an empty caret fragment, the structure removed is the caret fragment
                    // itself rather than its parent.
                    int index = (CaretEquationFragment).IsDeleteableStructural(maintainChildIndex);
                    if (index >= 0)
                    {
                        DoTextDeleteStructural(CaretEquationFragment, index);
                        return VerbResult.Continuing;
                    }
                }
            }
            // Nothing could be deleted on the boundary, so no character exists in the requested
            // direction.
            if ((direction < 0 && Caret.CharacterOffset == 0) || (direction > 0 && Caret.CharacterOffset >= Caret.Fragment.Text.Length))
                return VerbResult.Unexpected;

            // An empty fragment with content children has no characters of its own to delete. The
            // caret instead jumps to the end of the last non-empty child.
            if (CaretEquationFragment.Text.Length == 0 && CaretEquationFragment.HasChildren(true, true))
            {
                var lastFragment = CaretEquationFragment.Children.Last(x => x != null && !x.IsEmpty);
                SetCaretLocation(lastFragment.GetTrailingLocation(), true);
                return VerbResult.Unexpected;
            }

            // normal text deletion

            int deleteIndex = Caret.CharacterOffset + (direction < 0 ? -1 : 0);

            // Backspace removes the character before the caret and delete removes the one after
            // it. For example, with the caret at offset 3, backspace removes index 2 and leaves
            // the caret at 2, while delete removes index 3 and the caret stays at 3.
            Caret.Fragment.Text = Caret.Fragment.Text.Remove(deleteIndex, 1);
            SetCaret((EquationFragment)Caret.Fragment, deleteIndex, false);
            // A fragment that is now empty may merge with its right neighbour. If the parent is
            // linear it may rejoin instead, and then the whole text is reformatted from fragment
            // 0.
            if (Caret.Fragment.Text.Length == 0 && ((LinearFragment)Caret.Fragment).TryRejoinRight(false))
                CustomText.FormatText(Caret.FragmentIndex);
            else if (CaretEquationFragment.Parent is LinearFragment && ((LinearFragment)CaretEquationFragment.Parent).TryRejoinRight(false))
                CustomText.FormatText(0);
            else
                CustomText.FormatText(Caret.FragmentIndex);
            // Recomputed only after FormatText, because caret coordinates come from the new
            // layout.
            CaretRealculateCoordinates();
            return VerbResult.Continuing;
        }

        /// <summary>
        /// Removes the structural fragment `delete` and puts its child at maintainIndex in its
        /// place. The structure's old continuation (Children[0]) is appended after the kept child.
        /// With maintainIndex 0 nothing is kept, and the continuation itself moves into the vacated
        /// slot.
        /// </summary>
        private void DoTextDeleteStructural(EquationFragment delete, int maintainIndex)
        {
            // Index 0 is the continuation, not a structural part, so only indices above 0 pick a
            // child to keep.
            var maintain = (maintainIndex > 0) ? delete.Children[maintainIndex] : null;
            // Both slots are cleared before relinking, so no fragment ends up referenced from two
            // places in the tree.
            var disposeOf = delete.Children[0];
            delete.Children[0] = null;
            delete.Children[maintainIndex] = null;
            bool rejoined = false;

            if (maintain == null)
                maintain = disposeOf;
            else if (disposeOf != null)
            {
                // The old continuation is attached to the end of the kept child's own continuation
                // chain. This keeps the text that followed the structure after the kept content.
                var endFragment = maintain.GetLastContinuationFragment();
                endFragment.Children[0] = disposeOf;
                disposeOf.Parent = endFragment;
                // Two adjacent linear fragments may now be mergeable, and a merge makes caret
                // repositioning unnecessary (see below).
                if (endFragment is LinearFragment) 
                    rejoined = ((LinearFragment)endFragment).TryRejoinRight(false);
            }

            var upLevel = delete.Parent;
            if (upLevel != null)
            {
                // The kept fragment takes over the exact slot the deleted structure occupied in
                // its parent.
                int indexInUpLevel = upLevel.IndexOf(delete);
                upLevel.Children[indexInUpLevel] = maintain;
                if (maintain != null)
                {
                    maintain.Parent = upLevel;
                    if (upLevel is LinearFragment) rejoined = ((LinearFragment)upLevel).TryRejoinRight(true);
                }
                // Only the structure itself is removed from the text list (non-recursively),
                // because its kept descendants are still in the tree.
                CustomText.RemoveFragment(delete, false);
            }
            else
            {
                // Deleting the root rebuilds the flat fragment list from scratch. The kept subtree
                // becomes the new root, or an empty linear fragment is added so the equation
                // always has a root.
                CustomText.ClearFragments();
                if (maintain != null)
                {
                    maintain.Parent = null;
                    CustomText.AddTreeToList(maintain);
                }
                else
                    CustomText.AddFragment(new LinearFragment(null, this));
            }

            // Formatting from 0 is needed because fragment indices and levels may have shifted
            // anywhere in the list.
            CustomText.FormatText(0);

            // If the caret's fragment survived, only its stored fragment index needs refreshing.
            // Otherwise the caret is placed into the kept fragment or the parent. If both refuse
            // it, it is rebuilt with CaretDestroy and CaretGain.
            if (maintain == CaretEquationFragment || rejoined)
            {
                // don't need to move caret
                FixCaretFragmentIndices();
                CaretRealculateCoordinates();
            }
            else if (maintain == null && upLevel != null)
                upLevel.NavigateIn(Direction.Left, Caret, false);
            else if (maintain == null || maintain.NavigateIn(Direction.Left, Caret, false) == VerbResult.Rejected)
            {
                CaretDestroy();
                CaretGain();
            }
        }

        /// <summary>
        /// Inserts typed text at the caret. If a selection exists, it is deleted first so the
        /// typing replaces it.
        /// </summary>
        private VerbResult EquationTextType2(string text, GlyphTypes glyphType)
        {
            // Newlines are normalised to carriage returns before insertion.
            text = text.Replace('\n', '\r');
            bool deletedSelection = false;

            if (HasSelection)
            {
                deletedSelection = true;
                if (DeleteSelection() != VerbResult.Continuing)
                    return VerbResult.Unexpected;
            }
            else if (text == "/" && CaretEquationFragment is LinearFragment)
            {
                string fragText = CaretEquationFragment.Text;
                // Typing "/" directly after an existing "/" in linear text removes that first
                // slash and runs the divide verb. A double slash therefore builds a division
                // structure.
                if (Caret.CharacterOffset > 0 && fragText[Caret.CharacterOffset - 1] == '/')
                {
                    EquationTextDelete(-1);
                    return DoGlobalVerb(Functions.Codes.EquationDivide, null);
                }
            }
            VerbResult result = CaretEquationFragment.InsertText2(text, glyphType);
            // Layout is redone when the insertion succeeded, and also after a selection deletion,
            // because the tree has changed even if the insertion itself did nothing.
            if (result == VerbResult.Continuing || deletedSelection)
            {
                Text.FormatText(Caret.FragmentIndex);
                CaretRealculateCoordinates();
            }
            return deletedSelection ? VerbResult.Continuing : result;
        }

        /// <summary>
        /// A typed closing bracket only steps the caret right out of the enclosing bracket
        /// fragment. This happens only when the caret is at the trailing end of the bracket's
        /// content; in every other case the keystroke is ignored.
        /// </summary>
        private VerbResult TypeClosingBracket()
        {
            ClearSelection();
            if (!(CaretEquationFragment.Parent is BracketFragment))
                return VerbResult.Unchanged; // ignore typed closing bracket
            if (Caret.CharacterOffset != CaretEquationFragment.GetTrailingLocation().CharacterOffset)
                return VerbResult.Unchanged; // ignore typed closing bracket
            return CaretNavigate(Direction.Right);
        }

        /// <summary>
        /// Removes everything between SelectionRange[0] and SelectionRange[1]. It relies on
        /// SelectTextTo having ordered the range so that index 0 is the start and its fragment is
        /// the subtree being replaced.
        /// </summary>
        private VerbResult DeleteSelection()
        {
            // Each end fragment is prepared at its own location, with the opposite end passed as
            // the other bound, before any relinking.
            SelectionFragment(0).PrepareForInsertion(SelectionRange[0], SelectionRange[1]);
            SelectionFragment(1).PrepareForInsertion(SelectionRange[1], SelectionRange[0], false);

            // After preparation the two ends may coincide. In that case there is nothing to
            // remove, and only the selection state is cleared.
            if (SelectionRange[1].Equals(SelectionRange[0]))
            {
                // empty selection
                ClearSelection();
                return VerbResult.Continuing;
            }

            // lift out any text remaining from end fragment as a whole, strip off tree below
            EquationFragment subsume = SelectionFragment(1).Children[0];
            if (subsume != null)
            {
                subsume.Parent.Children[0] = null;
                subsume.Parent = SelectionFragment(0).Parent;
            }

            var lowerF = SelectionFragment(0);

            // remove anything between locations: replace with child, or linear if neither given
            if (lowerF.Parent != null)
            {
                int index = lowerF.Parent.IndexOf(lowerF);
                // If nothing follows the selection but the parent slot must be filled, a new empty
                // linear fragment is created to fill it.
                if (subsume == null && lowerF.Parent.ChildRequired(index))
                {
                    subsume = new LinearFragment(lowerF.Parent, this);
                    CustomText.AddFragment(subsume);
                }
                lowerF.Parent.Children[index] = subsume;
            }

            // remove selection fragment from text representation
            if (lowerF.Index > 0)
            {
                // A non-root start fragment is removed from the text list together with its
                // subtree.
                CustomText.RemoveFragment(lowerF, true);
            }
            else
            {
                // When the selection starts at the root, the whole list is rebuilt from the
                // surviving continuation, or from a single empty linear fragment.
                CustomText.ClearFragments();
                if (subsume == null)
                    CustomText.AddFragment(new LinearFragment(null, this));
                else
                    CustomText.AddTreeToList(subsume);
            }

            // Text levels are reset from the root down because fragments may have moved to
            // different nesting depths.
            Root.TextLevel = 0;
            Root.ResetTextLevels();
            CustomText.FormatText(0);
            ReattachCaretAfter(SelectionFragment(0).Parent);

            return VerbResult.Continuing;
        }

        /// <summary>
        /// Places the caret at the start of the given fragment's first child, or at the root's
        /// start if the fragment is null. It falls back to the right edge of the fragment itself.
        /// If neither position is possible, the caret is recreated.
        /// </summary>
        private void ReattachCaretAfter(EquationFragment fragment)
        {
            ClearSelection();
            EquationFragment attach;
            if (fragment == null)
                attach = CustomText[0]; // take root
            else
                attach = fragment.Children[0]; // take first child

            if (attach != null)
            {
                // put caret in first available position of that fragment
                
                float x = 0;
                // Starting x at 0 asks for the leftmost caret position. A negative index means the
                // fragment offers no caret position at all.
                int characterIndex = attach.CaretCharacterFromX(ref x);
                if (characterIndex >= 0)
                {
                    // if available, put caret in position there
                    SetCaret(attach, characterIndex, true);
                    return;
                }
            }

            // cannot put caret here at all, put opposite
            if (fragment != null)
            {
                // Using the fragment's full width as x picks its rightmost caret position.
                float x2 = fragment.Bounds.Width;
                int index = fragment.CaretCharacterFromX(ref x2);
                if (index >= 0)
                {
                    SetCaret(fragment, index, true);
                    return;
                }
            }
            
            // something's wrong so don't even attempt to move caret
            CaretLose();
            CaretGain();
        }

        /// <summary>
        /// Moves the caret to the end of the current line. It follows the Children[0] continuation
        /// chain to its last fragment and asks that fragment to take the caret.
        /// </summary>
        private VerbResult GoEnd() {
            ClearSelection();
            var test = (EquationFragment)Caret.Fragment; var parentStart = test;
            int characterStart = Caret.CharacterOffset;
            while (test.Children[0] != null) {
                test = test.Children[0];
            }

            test.NavigateIn(Direction.Left, Caret, false);

            // hack to get past invisible non-content child barriers
            if (Caret.Fragment == parentStart && Caret.CharacterOffset == characterStart &&
               test.Parent != null && test.Parent.IndexOf(test) != 0)
            {
                test = test.Parent;
                while (test.Children[0] != null)
                    test = test.Children[0];
                test.NavigateIn(Direction.Left, Caret, false);
            }
            // Unexpected reports a keypress that moved nothing. Unchanged means the caret moved
            // but the content was not edited.
            if (parentStart == Caret.Fragment && Caret.CharacterOffset == characterStart)
                return VerbResult.Unexpected;
            CaretRealculateCoordinates();
            return VerbResult.Unchanged;
        }

        /// <summary>
        /// Moves the caret to the start of the line. It climbs the parents while each one treats
        /// the current fragment as linear content, then asks the topmost such fragment to take the
        /// caret.
        /// </summary>
        internal VerbResult GoHome() {
            ClearSelection();
            var test = (EquationFragment)Caret.Fragment; var parentStart = test;
            int characterStart = Caret.CharacterOffset;
            while (test.Parent != null && test.Parent.TreatChildAsLinear(test)) {
                test = test.Parent;
            }
            test.NavigateIn(Direction.Right, Caret, false);
			
			// hack to get past invisible non-content child barriers
			if (Caret.Fragment == parentStart && Caret.CharacterOffset == characterStart && 
			   test.Parent != null) {
				test = test.Parent;
				while(test.Children[0] != null)
					test = test.Children[0];
				test.NavigateIn(Direction.Right, Caret, false);
			}
			if (parentStart == Caret.Fragment && Caret.CharacterOffset == characterStart)
				return VerbResult.Unexpected;
			CaretRealculateCoordinates();
			return VerbResult.Unchanged;
        }

        #endregion

        /// <summary>
        /// Caret placement in this class must go through TextLocation-based setters, so the
        /// inherited character-only setter always throws.
        /// </summary>
        [Obsolete("Use SetLocation instead within Equation")]
        protected new void SetCaretCharacter(int character, bool invalidate, bool forceDisplay)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Wraps a fragment and offset in a TextLocation and makes it the caret.
        /// </summary>
        private void SetCaret(Fragment fragment, int characterOffset, bool forceDisplay)
        {
            SetCaretLocation(new TextLocation(fragment, characterOffset, this), forceDisplay);
        }
        /// <summary>
        /// Replaces the location that fills the same role as `location` (caret, selection end and
        /// so on) with a new position.
        /// </summary>
        private void SetLocationIndex(Fragment fragment, int characterOffset, TextLocation location)
        {
            SetLocation(location.Purpose, new TextLocation(fragment, characterOffset, this));
        }

        /// <summary>
        /// Stores a location into the slot named by its purpose. Purpose Other is stored nowhere,
        /// and an unknown purpose throws ArgumentException.
        /// </summary>
        private static void SetLocation(TextLocation.Purposes purpose, TextLocation location)
        {
            location.Purpose = purpose;
            switch (location.Purpose)
            {
                case TextLocation.Purposes.Caret:
                    Caret = location;
                    break;
                case TextLocation.Purposes.Selection:
                    SelectionLocation = location;
                    break;
                case TextLocation.Purposes.SelectionRange0:
                    SelectionRange[0] = location;
                    break;
                case TextLocation.Purposes.SelectionRange1:
                    SelectionRange[1] = location;
                    break;
                case TextLocation.Purposes.Other:
                    break;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Leaves the caret at SelectionRange[1], the ordered end of the range, which is not
        /// necessarily the point the user dragged to.
        /// </summary>
        private void CollapseSelectionToEnd()
        {
            if (!HasSelection) return;
            SetLocation(TextLocation.Purposes.Caret, SelectionRange[1]);
            ClearSelection();
        }

        /// <summary>
        /// Extends the selection from the caret to `location` and converts the two points into an
        /// ordered SelectionRange. Where the points lie in different branches of the tree, the
        /// range is widened to a whole structure.
        /// </summary>
        internal override void SelectTextTo(TextLocation location)
        {
            LoseCode();
            g_bolShowSelectionMarker = false;
            if (SelectionLocation.IsValid) Text?.InvalidateSelection();
            SelectionLocation = location.SetPurpose(TextLocation.Purposes.Selection);

            // These are the root-to-leaf paths of the caret and selection fragments. Their common
            // prefix ends at the deepest fragment containing both.
            var hierarchy = new[]
            {
                FragmentSequenceFromTop((EquationFragment)Caret.Fragment),
                FragmentSequenceFromTop((EquationFragment)SelectionLocation.Fragment)
            };

            int commonIndex = 0;
            int maxCommon = Math.Min(hierarchy[0].Count, hierarchy[1].Count);
            while (commonIndex < maxCommon && hierarchy[0][commonIndex] == hierarchy[1][commonIndex])
                commonIndex++;

            var commonAncestry = hierarchy[0][commonIndex - 1];
            // After trimming, each list holds only the steps below the common ancestor. An empty
            // list means that point lies in the ancestor itself.
            hierarchy[0].RemoveRange(0, commonIndex);
            hierarchy[1].RemoveRange(0, commonIndex);
            bool[] surroundsCommon = {false, false};

            for (int i = 0; i <= 1; i++)
            {
                // A path that continues into the ancestor's Children[0] runs along its
                // continuation. Such a point extends the same line rather than sitting inside a
                // structural part.
                if (hierarchy[i].Any() && commonAncestry.IndexOf(hierarchy[i][0]) == 0) surroundsCommon[i] = true;
            }

            // Both points lie in the same fragment, so the range is ordered by offset. For
            // example, a caret at 5 and a location at 2 give the range 2 to 5.
            if (!hierarchy[0].Any() && !hierarchy[1].Any())
            {
                SelectionRange[0] = new TextLocation(commonAncestry,
                    Math.Min(location.CharacterOffset, Caret.CharacterOffset), this);
                SelectionRange[1] = new TextLocation(commonAncestry,
                    Math.Max(location.CharacterOffset, Caret.CharacterOffset), this);
            }
            else
            {
                // differing hierarchies
                if (!surroundsCommon[0] && !surroundsCommon[1])
                {
                    // Both points are inside structural children, so the selection covers the
                    // whole common fragment.
                    SelectionRange[0] = new TextLocation(commonAncestry, 0, this);
                    SelectionRange[1] = commonAncestry.GetTrailingLocation();
                }
                else if (surroundsCommon[0] && surroundsCommon[1])
                {
                    // Both points continue along the line. The point nearer the ancestor, or the
                    // lower offset when both are equally deep, becomes the start. The hierarchy
                    // lists are swapped so that hierarchy[1] always belongs to the range end.
                    if (hierarchy[0].Count < hierarchy[1].Count ||
                        hierarchy[0].Count() == hierarchy[1].Count() &&
                        Caret.CharacterOffset <= SelectionLocation.CharacterOffset)
                    {
                        SelectionRange[0] = new TextLocation(commonAncestry, Caret.CharacterOffset, this);
                        SelectionRange[1] = SelectionLocation;
                    }
                    else
                    {
                        SelectionRange[0] = new TextLocation(commonAncestry, SelectionLocation.CharacterOffset, this);
                        SelectionRange[1] = Caret;
                        Array.Reverse(hierarchy);
                    }
                }
                else
                {
                    int selectionCharacter = 0;

                    // surrounding ancestry, use non empty if one exists, otherwise select whole location
                    if (!hierarchy[0].Any())
                        selectionCharacter = Caret.CharacterOffset;
                    else if (!hierarchy[1].Any())
                        selectionCharacter = SelectionLocation.CharacterOffset;
                    
                    // ensures offset is in scope for new fragment
                    selectionCharacter = Math.Max(Math.Min(commonAncestry.Text.Length, selectionCharacter), 0);
                    SelectionRange[0] = new TextLocation(commonAncestry, selectionCharacter, this);

                    // The point whose path continues along the line becomes the range end, and its
                    // path is moved into hierarchy[1].
                    if (surroundsCommon[0])
                    {
                        SelectionRange[1] = Caret;
                        Array.Reverse(hierarchy);
                    }
                    else
                        SelectionRange[1] = SelectionLocation;
                }
            }

            // no space in parent, but halting text at level above
            if (surroundsCommon[0] || surroundsCommon[1])
                if (hierarchy[1].Count > 0)
                {
                    // Walks down the end point's path from the ancestor. At the first step into a
                    // non-continuation child, the end is clipped to the trailing location of the
                    // branch reached so far. This stops the range before a structure it would only
                    // partly cover.
                    var branch = commonAncestry;
                    for (int child = 0; child <= hierarchy[1].Count - 1; child++)
                    {
                        // only interested if fragment in hierarchy is not first child of parent (contiguous with common branch)
                        var nextFragment = hierarchy[1][child];
                        if (nextFragment != branch.Children[0])
                        {
                            SelectionRange[1] = branch.GetTrailingLocation();
                            break;
                        }
                        branch = nextFragment;
                    }
                }

            // Purposes are set last because the assignments above may have copied the caret or the
            // anchor with their own purposes.
            SelectionRange[0].Purpose = TextLocation.Purposes.SelectionRange0;
            SelectionRange[1].Purpose = TextLocation.Purposes.SelectionRange1;
            Text?.InvalidateSelection();
        }

        [DebuggerStepThrough]
        private EquationFragment SelectionFragment(int index)
        {
            return (EquationFragment)SelectionRange[index].Fragment;
        }

        /// <summary>
        /// Returns the chain of fragments from the root down to the given fragment, root first.
        /// </summary>
        private List<EquationFragment> FragmentSequenceFromTop(EquationFragment fragment)
        {
            var hierarchy = new List<EquationFragment>();
            while (fragment != null)
            {
                hierarchy.Add(fragment);
                fragment = fragment.Parent;
            }
            hierarchy.Reverse();
            return hierarchy;
        }

        /// <summary>
        /// Fills a fragment's bounds with the selection colour, then does the same for its
        /// children. The continuation (Children[0]) is included only when includeLinear is set,
        /// while structural children are always included, with their continuations.
        /// </summary>
        private void DrawFragmentSelection(EquationFragment fragment, Canvas gr, bool drawThis, bool includeLinear)
        {
            if (drawThis)
            {
                using (var fill = gr.CreateFill(Color.LightBlue))
                {
                    gr.Rectangle(fragment.Bounds, null, fill);
                }
            }

            if (includeLinear && fragment.Children.Length > 0 && fragment.Children[0] != null)
                DrawFragmentSelection(fragment.Children[0], gr, true, true);

            for (int child = 1; child <= fragment.Children.Length - 1; child++)
            {
                if (fragment.Children[child] != null)
                    DrawFragmentSelection(fragment.Children[child], gr, true, true);
            }
        }

        /// <summary>
        /// Extends or shrinks the selection by one step in the given direction. The anchor stays at
        /// the caret, and SelectionLocation moves.
        /// </summary>
        private void SelectionNavigate(Direction direction)
        {
            if (Caret.Fragment == null)
            {
                PlatformUtilities.LogSubError("CaretNavigateFragment: Caret fragment is null");
                return;
            }

            // only grab new selection point if this is the first key press
            if (!HasSelection)
                SelectionLocation = Caret.SetPurpose(TextLocation.Purposes.Selection);

            var location = ((EquationFragment)SelectionLocation.Fragment).Navigate(direction, SelectionLocation);

            // Moving the selection end back onto the caret leaves an empty selection, so it is
            // cleared instead.
            if (SelectionLocation.Equals(Caret))
                ClearSelection();
            else
            {
                SelectTextTo(SelectionLocation);
                g_bolShowSelectionMarker = true;

                // Forces the caret into its visible phase and invalidates both ends, so the new
                // selection shows at once instead of waiting for the blink timer.
                if (!TextEngine.g_CaretAnimateState)
                {
                    TextEngine.g_CaretAnimateState = true;
                    TextEngine.g_CaretSkipAnimate = true;
                    TextEngine.CaretInvalidate(Caret);
                    TextEngine.CaretInvalidate(SelectionLocation);
                }
                Parent.NotifyIndirectChange(this, ChangeAffects.Diagnostic);
            }
        }

        /// <summary>
        /// Bounds are the text bounds widened to cover the code box and hash box whenever they are
        /// shown.
        /// </summary>
        protected override RectangleF CalculateBounds()
        {
            RectangleF union = CalculateTextBounds(false);

            if (!g_CodesBoxBounds.IsEmpty)
                union = RectangleF.Union(union, g_CodesBoxBounds);

            if (!g_HashBoxBounds.IsEmpty)
                union = RectangleF.Union(union, g_HashBoxBounds);

            return union;
        }

        public override RectangleF RefreshBounds(bool withShadow = false)
        {
            RectangleF union = base.RefreshBounds(withShadow);

            if (!g_CodesBoxBounds.IsEmpty)
                union = RectangleF.Union(union, g_CodesBoxBounds);

            if (!g_HashBoxBounds.IsEmpty)
                union = RectangleF.Union(union, g_HashBoxBounds);

            // When both boxes are present, the union grows by one unit on each side.
            if (!g_CodesBoxBounds.IsEmpty && !g_HashBoxBounds.IsEmpty)
                union.Inflate(1, 1);

            return union;
        }

        /// <summary>
        /// While the caret is in this equation, every point counts as a hit, so clicks stay with
        /// the editor.
        /// </summary>
        public override bool HitTestDetailed(PointF click, float scale, bool treatAsFilled)
        {
            if (HasCaret) return true;
            return TextHitTest(click);
        }

        /// <summary>
        /// Transforms the origin, every fragment's bounds and total bounds, and the cached shape
        /// bounds, so that no re-layout is needed.
        /// </summary>
        public override void ApplyTransformation(Transformation transformation)
        {
            base.ApplyTransformation(transformation);
            transformation.TransformPoint(ref m_Origin);
            foreach (var fragment in CustomText.Fragments)
            {
                var fragmentBounds = fragment.Bounds;
                fragmentBounds = transformation.TransformRectangle(fragmentBounds);
                fragment.Bounds = fragmentBounds;
                fragmentBounds = fragment.TotalBounds;
                fragmentBounds = transformation.TransformRectangle(fragmentBounds);
                fragment.TotalBounds = fragmentBounds;
            }
            m_Bounds = transformation.TransformRectangle(m_Bounds);
        }

        /// <summary>
        /// Equations offer no grab handles.
        /// </summary>
        public override List<GrabSpot> GetGrabSpots(float scale)
        {
            return new List<GrabSpot>();
        }

        /// <summary>
        /// Finds the nearest equation in the same container on the side given by `direction`,
        /// judged by the sign of the vertical difference between centres. Returns null if the
        /// parent is not a shape container or no candidate qualifies.
        /// </summary>
        private Equation FindPreviousEquation(int direction)
        {
            if (!(Parent is IShapeContainer))
                return null;
            Equation last = null;
            foreach (var otherEq in ((IShapeContainer)Parent).OfType<Equation>())
            {
                var otherCentre = Geometry.Centre(otherEq.Bounds);
                if (Math.Sign(otherCentre.Y - Geometry.Centre(Bounds).Y) == direction)
                {
                    // A candidate must overlap horizontally: either its centre lies within this
                    // equation's horizontal span, or this equation's centre lies within the
                    // candidate's span.
                    if (!(otherCentre.X >= Bounds.X && otherCentre.X <= Bounds.Right))
                        if (!(Geometry.Centre(Bounds).X >= otherEq.Bounds.X &&
                            Geometry.Centre(Bounds).X <= otherEq.Bounds.Right))
                            continue;
                    if (last != null)
                    {
                        // A later candidate replaces the current best only if it lies between that
                        // best and this equation. For example, with direction 1, centres at 50
                        // then 30 give 30 minus 50 = a negative sign = -direction, so 30 wins.
                        if (Math.Sign(otherCentre.Y - Geometry.Centre(last.Bounds).Y) != -direction)
                            continue;
                    }
                    last = otherEq;
                }
            }
            return last;
        }

        protected override void PrepareHighlight(DrawResources resources)
        {
            // No highlight is drawn while the equation is being edited.
            if (HasCaret) return;

            base.PrepareHighlight(resources);
            resources.TextBoundsPen = resources.Graphics.CreateStroke(Shape.CurrentHighlightColour,
                resources.HIGHLIGHTEXTRAWIDTH);
            resources.MainPen = resources.Graphics.CreateStroke(Shape.CurrentHighlightColour,
                LINEWIDTH + resources.HIGHLIGHTEXTRAWIDTH);
            resources.MainPen.LineJoin = LineJoin.Round;
        }

        protected override void PrepareDraw(DrawResources resources)
        {
            base.PrepareDraw(resources);
            DefaultPrepareDrawForText(resources);
            resources.MainPen = resources.Graphics.CreateStroke(Color.Black, LINEWIDTH, resources.EdgeAlpha);
            resources.MainPen.LineJoin = LineJoin.Round;
            // The selection buffer gets a half-transparent dark fill.
            if (resources.Buffer == InvalidationBuffer.Selection)
                resources.CustomBrush = resources.Graphics.CreateFill(Color.FromArgb(128, 0x11, 0x11, 0x12));
        }

        /// <summary>
        /// Draws the selection background, every fragment's text, and the caret bar. In code mode
        /// it also draws the code box, in the selection and current buffers only.
        /// </summary>
        protected override void DrawLabel(Canvas gr, DrawResources resources)
        {
            if (resources.TextBrush == null && resources.CustomPen == null) return;

            if (resources.TextBrush != null)
            {
                if (HasSelection && resources.Buffer == InvalidationBuffer.Base)
                    Text.DrawTextSelection(gr, resources);

                if (Text?.Fragments != null)
                foreach (var fragment in CustomText.Fragments)
                {
                    fragment.DrawText(gr, resources);
                }

                // The caret is a bar 0.7 units wide and one line high. It is drawn only in the
                // blink's visible phase, in the focal view, and outside code mode.
                if (CaretShape == this && TextEngine.g_CaretAnimateState && resources.ViewIsFocal && !InCode)
                    gr.Rectangle(Caret.Location.X, Caret.Location.Y, 0.7f, Caret.LineHeight,
                        null, gr.BlackBrush);

            }

            if (InCode)
                if (resources.Buffer == InvalidationBuffer.Selection ||
                    resources.Buffer == InvalidationBuffer.Current)
                    DrawCodes(gr, resources);
        }

        #region Font functions

        /// <summary>
        /// Returns a cached font for a text level and glyph type. The cache key is level + type *
        /// 100, so level -1 with type 2 gives key 199. Levels below -4 share the -4 font.
        /// </summary>
        private Font GetFont2(int level, GlyphTypes type, float sizeReduce = 0)
        {
            int typeOffset = (int)type * 100;

            level = Math.Max(level, -4);

            if (m_Fonts.ContainsKey(level + typeOffset))
                return m_Fonts[level + typeOffset];

            float size = TextStyle.Size;

            // Each level scales the base size by FONTRATIO raised to the level, so negative levels
            // multiply by the inverse ratio.
            if (level != 0)
                size *= (float)(Math.Pow(FONTRATIO, level));
            // The default divisor is the system DPI divided by 25.4, which is pixels per
            // millimetre; at 96 DPI this gives about 3.78. sizeReduce is not part of the cache
            // key, so a cached font is returned whatever divisor is passed later.
            if (sizeReduce <= 0)
                sizeReduce = 1f * GraphicsUtilities.SystemDPI / 25.4f;
            size /= sizeReduce;

            var font = new Font(GetFontFamily(type), size, GetFontStyle(type));
            m_Fonts.Add(level + typeOffset, font);

            return font;
        }

        private FontFamily GetFontFamily(GlyphTypes type)
        {
            switch (type)
            {
                case GlyphTypes.Standard:
                    // A new FontFamily is created for a named face on every call. EnsureMetrics
                    // disposes it after use, and the other families are shared.
                    if (!string.IsNullOrEmpty(TextStyle.Face))
                        return new FontFamily(TextStyle.Face);
                    else
                        return FontFamily.GenericSansSerif;
                case GlyphTypes.SymbolFont:
                    return SymbolFamily;
                case GlyphTypes.TimesItalic:
                    return TimesFamily;
                case GlyphTypes.Other:
                    EnsureGlyphSupport();
                    return m_Glyph;
            }
            throw new ArgumentException();
        }

        private FontStyle GetFontStyle(GlyphTypes type)
        {
            if (type == GlyphTypes.TimesItalic)
                return FontStyle.Italic;
            return TextStyle.Style;
        }

        /// <summary>
        /// Caches ascent, descent and line spacing, scaled to USEEMSIZE, for one glyph type. A
        /// positive line spacing marks the entry as already computed.
        /// </summary>
        private void EnsureMetrics(GlyphTypes glyphType)
        {
            int type = (int)glyphType;
            if (m_LineSpacing[type] > 0)
                return;

            FontFamily family = GetFontFamily(glyphType);
            FontStyle style = GetFontStyle(glyphType);
            int emHeight = family.GetEmHeight(style);
            m_Ascent[type] = (family.GetCellAscent(style) * USEEMSIZE) / emHeight;
            m_Descent[type] = (family.GetCellDescent(style) * USEEMSIZE) / emHeight;
            m_LineSpacing[type] = (family.GetLineSpacing(style) * USEEMSIZE) / emHeight;
            if (glyphType == GlyphTypes.Standard && !string.IsNullOrEmpty(TextStyle.Face))
                family.Dispose();
        }

        private void FontStyleChangedAffectingMetrics()
        {
            // Zeroing the Standard line spacing makes the next EnsureMetrics call recompute
            // metrics for the new style.
            m_LineSpacing[(int)GlyphTypes.Standard] = 0;
        }

        /// <summary>
        /// Loads the extended glyph font family once per process into a static field. It first
        /// looks for an installed family by name, then falls back to font bytes stored under the
        /// key "glyph", and finally to the generic serif family if those bytes cannot be read.
        /// </summary>
        private static void EnsureGlyphSupport()
        {
            if (m_Glyph != null)
                return;
            using (var col = new System.Drawing.Text.InstalledFontCollection())
            {
                m_Glyph = col.Families.FirstOrDefault(x =>
                    string.Equals(x.Name, "Cambria Math", StringComparison.InvariantCultureIgnoreCase));
                if (m_Glyph == null)
                {
                    try
                    {
                        var cambria = Splash.Licence.Encryption.GetEncryptedFile("glyph");
                        m_Glyph = FontFromBytes(cambria);
                    }
                    catch (Exception ex) when (ex is IOException || ex is KeyNotFoundException) { m_Glyph = FontFamily.GenericSerif; }
                }
            }
        }

        /// <summary>
        /// Copies the bytes into unmanaged memory and registers them with a private font
        /// collection. The memory pointer is held in a static field because GDI+ reads memory fonts
        /// from that buffer while they are in use.
        /// </summary>
        internal static FontFamily FontFromBytes(byte[] data)
        {
            var col = new System.Drawing.Text.PrivateFontCollection();
            m_ptrGlyphData = Marshal.AllocCoTaskMem(data.Length);
            Marshal.Copy(data, 0, m_ptrGlyphData, data.Length);
            col.AddMemoryFont(m_ptrGlyphData, data.Length);
            return col.Families[0];
        }

        internal static Stream GetGlyphStream()
        {
            return new MemoryStream(Splash.Licence.Encryption.GetEncryptedFile("glyph"));
        }

        /// <summary>
        /// Draws one character centred in a 32 by 32 box, using the glyph font at size 18 with
        /// antialiasing.
        /// </summary>
        public static void RenderSampleGlyph(Graphics gr, char ch)
        {
            EnsureGlyphSupport();
            using (var font = new Font(m_Glyph, 18))
            {
                gr.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                gr.DrawString(ch.ToString(), font, Brushes.Black, new Rectangle(0, 0, 32, 32), GraphicsUtilities.StringFormatCentreCentre);
            }
        }

        /// <summary>
        /// Returns a new 14-point glyph font. The caller owns it and must dispose it.
        /// </summary>
        internal static object GetGlyphSupport()
        {
            EnsureGlyphSupport(); return new Font(m_Glyph, 14);
        }

        #endregion

        /// <summary>
        /// Draws the optional bounds outline and every fragment. In the selection buffer it also
        /// outlines, with a dotted purple rectangle, the structure that contains the caret.
        /// </summary>
        protected override void InternalDraw(Canvas gr, DrawResources resources)
        {
            if (resources.TextBoundsPen != null)
                gr.Rectangle(Bounds, resources.TextBoundsPen);

            if (Text?.Count > 0)
            {
                foreach (var fragment in CustomText.Fragments)
                {
                    fragment.Draw(gr, resources);
                }

                if (HasCaret && resources.Buffer == InvalidationBuffer.Selection)
                {
                    var parent = Caret.Fragment as EquationFragment;
                    var hea = parent;
                    // Climbs while the fragment is its parent's Children[0], reaching the head of
                    // the caret's continuation chain. The head's parent is the enclosing
                    // structure.
                    while (hea != null && hea.Parent?.Children?[0] == hea)
                        hea = hea.Parent;
                    var higher = hea?.Parent;
                    // The outline is skipped when the enclosing fragment is linear or the chain is
                    // only that fragment's continuation. The rectangle leaves out the structure's
                    // own continuation.
                    if (higher != null && !hea.IsContinuationDescendantOf(higher) && !higher.IsLinearFragment)
                        using (var stroke = gr.CreateStroke(Color.FromArgb(128, Color.MediumPurple), 0.8f))
                        {
                            stroke.DashStyle = DashStyle.Dot;
                            gr.Rectangle(higher.GetTotalBoundsWithoutContinuation(), stroke, null);
                        }
                }
            }
        }

        protected override void ReleaseDraw()
        {
            base.ReleaseDraw();
            // Cached fonts are disposed and the cache is emptied, so GetFont2 builds new fonts on
            // the next draw.
            foreach (var font in m_Fonts.Values)
            {
                font.Dispose();
            }
            m_Fonts.Clear();
        }

        #region Properties

        private float GetAscentFraction(GlyphTypes glyphType)
        {
            EnsureMetrics(glyphType);
            // Gives the share of the line height above the baseline. For example, an ascent of 80
            // and a descent of 20 give 0.8.
            return (float)m_Ascent[(int)glyphType] / (float)(m_Ascent[(int)glyphType] + m_Descent[(int)glyphType]);
        }
        #endregion

        #region Initialisation

        /// <summary>
        /// Copies the origin, cached bounds, number-grid flag and the whole fragment list from
        /// another equation, after the base shape's data.
        /// </summary>
        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            var eq = (Equation)other;

            m_Origin = eq.m_Origin;
            m_Bounds = eq.Bounds;
            m_FromNumbers = eq.m_FromNumbers;

            CustomText.CopyFragmentsFrom(eq.CustomText);
        }

        #endregion
    }
}
