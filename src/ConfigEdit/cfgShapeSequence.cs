/*
 * Edits the ordered shape sequence of the config in Context.SetForShapeSequence by sharing tiles
 * between an ordered sequence list and an unused list. OnLevelChanged rebuilds both lists from the
 * stored sequence and from every enabled shape in the applied config's folders. Double-clicks and
 * drags move tiles and set m_Changed. OnHide writes the sequence back only when m_Changed is set,
 * then calls WrittenToCurrent. Teacher and combined levels get empty lists and a disabled,
 * unchecked checkbox.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static Splash.Config;

namespace Splash.ConfigEdit
{
    internal partial class cfgShapeSequence : MainConfigPage
    {
        /// <summary>
        /// Both properties read Context on every use, so they follow whichever set is current.
        /// </summary>
        private Config m_Config => Context.SetForShapeSequence.Config;

        private AppliedConfig m_SubsequentApplied => Context.SetForShapeSequence.SubsequentApplied;

        public cfgShapeSequence()
        {
            InitializeComponent();
        }

        public override void OnLevelChanged()
        {
            lstSequence.Clear();
            lstUnused.Clear();
            // Clearing the flag here means a refill is never counted as an edit; setting
            // chkEnable.Checked below raises CheckedChanged, which marks a change only when
            // Filling is false.
            m_Changed = false;

            // Can only have the shape sequence on the user level
            // There isn't really an auto/user/teacher stuff on a teacher level
            // so filter it out
            if (Context.IsUserOrAuto && Context.User == Users.Teacher 
                // or if this is a combined levels change to a user level.
                || Context.Level == Levels.DocumentBoth || Context.Level == Levels.ActivityBoth)
            {
                lnkHeader.Text = "[Config_SequenceTeacher]";
                Strings.Translate(lnkHeader);
                chkEnable.Checked = false;
                chkEnable.Enabled = false;
                lnkLevelWarning.Visible = false;
                return;
            }

            lnkHeader.Text = Strings.Item("Config_SequenceTitle");
            // An empty LinkArea leaves the header as plain text, so lnkHeader_LinkClicked can only
            // be reached from the teacher or combined header.
            lnkHeader.LinkArea = new LinkArea();    // No link since there is no need to change the level
            chkEnable.Enabled = true;
            // A null sequence means the feature is off.
            chkEnable.Checked = m_Config.ShapeSequence != null;
            PrepareUserActivityWarningLink(lnkLevelWarning);

            // Create a list of shapes in the sequence.  We will then use this list to
            // create tiles for any other actives shapes (to put in the unused section)
            var idinsequence = new HashSet<string>();

            // First create tiles in the sequence list
            if (m_Config.ShapeSequence != null)
            {
                // Short IDs are built-in shape numbers and longer ones are palette shape GUIDs; an
                // entry that cannot be read throws and is logged, and a disabled shape is not
                // shown, so saving after an edit drops both kinds from the stored sequence.
                foreach (string sShape in m_Config.ShapeSequence)
                {
                    // Some people may have some garbage in the sequence without meaning to.
                    // Since this isn't a user visible string, it's not critical, but we should 
                    // have some fallback code in case somehow the sequence settings states something
                    // totally bizarre.

                    try
                    {
                        var shape = new ShapeTile(sShape, m_SubsequentApplied);
                        if (m_SubsequentApplied.ShapeEnabled(shape.ShapeNumber))
                            lstSequence.Add(shape);
                    }
                    catch (Exception)
                    {
                        PlatformUtilities.LogSubError("Could not interpret '" + sShape + " 'from shape sequence");
                    }

                    // Recorded even when the entry failed or was disabled, so that ID is never
                    // offered in the unused list either.
                    idinsequence.Add(sShape);
                }
            }

            // Now add in all the other tools/shapes as unused
            // (note there could be some funny business if unused shapes are 
            // hidden, but this is an edge case a power user can handle.
            IEnumerable<Config.ShapeFolder> folders = m_SubsequentApplied.GetAllShapesInFolders();
            foreach (Config.ShapeFolder folder in folders)
            {
                foreach (var shapetype in folder.Shapes)
                {
                    // Disabled shapes appear in neither list.
                    if (m_SubsequentApplied.ShapeEnabled(shapetype))
                    {
                        var tile = new ShapeTile(shapetype, m_SubsequentApplied);
                        // If it's not in the sequence, then it goes in the unused list
                        if (!idinsequence.Contains(tile.ID))
                            lstUnused.Add(tile);
                    }
                }
            }
        }

        public override void OnHide()
        {
            base.OnHide();

            if (!m_Changed)
                return;

            // Example: with the box checked but every tile dragged to the unused side, the
            // sequence is stored as null, the same as unchecking.
            if (!chkEnable.Checked || !lstSequence.Any())
                m_Config.ShapeSequence = null;
            else
                m_Config.ShapeSequence = lstSequence.Cast<ShapeTile>().Select(t => t.ID).ToArray();

            m_Changed = false;
            WrittenToCurrent("");
        }


        private class ShapeTile : TileList.Tile
        {
            private readonly AppliedConfig m_Config;

            public readonly string ID;
            // This is only used to quickly check to see that it's enabled.
            // It is NOT used for sorting, and cannot be relied upon for anything
            // for shapes not in a sequence.
            // It is for POWER users to specify shape names in a sequence that will
            // be skipped over if those shapes are disabled.
            public Shape.Shapes ShapeNumber;

            public ShapeTile(string ID, AppliedConfig config)
            {
                this.ID = ID;
                m_Config = config;

                // A GUID string is longer than five characters; "12" would be parsed as shape
                // number 12, while a non-numeric short string makes int.Parse throw, which
                // OnLevelChanged catches.
                if (ID.Length > 5)
                {
                    FromPaletteShape();
                    return;
                }

                ShapeNumber = (Shape.Shapes)int.Parse(this.ID);
                Image = (Bitmap)GUIUtilities.RM.GetObject(GUIUtilities.ShapeImageResourceID(ShapeNumber, 48));
            }

            public ShapeTile(Shape.Shapes shape, AppliedConfig config)
            {
                m_Config = config;
                ShapeNumber = shape;
                // Values at or above _PaletteShape denote palette shapes; their ID becomes the
                // GUID string so it matches IDs made by the string constructor.
                if (shape >= Shape.Shapes._PaletteShape)
                {
                    ID = m_Config.GetPaletteShape(shape).ID.ToString();
                    FromPaletteShape();
                    return;
                }

                ID = ((int)shape).ToString();
                Image = (Bitmap)GUIUtilities.RM.GetObject(GUIUtilities.ShapeImageResourceID(shape, 48));
            }

            private void FromPaletteShape()
            {
                // new Guid throws on text that is not a GUID, and a missing palette shape throws
                // below; OnLevelChanged catches both.
                Config.PaletteShape pal = m_Config.FindPaletteShape(new Guid(this.ID));
                if (pal == null)
                    throw new Exception("Cannot find PaletteShape: " + ID);
                Image = pal.Thumbnail48.GetNetImage();
                // The palette index is combined with the _PaletteShape flag so ShapeEnabled can be
                // asked about it like a built-in shape.
                ShapeNumber = m_Config.PaletteShapeIndex(new Guid(this.ID)) | Shape.Shapes._PaletteShape;
            }
        }

        private bool m_Changed;
        public void lnkHeader_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Maps the main set's level to the nearest level where the sequence can be edited; any
            // other level is only logged.
            switch (Context.MainSet.Level)
            {
                case Levels.User:   Form.SetUserTeacher(Users.User);        break;
                case Levels.DocumentBoth: Form.SetLevel(Levels.DocumentUser);  break;
                case Levels.ActivityBoth: Form.SetLevel(Levels.ActivityUserMode); break;
                default:
                    PlatformUtilities.LogSubError("Unexpected level in cfgShapeSequence.lnkHeader_LinkClicked");
                    break;
            }
        }

        public void chkEnable_CheckedChanged(object sender, EventArgs e)
        {
            // Disabling greys the lists but keeps their tiles; OnHide still discards them when
            // unchecked.
            lstSequence.Enabled = chkEnable.Checked;
            lstUnused.Enabled = chkEnable.Checked;
            lblLeft.Enabled = chkEnable.Checked;
            lblRight.Enabled = chkEnable.Checked;
            lblFooter.Enabled = chkEnable.Checked;

            if (!Filling)
                m_Changed = true;
        }

        /// <summary>
        /// Both lists use this handler, so reordering within the sequence also counts as a change.
        /// </summary>
        public void lstUnused_TileMoved(object sender, EventArgs e)
        {
            m_Changed = true;
        }

        public void lstSequence_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Selected is null when the double-click misses a tile; the cast holds because this
            // page only adds ShapeTile objects.
            var t = (ShapeTile)lstSequence.Selected;
            if (t == null)
                return;
            lstSequence.Remove(t);
            // The tile goes to the end of the other list.
            lstUnused.Add(t);
            m_Changed = true;
        }

        public void lstUnused_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            var t = (ShapeTile)lstUnused.Selected;
            if (t == null)
                return;
            lstUnused.Remove(t);
            lstSequence.Add(t);
            m_Changed = true;
        }

        private void lnkLevelWarning_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Form.SetLevel(Levels.UsersActivity);
        }
    }
}
