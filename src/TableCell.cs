/*
 * Represents one cell of a Table: a flow container that lays out its contents right then down and
 * clips what overflows. It places CellText contents by a horizontal and a vertical alignment held
 * in the nested CellStyleC. FinishLine shifts each item inside its line and records the line, and
 * PositionAdjustment then shifts the whole block vertically inside the cell. Grab spots and grab
 * moves are passed to the parent Table. Alignment changes are pushed down to the CellTexts and,
 * unless applied page-wide, followed by a new layout. Save and Load handle the base data first and
 * then the two alignments.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using Splash.Functions;

namespace Splash
{
    //
    // Note: a TableCell has its text positioning data stored in an
    // object of type CellStyleC. This includes only the styles
    // StringAlignment and VerticalAlignment.
    //
    public class TableCell : Flow
    {
        /// <summary>
        /// Style holding only the two alignments. ParameterValue and SetParameterValue throw for
        /// any other parameter, matching ApplicableParameters.
        /// </summary>
        public class CellStyleC : StyleBase
        {
            /// <summary>
            /// Both alignments default to centred.
            /// </summary>
            public StringAlignment Alignment = StringAlignment.Center;
            public StringAlignment VerticalAlignment = StringAlignment.Center;

            #region Interface
            public override int ParameterValue(Parameters parameter)
            {
                switch (parameter)
                {
                    case Parameters.TextAlignment:
                        return (int)Alignment;

                    case Parameters.TextVerticalAlignment:
                        return (int)VerticalAlignment;
                }

                // Reached for any parameter other than the two alignments.
                throw new InvalidOperationException();
            }
            public override void SetParameterValue(int value, Parameters parameter, StyleBase.Reason reason)
            {
                switch (parameter)
                {
                    case Parameters.TextAlignment:
                        Alignment = (StringAlignment)value;
                        break;

                    case Parameters.TextVerticalAlignment:
                        VerticalAlignment = (StringAlignment)value;
                        break;

                    default:
                        throw new InvalidOperationException();
                }
            }
            public override void CopyFrom(StyleBase other)
            {
                // The cast throws InvalidCastException when other is a different style type,
                // whereas IdenticalTo returns false for it.
                CellStyleC oth = (CellStyleC)other;
                Alignment = oth.Alignment;
                VerticalAlignment = oth.VerticalAlignment;
            }
            public override Parameters[] ApplicableParameters()
            {
                return new Parameters[]{ Parameters.TextAlignment, Parameters.TextVerticalAlignment };
            }
            public override bool IdenticalTo(StyleBase other)
            {
                CellStyleC oth = other as CellStyleC;
                if (oth == null)
                    return false;

                return Alignment == oth.Alignment && VerticalAlignment == oth.VerticalAlignment;
            }

            public void Save(DataWriter writer)
            {
                // Written as two ints, Alignment first. Load reads them back in the same order, so
                // the two methods must change together.
                writer.Write((int)Alignment);
                writer.Write((int)VerticalAlignment);
            }
            public void Load(DataReader reader)
            {
                Alignment = (StringAlignment)reader.ReadInt32();
                VerticalAlignment = (StringAlignment)reader.ReadInt32();
            }
            #endregion
        }
        /// <summary>
        /// Each cell owns its alignment style, and StyleObjectForParameter hands it out for the two
        /// alignment parameters.
        /// </summary>
        private CellStyleC m_CellStyle = new CellStyleC();

        /// <summary>
        /// The cast assumes the parent is a Table, as CreateForTable sets it. Any other parent
        /// makes the cast throw.
        /// </summary>
        internal Table Table { get { return (Table)Parent; } }

        public TableCell()
        {
            // Content that does not fit is clipped rather than drawn outside the cell.
            Overflow = Container.OverflowModes.Clip;
        }

        public static TableCell CreateForTable(Table table)
        {
            TableCell c = new TableCell();
            c.Parent = table;
            c.Direction = Flow.Directions.RightThenDown;
            // The cell takes the table's fill colour but an empty pattern.
            c.FillStyle.Colour = table.FillStyle.Colour;
            c.FillStyle.Pattern = FillStyleC.Patterns.Empty;
            return c;
        }

        #region Provided shape behaviour
        public override Shapes ShapeCode { get { return Shapes.TableCell; } }
        public override AllowedActions Allows
        {
            get
            {
                // Only these four actions are allowed. Nothing is taken from the base's Allows.
                return AllowedActions.TransformMove | AllowedActions.TransformScale | AllowedActions.TransformLinearStretch |
                    AllowedActions.PermittedArea;
            }
        }
        /// <summary>
        /// Adds flags that keep cells out of intersection handling and automatic grab spot moves.
        /// </summary>
        public override GeneralFlags Flags { get { return base.Flags | GeneralFlags.NoIntersections | GeneralFlags.NoAutoMoveGrabspot; } }

        public override PalettePurpose[] GetPalettesToExpand(bool onSelection)
        {
            return new PalettePurpose[] { (PalettePurpose)"Table" };
        }
        public override VerbResult Start(ClickPosition position)
        {
            // Starting a cell interactively is not supported, since cells are built with
            // CreateForTable.
            throw new InvalidOperationException();
        }
        #endregion

        public override List<GrabSpot> GetGrabSpots(float scale)
        {
            // The table decides which handles a cell shows.
            return Table.GetGrabsForCell(this);
        }
        public override bool StartGrabMove(GrabMovement grab)
        {
            GrabTypes grabType = grab.GrabType;
            // Only the top and bottom centre handles can be dragged, and only if the table accepts
            // the move. Because of the &&, the table is not asked about any other handle type.
            return (grabType == GrabTypes.CellTopCentre || grabType == GrabTypes.CellBottomCentre)
                && Table.StartGrabMove(grab);
        }
        protected internal override void DoGrabMove(GrabMovement move)
        {
            // The move is carried out by the table, not by the cell.
            Table.DoGrabMove(move);
        }

        public override bool HitTestDetailed(PointF clickPoint, float scale, bool treatAsFilled)
        {
            // Treated as filled, so a click anywhere inside the cell hits it even though its fill
            // pattern is empty.
            return base.HitTestDetailed(clickPoint, scale, true);
        }

        public override StyleBase StyleObjectForParameter(Parameters parameter, bool applyingDefault = false)
        {
            switch (parameter)
            {
                case Parameters.LineColour:
                case Parameters.LinePattern:
                case Parameters.LineWidth:
                    // The cell has no line style of its own, so line parameters return null.
                    return null;
                case Parameters.TextAlignment:
                case Parameters.TextVerticalAlignment:
                    return m_CellStyle;

                default:
                    return base.StyleObjectForParameter(parameter, applyingDefault);
            }
        }

        // METHOD   :   FinishedModifyingContents
        //
        // ARGUMENTS:   Transaction transaction. -- The transaction in progress, or null.
        //              GrabMovement move. -- The move occurring, or null.
        // PURPOSE  :   This method has been overriden by TableCell. It does nothing for an empty cell.
        //                  First it alters any CellTexts so that they are constrained to the width of the cell.
        //                  Then it copies the vertical alignment of the cell into this flow's Alignment.
        public override void FinishedModifyingContents(Transaction transaction, GrabMovement move = null)
        {
            if (!m_Shapes.Any())
                return;

            // constrain CellTexts
            foreach (CellText text in m_Shapes.OfType<CellText>())
                    text.SetHorizontal(m_Bounds.Left, m_Bounds.Right);

            // Set before the base call, so the layout there uses the cell's current vertical
            // alignment.
            Alignment = m_CellStyle.VerticalAlignment;
            base.FinishedModifyingContents(transaction, move);
        }

        protected override void FinishLine(int first, int last, PointF[] positions, float lineWidth, float length, bool hidden)
        {
            // Free space left along this line. Example: cell length 100 and line length 60 leave
            // 40, so Center moves each item by 20, Far by 40 and Near by nothing.
            float extra = Length(this) - length;

            for (int i = first; i <= last; i++)
            {
                if (hidden)
                    positions[i].X -= 10000;
                else
                {
                    switch (m_CellStyle.VerticalAlignment)
                    {
                        case StringAlignment.Center:
                            // Aligns each item within the line's thickness. A line of 20 and an
                            // item 12 high give +4 for Center, +8 for Far and 0 for Near.
                            positions[i].Y += (lineWidth - m_Shapes[i].Bounds.Height) / 2;
                            break;

                        case StringAlignment.Far:
                            positions[i].Y += lineWidth - m_Shapes[i].Bounds.Height;
                            break;
                    }

                    switch (m_CellStyle.Alignment)
                    {
                        case StringAlignment.Center:
                            positions[i].X += extra / 2;
                            break;

                        case StringAlignment.Far:
                            positions[i].X += extra;
                            break;
                    }
                }
            }

            // Recorded for every line, hidden or not, and PositionAdjustment sums these widths.
            m_Lines.Add(new Line() { FirstIndex = first, Width = lineWidth, Length = length });
        }

        protected override SizeF PositionAdjustment()
        {
            // With no lines there is nothing to shift.
            if (!m_Lines.Any())
                return SizeF.Empty;

            float x = 0;
            // Total height of all lines. Example: two lines of 30 in a cell 100 high give an
            // offset of 20 for Center and 40 for Far.
            float height = m_Lines.Select(L => L.Width).Sum();
            switch (m_CellStyle.VerticalAlignment)
            {
                case StringAlignment.Center:
                    return new SizeF(x, (m_Bounds.Height - height) / 2);

                case StringAlignment.Near:
                    return new SizeF(x, 0);

                case StringAlignment.Far:
                    return new SizeF(x, m_Bounds.Height - height);
            }
            // Reached only for a vertical alignment outside Near, Center and Far, which an int
            // cast in Load or SetParameterValue can store.
            throw new InvalidOperationException();
        }

        public override void SetStyleParameter(Parameters parameter, int newValue, StyleBase.Reason reason)
        {
            base.SetStyleParameter(parameter, newValue, reason);

            switch (parameter)
            {
                case Parameters.TextAlignment:
                case Parameters.TextVerticalAlignment:
                    // Texts receive the change marked as Propagation. A change that already
                    // arrived marked that way is not passed on again.
                    if (reason != StyleBase.Reason.Propagation)
                    {
                        foreach (CellText text in m_Shapes.OfType<CellText>())
                            text.SetStyleParameter(parameter, newValue, StyleBase.Reason.Propagation);
                    }
                    break;
            }

            // Page-wide applications skip the re-layout, while other alignment changes reflow the
            // contents at once.
            if (reason != StyleBase.Reason.ApplyToPage)
            {
                if (parameter == Parameters.TextAlignment || parameter == Parameters.TextVerticalAlignment)
                    FinishedModifyingContents(null);
            }
        }

        /// <summary>
        /// Cells draw no shadow.
        /// </summary>
        public override void DrawShadow(Canvas gr, float scale, float coordScale)
        {
        }
        public override void DrawHighlight(Canvas gr, float scale, float coordScale, Target singleElement)
        {
            DefaultDrawHighlight(gr, scale, coordScale, singleElement);
        }

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            // Set after base.Load, as Overflow is below, so a loaded cell uses right-then-down
            // flow and clipping whatever the base read.
            Direction = Flow.Directions.RightThenDown;

            // Must follow base.Load, matching Save, which writes the cell style after the base
            // data.
            m_CellStyle.Load(reader);
            Overflow = Container.OverflowModes.Clip;
        }
        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            m_CellStyle.Save(writer);
        }
        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            // The cast throws if other is not a TableCell. Apart from the base data, only the
            // alignments are copied.
            TableCell oth = (TableCell)other;
            m_CellStyle.CopyFrom(oth.m_CellStyle);
        }

        #region Labeling
        internal override void AddToFlatList(List<Shape> list, FlatListPurpose purpose)
        {
            // For finding, the cell itself is listed instead of whatever the base would add.
            if (purpose == FlatListPurpose.ForFinding)
                list.Add(this);
            else
                base.AddToFlatList(list, purpose);
        }

        // METHOD   :   SupportsTextLabel
        // PURPOSE  :   This method has been overriden by TableCell to return true always as TableCells internalise their
        //              content shapes and determine their lines accordingly.
        public override bool SupportsTextLabel { get { return true; } }
        // METHOD   :   CreateLabel
        //
        // ARGUMENTS:   TextStyleC currentTextStyle -- The current TextStyle from the Splash.
        //
        // PURPOSE  :   This method has been overriden by TableCell to leave an existing CellText untouched and to take the TextStyle
        //                  of the current default TextStyle object to pass to freshly-generated CellTexts.
        public override Shape CreateLabel(TextStyleC currentTextStyle = null)
        {
            // The last CellText is reused if there is one, with the caret moved into it.
            CellText label = m_Shapes.OfType<CellText>().LastOrDefault();
            if (label != null)
            {
                label.CaretGain();
                label.Text?.CaretHomeEnd(1, false);
                return label;
            }

            Transaction transaction = new Transaction();
            // A new label spans the cell from middle-left to middle-right. Without a given style
            // it copies the default style object returned for TextColour.
            label = new CellText(Geometry.MiddleLeft(Bounds), Geometry.MiddleRight(Bounds));
            label.TextStyle.CopyFrom(currentTextStyle ?? (TextStyleC)Globals.StyleParameterDefaultObject(Parameters.TextColour));

            // Creation of the label and the edit of this cell go into one transaction, which is
            // stored only after FinishedModifyingContents has laid the cell out.
            transaction.Create(label);
            transaction.Edit(this);
            ContentAdd(label);
            label.CaretGain();

            FinishedModifyingContents(transaction);
            Globals.Root.StoreNewTransaction(transaction, false);
            return label;
        }

        public override string DoubleClickText()
        {
            // Offers Edit_Text when a CellText exists, otherwise Add_Text.
            return m_Shapes.OfType<CellText>().Any() ? Strings.Item("Edit_Text", false) : Strings.Item("Add_Text", false);
        }
        public override void DoDoubleClick(EditableView view, ClickPosition.Sources source)
        {
            // Passing null makes CreateLabel fall back to the default text style.
            CreateLabel(null);
        }
        #endregion
    }
}
