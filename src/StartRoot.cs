/*
 * Builds the top-level start page of the application and a ready-made default page for a given
 * user profile. GetDefaultUserPage reads the profile's basis standard and adds each activity from
 * GetStandardActivities through EnsureActivity. It then appends a resource folder for the matching
 * product, plus a 100-square grid file for Infant. EnsureActivity keeps activities grouped
 * together and skips IDs already present. A second constructor rebuilds the root from a DataReader
 * under a parent page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Splash
{
    public class StartRoot : StartPage
    {
        public StartRoot()
            : base(Representations.Default)
        {
                                                                                            m_Text = Strings.Item("App");
        }

        public override Image GetOpenImage()
        {
                                                                                            return Profile.CurrentUserProfile.GetPicture(true);
        }
        /// <summary>
        /// The getter returns false whatever is assigned, because the setter discards the value.
        /// </summary>
        public override bool Auto
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// userIndex picks the entry in Profile.Profiles whose BasisProfile decides which
        /// activities, files and folders the new root receives.
        /// </summary>
        public static StartPage GetDefaultUserPage(int userIndex)
        {
            var root = new StartRoot();

                                                                                            var standard = Profile.Profiles[userIndex].BasisProfile;
                                                                                            Globals.Root.Log.WriteLine("Creating user default page for " + Profile.Profiles[userIndex].Name + ", std = " + standard);
                                                                                            // Activities are added before the switch runs, so
                                                                                            // the file and folders it appends come after them.
                                                                                            // Going through EnsureActivity means an ID listed
                                                                                            // twice is still added only once.
                                                                                            foreach (var id in GetStandardActivities(standard))
                                                                                                root.EnsureActivity(id);

            // Senior and SeniorAdvanced share one folder. Any other standard is logged, then still
            // gets a folder chosen by the profile's NominalAge, so the caller always receives a
            // usable page.
            switch (standard)
            { 
                case Profile.StandardProfile.Infant:
                                                                                            // Add start folders and files to the root

                                                                                            StartUserFile file;
                                                                                            // Infant users also get a shortcut to the grid file
                                                                                            // in the internal "res" folder, shown as a
                                                                                            // new-document button labelled with the hundred-grid
                                                                                            // shape name.
                                                                                            file = new StartUserFile(Path.Combine(Globals.Root.InternalFolder, "res", "100 square grid.splat"), root, null);
                                                                                            file.Representation = Representations.Button_New;
                                                                                            file.Text = Strings.Item("Shape_" + Shape.Shapes.HundredGrid);
                                                                                            root.Items.Add(file);

                                                                                            root.Items.Add(new StartResourceFolder("", root, false, LicenceBlock.Products.SplashInfant));
                    break;
                case Profile.StandardProfile.Junior:
                                                                                            root.Items.Add(new StartResourceFolder("", root, false, LicenceBlock.Products.SplashJunior));
                    break;
                case Profile.StandardProfile.Senior:
                case Profile.StandardProfile.SeniorAdvanced:
                                                                                            root.Items.Add(new StartResourceFolder("", root, false, LicenceBlock.Products.SplashSenior));
                    break;
                default:
                                                                                            PlatformUtilities.LogSubError("StartRoot.GetDefaultUserPage not implemented for age: " + standard, true, false, false);
                                                                                            root.Items.Add(new StartResourceFolder("", root, false, Profile.Profiles[userIndex].NominalAge));
                    break;
            }
            return root;
        }
        /// <summary>
        /// Adds the activity only if no StartActivity already has this ID. For example, with items
        /// [A1, A2, F], adding A3 inserts it at index 2, giving [A1, A2, A3, F]. With no activities
        /// yet, it is appended at the end.
        /// </summary>
        internal void EnsureActivity(Guid idActivity)
        {
            // Do we already have it?
            if (Items.Any(x => x is StartActivity && ((StartActivity)x).ActivityID.Equals(idActivity)))
                return;

            // Don't already have it, so add it
            var lastActivityIndex = Items.FindLastIndex(x => x is StartActivity);
            if (lastActivityIndex >= 0)                                                  // Add after last activity
                Items.Insert(lastActivityIndex + 1, new StartActivity(idActivity, this));
            else                                                                        // No activities yet, so just add
                Items.Add(new StartActivity(idActivity, this));
        }
        /// <summary>
        /// Returns a fixed list of activity IDs per standard. An unlisted standard is logged and
        /// falls back to the Junior list; the recursion stops because Junior has its own case.
        /// </summary>
        internal static IEnumerable<Guid> GetStandardActivities(Profile.StandardProfile standard)
        {
            switch (standard)
            {
                case Profile.StandardProfile.Infant:
                    return new[] { Activities.InfantPixelPaintingID, Activities.InfantDrawingID, Activities.InfantNumbersID, Activities.NumberBlocksID};
                case Profile.StandardProfile.Junior:
                    return new[] { Activities.InfantJuniorDrawingShapesID, Activities.JuniorNumbersID, Activities.NumberBlocksID, Activities.JuniorGraphingID, Activities.JuniorGeometricID, Activities.SimpleEquationsID};
                case Profile.StandardProfile.Senior:
                case Profile.StandardProfile.SeniorAdvanced:
                    return new[] { Activities.InfantJuniorDrawingShapesID, Activities.SeniorGraphingID, Activities.SeniorGeometricID, Activities.ChemistryID, Activities.ElectricalID, Activities.SimpleEquationsID, Activities.StandardEquationsID, Activities.SeniorNumbersID};
                default:
                    PlatformUtilities.LogSubError("StartRoot.GetDefaultUserPage not implemented for StandardProfile: " + standard, true, false, false);
                    return GetStandardActivities(Profile.StandardProfile.Junior);
            }
        }
        public override string OpenText
        {
            // The greeting is formatted with the current user's display name, so it changes when
            // the user changes.
            get { return Strings.Item("Intro_Location_Root", Profile.CurrentUserDisplayname); }
        }


        /// <summary>
        /// Marks this page as the root within the start-page hierarchy.
        /// </summary>
        public override Types Type { get { return Types.Root; } }

        /// <summary>
        /// m_Text is assigned after the base constructor has read the stored data, so any value the
        /// base set for it is replaced with the App string.
        /// </summary>
        public StartRoot(DataReader reader, StartPage parent)
            : base(reader, parent)
        {
                                                                                            m_Text = Strings.Item("App");
        }
    }
}
