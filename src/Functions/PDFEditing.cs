/*
 * Registers the PDF import verbs and holds the command that splits a selected imported PDF
 * fragment into editable pieces. DoRulerCalibration turns a placed ruler into a document
 * measurement scale by asking the user for the true length.
 */
using Splash.PDF;
using System;
using System.Linq;

namespace Splash.Functions
{
    internal class PDFEditing
    {
        //Registering verbs.
        public static void RegisterVerbs()
        {
            Verb.Register(Codes.DecomposePDFObject, new DecomposePDF());
            Verb.Register(Codes.FinalisePDFImport, new FinalisePDF());
            Verb.Register(Codes.GuessPDFGrid, new GuessGridFromPDF());
            Verb.Register(Codes.ReloadPDFPage, new ReloadPDFPage());
        }

        //Ruler handling.
        public static void DoRulerCalibration(Ruler placedRuler)
        {
            float Reported = placedRuler.Value;
            float CurrentScale = Globals.Root.CurrentConfig.ReadSingle("Measure_Scale", 1);
            string P1, P2;
            // The prompt depends on whether a scale other than 1 is already set; the scaled form
            // substitutes the formatted length for %1.
            if (CurrentScale == 1)
                P1 = Strings.Item("PDF_Ruler", Measures.FormatLength(Reported));
            else
                P1 = Strings.Item("PDF_Ruler_2", (placedRuler.Value).ToString("0.#") + "mm").Replace("%1", Measures.FormatLength(Reported));       //Scaled
            P2 = PlatformUtilities.InputBox(P1);
            // Cancelling or entering nothing leaves the scale unchanged.
            if (string.IsNullOrEmpty(P2))
                return;
            float Actual; ;
            // Entries outside a tenth to ten times the reading are rejected: a reading of 50
            // accepts 5 to 500.
            if (!float.TryParse(P2, out Actual) || Actual < Reported * 0.1f || Actual > Reported * 10)      //Arbitrary limits
            {
                PlatformUtilities.Message(Strings.Item("PDF_Ruler_Fail"));
                return;
            }
            // A fresh transaction is built and stored here, since this method has no verb
            // transaction.
            var T = new Transaction();
            T.Edit(Globals.Root.CurrentDocument.BothSettings);
            // The scale is actual over reported: a reading of 50 with an entry of 100 stores 2.
            Globals.Root.CurrentDocument.BothSettings.Write("Measure_Scale", Actual / Reported);
            Globals.Root.StoreNewTransaction(T);
        }
    }

    /// <summary>
    /// Decomposes the PDF into multiple Splash3 objects
    /// </summary>
    internal class DecomposePDF : Verb
    {
        public override void Trigger(ClickPosition.Sources source, EditableView pnlView, Transaction transaction)
        {
            // Acts only on a page holding a PDF whose first selected shape is a PDFFragment.
            if (!(Action.CurrentPage is PageWithPDF P))
                return;
            var First = P.SelectedShapes.FirstOrDefault() as PDFFragment;
            if (First == null)
                return;
            System.Collections.Generic.List<PDFFragment> Decomposed;
            // Each pass decomposes the fragment, merges the parent colour map into every piece,
            // ungroups, and selects the pieces. Passes repeat while a pass yields a single piece
            // that can still be decomposed.
            do
            {
                Decomposed = First.Decompose(transaction, null);       //Null colourmap sent in as it will merge in the per-piece colourmaps first
                foreach (var F in Decomposed)
                    F.MergeParentColourMap();
                Action.CurrentPage.Ungroup(transaction);
                Action.CurrentPage.SelectOnly(Decomposed.Cast<Shape>().ToList());
                First = Decomposed.First();     //Set up for dissection again
            } while (Decomposed.Count == 1 && Decomposed[0].Decomposable);    //These will go deep into a single path.
            // Only the final pieces are converted with Splashify, each one that converts well being shown (and finalised) as its
            // shapes, as PDFImport.ConvertPage does, and the first is left selected.
            foreach (var F in Decomposed)
            {
                F.Splashify(P, Globals.Root.CurrentDocument);
                if (F.QualityPermitsSplashification != false)
                    F.Destination = PDFFragment.Destinations.Splash;
            }
            Action.CurrentPage.SelectOnly(Decomposed[0]);
        }

        public override bool IsApplicable2(EditableView pnlView)
        {
            // True only for exactly one selected shape that is a decomposable PDFFragment.
            if (Action.CurrentPage.SelectedCount == 1)
                return (Action.CurrentPage.SelectedShapes.First() as PDFFragment)?.Decomposable ?? false;
            return false;
        }
    }
}
