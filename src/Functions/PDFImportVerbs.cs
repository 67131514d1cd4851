using System;
using System.Collections.Generic;
using System.Linq;
using Splash.PDF;

namespace Splash.Functions
{
    /// <summary>
    /// Ends the import of the PDF pages of the current document: the shapes converted from the PDF are placed on the pages in place of the PDF content
    /// </summary>
    internal class FinalisePDF : Verb
    {
        /// <summary>How the converted shapes are shown on the page</summary>
        public enum Visibilities
        {
            Visible,
            ForTyping,
            Invisible
        }

        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
        }
    }

    internal class GuessGridFromPDF : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
        }
    }

    internal class ReloadPDFPage : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
        }
    }
}
