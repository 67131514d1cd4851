using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Splash.Functions;

namespace Splash.Tests
{
    /// <summary>
    /// Shared steps of the verb tests: a fresh document, shapes placed on the page, verbs performed as the user does, and modal dialogs answered through their controls
    /// </summary>
    internal static class VerbTestSupport
    {
        /// <summary>Replaces the current document with a new blank one (discarding any changes)</summary>
        public static Document NewDocument()
        {
            Globals.Root.CurrentDocument.Changed = false;
            Document document = new Document(false);
            Globals.Root.CurrentDocument = document;
            return document;
        }

        /// <summary>Adds a square path shape to the current page (as created by the user) and selects it</summary>
        public static PolyPath AddSquare(float x, float y, float size)
        {
            using (GraphicsPath outline = new GraphicsPath())
            {
                outline.AddPolygon(new[] { new PointF(x, y), new PointF(x + size, y), new PointF(x + size, y + size), new PointF(x, y + size) });
                PolyPath shape = new PolyPath(outline);
                Transaction transaction = new Transaction();
                transaction.Create(shape);
                Globals.Root.CurrentPage.AddNew(shape, transaction);
                Globals.Root.StoreNewTransaction(transaction);
                Globals.Root.CurrentPage.SelectOnly(shape);
                return shape;
            }
        }

        public static void Perform(Codes code)
        {
            Verb verb = Verb.Find(code);
            Xunit.Assert.True(verb.IsApplicable(), code + " should be applicable");
            Globals.Root.PerformAction(verb, ClickPosition.Sources.VerbButton);
        }

        /// <summary>Performs the verb, which opens a modal form of the type given; the form is then filled and closed by the function (through its controls)</summary>
        public static void PerformAnswering<TForm>(Codes code, Action<TForm> answer) where TForm : Form
        {
            Timer timer = new Timer { Interval = 50 };
            bool answered = false;
            timer.Tick += (s, e) =>
            {
                TForm form = Application.OpenForms.OfType<TForm>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                timer.Stop();
                answered = true;
                answer(form);
            };
            timer.Start();
            try
            {
                Perform(code);
            }
            finally
            {
                timer.Dispose();
            }
            Xunit.Assert.True(answered, typeof(TForm).Name + " was not shown");
        }
    }
}
