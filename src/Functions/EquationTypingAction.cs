/*
 * Inserts the action's character into the equation that holds the text cursor and draws a small
 * preview of that character. Trigger checks the caret shape, opens a new transaction on it and
 * hands itself to the equation's DoAction. The transaction is stored only when the equation
 * reports the edit as continuing. IsApplicable and ApplicableUpdatedBy share the same caret test,
 * so availability is rechecked whenever the caret shape changes.
 */
using System;
using Splash.Equations;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Splash.Functions
{
    /// <summary> An action for typing mathematical symbols and markup characters. </summary>
    class EquationTypingAction : TypingActionBase
    {
        #region Initialization --------------------

        public EquationTypingAction(Parameters param, string text) : base(param, text) { }

        #endregion // Initialization

        #region Properties and indexer ------------
        #endregion // Properties and indexer

        #region Methods ---------------------------

        /// <summary>
        /// Carries out the action. 
        /// </summary>
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView,
            Transaction transaction)
        {
            // NOTE: the only time this action is likely to be triggered is via the symbol selector
            // panel, or the Unicode input dialog - so this won't be
            // a norm event in typing sequences.
            if (!(Shape.CaretShape is Equation)) { return; }

            // The equation is registered with a fresh transaction before DoAction changes it; if
            // DoAction returns anything but Continuing, this transaction is dropped and nothing is
            // stored for undo.
            Transaction transaction2 = new Transaction();
            transaction2.Edit(Shape.CaretShape);

            // The execution of this verb will trigger updating of the transaction.
            if (((Equation)Shape.CaretShape).DoAction(this) == Shape.VerbResult.Continuing)
            {
                // Add the transaction to the stack.
                Globals.Root.StoreNewTransaction(transaction2, false);
            }
        }

        /// <summary>
        /// Uses the same test as the guard in Trigger, so the action is offered only when
        /// triggering it would act.
        /// </summary>
        public override bool IsApplicable()
        {
            return Shape.CaretShape is Equation;
        }

        public override string DescriptionWithAccelerator(bool forSpeech = false)
        {
            // Returns the same fixed description whatever the symbol, and whatever forSpeech is.
            return Strings.Item("Action_TypeSymbol", false);
        }

        #endregion // Methods

        #region Action descriptions ---------------
        #endregion // Action descriptions

        #region Static methods --------------------
        #endregion // Static methods

        #region Overridden methods ----------------
        protected internal override Bitmap CreateSampleImage2(int size)
        {
            // A 32-bit ARGB bitmap cleared to transparent lets the background show around the
            // character.
            var image = new Bitmap(size, size, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(image))
            {
                g.Clear(Color.Transparent);
                g.SmoothingMode = SmoothingMode.AntiAlias;

                switch (Change)
                {
                    case Parameters.Action_Symbol:
                        // The font grows with the icon: a size of 16 gives an em size of 16 / 2 +
                        // 2 = 10.
                        using (Font font = new Font("Symbol", size / 2.0f + 2.0f))
                        {
                            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                            // Only the first character of Text is drawn, so Text must be non-empty
                            // or the indexing throws.
                            g.DrawString(Text[0].ToString(), font, Brushes.Black,
                                new Rectangle(0, 0, size, size), GraphicsUtilities.StringFormatCentreCentre);
                        }
                        break;

                    case Parameters.Action_TimesItalic:
                        using (Font font = new Font("Times New Roman", size / 2.0f + 2.0f, FontStyle.Italic))
                        {
                            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                            g.DrawString(Text[0].ToString(), font, Brushes.Black,
                                new Rectangle(0, 0, size, size), GraphicsUtilities.StringFormatCentreCentre);
                        }
                        break;

                    case Parameters.Action_Glyph:
                        // Drawing is left to the equation's own glyph renderer, which is not given
                        // the icon size.
                        Equation.RenderSampleGlyph(g, Text[0]);
                        break;

                    default:
                        // Any other Change value throws, so this action only works with the three
                        // cases above.
                        throw new InvalidOperationException();
                }

                // The Graphics is disposed on leaving the using block; the bitmap itself passes to
                // the caller.
                return image;
            }
        }

        internal override Globals.Notifications ApplicableUpdatedBy
        {
            // Caret changes are the notification that makes IsApplicable worth rechecking.
            get { return Globals.Notifications.CaretShapeChanged; }
        }
        #endregion // Overridden methods
    }
}
