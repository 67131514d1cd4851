using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Splash.Functions;

namespace Splash
{
    /// <summary>
    /// A palette shown while a PDF is being imported (the purposes PDF.Main and PDF.Grid): a button for each of its PDF verbs,
    /// enabled while the verb can be used
    /// </summary>
    [ToolboxItem(false)]
    public class ctrPDFPalette : PalettePanel
    {
        private const int BUTTONHEIGHT = 30;
        private const int WIDTH = 160;

        /// <summary>The palette for the purpose; null for one which has no verbs</summary>
        public static ctrPDFPalette Create(PalettePurpose purpose)
        {
            switch (purpose.ToString())
            {
                case "PDF.Main":
                    return new ctrPDFPalette(Codes.DecomposePDFObject, Codes.FinalisePDFImport, Codes.ReloadPDFPage);
                case "PDF.Grid":
                    return new ctrPDFPalette(Codes.GuessPDFGrid);
            }
            return null;
        }

        private ctrPDFPalette(params Codes[] codes)
        {
            Name = "ctrPDF" + codes[0];
            for (int index = 0; index < codes.Length; index++)
            {
                Verb verb = Verb.Find(codes[index]);
                Button button = new Button
                {
                    Name = "btn" + codes[index],
                    Text = Strings.Item("Verb_" + codes[index]),
                    Tag = verb,
                    Bounds = new Rectangle(0, index * BUTTONHEIGHT, WIDTH, BUTTONHEIGHT),
                    Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right
                };
                button.Click += (s, e) => Globals.PerformAction(verb, ClickPosition.Sources.VerbButton);
                Controls.Add(button);
            }
            Size = new Size(WIDTH, codes.Length * BUTTONHEIGHT);
        }

        protected internal override void ReflectSelection()
        {
            foreach (Control button in Controls)
                button.Enabled = ((Verb)button.Tag).IsApplicable();
        }

        public override void SetToolTips(ToolTip tt)
        {
            foreach (Control button in Controls)
                tt.SetToolTip(button, ((Verb)button.Tag).DescriptionWithAccelerator());
        }
    }
}
