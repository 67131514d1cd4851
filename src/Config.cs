namespace Splash
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Drawing;
	using System.Xml.Linq;
	using System.Windows.Forms;
	using System.IO;

	/// <summary>
	/// User settings and user level system settings
	/// E.g. font for list of words to use in some activity
	/// </summary>
	public class Config :
		Datum,
		IConfigFile
	{


		#region Key names
		// Reminder:
		// - Keys which are used in the menu, but do not necessarily (shim ones) represent anything that is configurable
		//   follow the form Verb_Noun
		// - Other keys, represent the name of a control or setting that other software might need to dereference
		//   and are in the form Noun_Verb
		// - Exceptions to this guidance are allowed (e.g. Deals_Simple)

		// Two groups of settings when saved in the user level settings file:
		// "system level" -- allowed to vary only when Config.System, e.g. Ellipse_Foci
		// "user level" e.g. Advanced_Graphics.
		//
		// When saved in an activity settings file there are two copies, one at activity level and the other at user level
		// as above (e.g. display tally foci might be allowed to vary by activity)
		// Further, when running a teacher modified activity, system or user level settings could vary if the teacher so desired
		//
		// Three steps then: re user level setting; system at user level: global:
		// If a user activity is running the user level are first put into an override level

		#region Keys previously hard-coded in menus etc
		// Shims
		internal const string Display_Centres = "Display_Centres";
		internal const string Ellipse_Foci = "Ellipse_Foci";
		internal const string Units = "Units";
		internal const string Measure_Scale = "Measure_Scale";  // Note that this is order derived, do not insert/remove lines
		internal const string Default_Callout = "Default_Callout";
		internal const string Callout_Position = "Callout_Position";
		internal const string Callout_MaxToMerge = "Callout_MaxToMerge";
		internal const string Show_PageList = "Show_PageList";
		internal const string Show_InfoMeasurement = "Show_InfoMeasurement";
		internal const string Show_Prompts = "Show_Prompts";
		internal const string Show_Tools = "Show_Tools";
		// Toolbars
		internal const string Show_Toolbar = "Show_Toolbar";
		internal const string Tools_Position = "Tools_Position";
		/// <summary>
		/// Indicates that toolbar contains a button for each operation the user might do via this route
		/// </summary>
		/// <remarks>
		/// Shortcut is F12 so that accidental presses don't really do anything
		/// Only works in non-compact palette mode
		/// </remarks>
		internal const string Show_ToolbarUser = "Show_ToolbarUser";
		/// <summary>
		/// Shows a set of buttons that turn snap on/off
		/// </summary>
		internal const string Show_ToolbarSnap = "Show_ToolbarSnap";
		/// <summary>
		/// Shows a set of buttons that change what someone is doing in terms of the "verbs" they are applying
		/// </summary>
		internal const string Show_ToolbarVerbs = "Show_ToolbarVerbs";
		//---
		internal const string Show_PointerButtons = "Show_PointerButtons"; // deprecated
		internal const string Show_MouseStepButton = "Show_MouseStepButton";
		internal const string Show_ToggleSelectButton = "Show_ToggleSelectButton";

		internal const string Show_DefaultOff = "Show_DefaultOff";
		internal const string Shapes_DefaultOff = "Shapes_DefaultOff";
		internal const string Shapes_Menu = "Shapes_Menu";
		internal const string Show_Menu = "Show_Menu";
		internal const string SelectorAfterCreate = "SelectorAfterCreate";

		internal const string Separate_Cursors = "Separate_Cursors";
		internal const string Tooltips = "Tooltips";
		internal const string Radius_Step = "Radius_Step";
		internal const string Moving_Shadow = "Moving_Shadow";
		internal const string Advanced_Colours = "Advanced_Colours";
		internal const string Key_Shortcuts = "KeyShortcuts";

		internal const string Use_Speech = "Use_Speech";
		internal const string Speech_Voice = "Speech_Voice";
		internal const string Speech_Volume = "Speech_Volume";
		internal const string Speech_Speed = "Speech_Speed";
		internal const string Default_Zoom = "Default_Zoom";
		internal const string Multiple_Documents = "Multiple_Documents";
		internal const string Splatter_ShapeOnly = "Splatter_ShapeOnly";
		internal const string Delta_Applied = "Delta_Applied";
		internal const string Toolbar_OnlyExplicit = "Toolbar_OnlyExplicit";
		internal const string Toolbar_ButtonSize = "Toolbar_Button_Size";
		internal const string MouseStep_Small = "MouseStep_Small";
		internal const string MouseStep_Medium = "MouseStep_Medium";
		internal const string MouseStep_Large = "MouseStep_Large";
		internal const string Page_Size = "Page_Size";    // Was Window_Size pre 121
		internal const string Selection_Bounds = "Selection_Bounds";
		internal const string Display_Origin = "Display_Origin";
		internal const string Shape_Resize = "Shape_Resize";
		internal const string Numeric_Keyboard = "Numeric_Keyboard";
		internal const string Start_Type = "Start_Type";
		internal const string Start_Document = "Start_Document";
		internal const string VI_ReplaceBackground = "VI_ReplaceBackground";
		internal const string VI_Background = "VI_Background";
		internal const string Snap_Angle = "Snap_Angle";
		internal const int Snap_Angle_Default = 15;
		internal const string Describe_Right_Click = "Describe_Right_Click";
		internal const string Speak_Selected = "Speak_Selected";
		internal const string Speak_Instructions = "Speak_Instructions";
		internal const string No_Display_Instructions = "No_Display_Instructions";
		internal const string NumberLine_Sound = "NumberLine_Sound";
		internal const string VI_ChangeText = "VI_ChangeText";
		internal const string VI_TextColour = "VI_TextColour";
		internal const string Advanced_Graphics = "Advanced_Graphics";
		internal const string Advanced_Editing = "Advanced_Editing";
		internal const string Context_Menus = "Context_Menus";
		internal const string Windows_Colours = "Windows_Colours";
		internal const string Access_Method = "Access_Method";

		/// <summary>
		/// Note that this should be set for shims e.g. User_Shim or Project_Shim only and not at user or system levels
		/// </summary>
		internal const string User_VI = "User_VI";
		internal const string Pinch_Zoom = "Pinch_Zoom";
		internal const string Measure_Indicator_Colour = "Measure_Indicator_Colour";
		/// <summary>
		/// Indicates if drawing rules and arc shapes should always be drawn within their
		/// physical extent rather than according to zooming
		/// </summary>
		internal const string Always_Pixels = "Always_Pixels";
		internal const string Tally_AlwaysGrid = "Tally_AlwaysGrid";

		/// <summary>
		/// Always Include the Edit Settings button. Otherwise shown only if there are
		/// non-default settings
		/// </summary>
		/// <remarks>
		/// Useful for e.g. Parent activities when you want to e.g. change the language
		/// </remarks>
		internal const string Show_EditSettings = "Show_EditSettings";

		/// <summary>
		/// Indicates that this is a user level setting, and has no implications outside of them
		/// E.g. to enable clock palette
		/// </summary>
		internal const string Current_User = "Current_User";

		/// <summary>
		/// Indicates that the transformation palette should always be shown with the
		/// Copy buttons enabled
		/// </summary>
		internal const string Show_TransformCopy = "Show_TransformCopy";
		internal const string Decimal_Between = "Decimal_Between";
		internal const string Display_Jumps = "Display_Jumps";
		internal const string Measure_Large_Text = "Measure_Large_Text";
		/// <summary>
		/// Indicates that in the NumberGrid paper the lines will be numbered from 0 (default)
		/// which could have pedagogical consequences (resolution issues as you extend one way or another).
		/// Default, or false = paper is numbered 1-99 (could be 11 to 99), else resolution is the same
		/// </summary>
		internal const string HundredGrid_Zero = "HundredGrid_Zero";
		/// <summary>
		/// Indicates that in NumberGrid the user can only have a single number active at a time, pressing
		/// a new number turns off the previous one. Otherwise selections are persistent (Default)
		/// </summary>
		internal const string NumberGrid_Single = "NumberGrid_Single";
		/// <summary>
		/// Indicates that in NumberGrid the user should use the mouse to move the active marker position
		/// rather than arrow keys. Default is arrow keys false
		/// </summary>
		internal const string NumberGrid_MouseMove = "NumberGrid_MouseMove";
		/// <summary>
		/// Indicates that the last added item from the transform palette should be duplicated
		/// </summary>
		/// <remarks>
		/// This was primarily produced for the tesselation activities but could e.g. be used for cartesian activities
		/// </remarks>
		internal const string Transform_Copy = "Transform_Copy";
		/// <summary>
		/// If enabled, save results to the "shadow" folder each time someone does a save
		/// </summary>
		internal const string Save_ShadowWorksheet = "Save_ShadowWorksheet";
		/// <summary>
		/// Indicates that there should be no save button, file Save Discard is required for the user traverses to another page, starts the activity, etc. 
		/// IEven if you don't specify the save buttons are always included if worksheet specified.
		/// Prompt = Either prompt to discard/save when you go to next page, etc. or hide decision button. Affects all pages
		/// Discard = In one step discard the results and go on. 
		/// Save = In one step save the results and go on.
		/// </summary>
		/// <remarks>
		/// Intended for exam mode and other scenarios
		/// </remarks>
		internal const string Save_To = "Save_To";
		internal const string Save_Discard = "Save_Discard";
		internal const string Ruler_Ticks = "Ruler_Ticks";
		internal const int Ruler_Ticks_Default = 1;

		/// <summary>
		/// Indicates that the appropriate shim will definitely be applied when the world is started
		/// Otherwise the user will be given a selection dialog where they decide
		/// </summary>
		internal const string Allow_Drag_Placement = "Allow_Drag_Placement";
		/// <summary>
		/// Sets the default "snap" state for mouse operations
		/// </summary>
		internal const string Default_Snap = "Default_Snap";
		/// <summary>
		/// This is an exam activity, so only allow those what are known good licences (KnownGood_Licence) to run it
		/// Note that it won't prevent other teacher licences from changing licences etc
		/// </summary>
		internal const string Exam_Mode = "Exam_Mode";
		/// <summary>
		/// Last known DateTime at which the PDFImportWindow produced a change
		/// This is done at user level so we can detect people using a backup of the settings file
		/// </summary>
		internal const string PDFImport_Last_Activity = "PDFImport_Last_Activity";
		/// <summary>
		/// This is an override to allow revocation of licences if really required
		/// </summary>
		internal const string Licence_Revoke = "Licence_Revoke";
		/// <summary>
		/// Replace the compass/protractor palette with one having just 9 pies
		/// </summary>
		internal const string Pie_Protractor = "Pie_Protractor";
		/// <summary>
		/// Opts into the experimental key press mechanism (not the same as U12-2019-004 - needs both this and e.g. U12-5008)
		/// </summary>
		internal const string Experimental_KeyPress = "Experimental_KeyPress";
		/// <summary>
		/// Arc focus shape should be delineated in experimental mode
		/// </summary>
		internal const string Show_Arc_Focus = "Show_Arc_Focus";
        /// <summary>
        /// Indicates page number in <see cref="PageListSidebar"/>
        /// </summary>
        internal const string PageThumb_Numbers = "PageThumb_Numbers";
		/// <summary>
		/// Indicates that this licence came with the version of Splash, so does not need cleared up etc
		/// </summary>
		internal const string KnownGood_Licence = "KnownGood_Licence";
		#endregion

		#region User level settings
		/// <summary>
		/// A unit of paper used to constrain the size of the worksheet and work area
		/// Format is string such as A4Portrait (or similar small specifics)
		/// </summary>
		internal const string Paper = "Paper";
		/// <summary>
		/// Contains a new colour used for a page in its editable form
		/// </summary>
		internal const string Default_Page_Colour = "Default_Page_Colour";
		internal const string Diagnostic_Panel = "Diagnostic_Panel";
		internal const string First_Version = "First_Version";
		/// <summary>
		/// Indicates that when a child places a number block, they do so only in exact colours rather
		/// than random colours
		/// </summary>
		internal const string NumberBlock_UseAutoColour = "NumberBlock_UseAutoColour";
		/// <summary>
		/// Indicates that the measure persists when moving the Angle Arc Shape around
		/// </summary>
		internal const string Geodreieck_Measure = "Geodreieck_Measure";
		/// <summary>
		/// Indicates that the target place (the one with the coin under it) should be a viable drop target outside shapes
		/// </summary>
		internal const string Geodreieck_TargetPlace = "Geodreieck_TargetPlace";
		#endregion

		#endregion
		#region System level settings
		internal const int VI_Background_Default = unchecked((int)0xFFFFF196);
		internal const int VI_Text_Default = unchecked((int)0xFF000088);
		internal const int Toolbar_ButtonSize_Default = 40;
		internal const int Toolbar_ButtonSize_Larger = 48;
		internal const int Toolbar_ButtonSize_Large = 60;
		internal const int Toolbar_ButtonSize_Huge = 80;


		internal const int Measure_Indicator_Default = unchecked((int)0xFFFF0000);
		internal static SizeF Page_Size_Default = new SizeF(210, 297);

		#endregion

        #region Instance methods
		internal void InitialiseAsDefaultSystem()
		{
			Config.ShapeFolder fldr = new ShapeFolder("[Folder_Transformations]");
			ShapeFolders.Add(fldr);
			Write(Config.ShapeFolderKey(Shape.Shapes.TransformMove), fldr.ID);
			Write(Config.ShapeFolderKey(Shape.Shapes.TransformMoveVH), fldr.ID);
			Write(Config.ShapeFolderKey(Shape.Shapes.TransformRotate), fldr.ID);
			Write(Config.ShapeFolderKey(Shape.Shapes.TransformScale), fldr.ID);
			Write(Config.ShapeFolderKey(Shape.Shapes.TransformMirror), fldr.ID);
		}

		/// <summary>
		/// If this is a unique user/system level config which does not allow the load method to change added default values
		/// call this function to ensure that there are some
		/// </summary>
		internal void EnsureUserResources()
		{
			if (ButtonStyle == null)
				ButtonStyle = new List<ButtonStyle>();
			while (ButtonStyle.Count < BUTTONSTYLES)
				ButtonStyle.Add(null);
			global::Splash.ButtonStyle.EnsureConfigUserDefaultsSet(this);
		}
		#endregion

		#region Statics
		public static Config User(Users user)
		{
			switch (user)
			{
				case Users.Teacher:
					return Config.UserTeacher;
				default:
					{
						return Config.UserUser;
					}
			}
		}


		public static Config UserCurrent
		{
			get { return Config.User(Globals.Root.User); }
		}

		public static Config FromDeltaID(string ID)
		{
			switch (ID)
			{
				case "System":
					return Config.SystemConfig;
				case "User":
					return Config.UserUser;
				case "Teacher":
					return Config.UserTeacher;
				case "User_Infant":
				case "User_Junior":
				case "User_Senior":
					PlatformUtilities.LogSubError("Should not be retrieving Config.FromDeltaID('"+ID+"')");
					return null;
				case "Shapes":
				case "Numbers":
				case "Painting":
				case "Worksheet":
					return null;
				default:
                {
                    if (!Activities.AllActivitiesLoaded)
                        throw new InvalidOperationException("Cannot use Deltas when not all activities loaded");
                    if (!Guid.TryParse(ID, out Guid activityID))
                        return null;
					Config targetDelta = Activities.All.FirstOrDefault(A => A.UserSettings.ID == activityID)?.UserSettings;
					if (targetDelta == null)
					{
						Document mainWork = Activities.All.FirstOrDefault(A => A.BothSettings.ID == activityID);
                            if (mainWork == null)
                            return null;
						targetDelta = mainWork.BothSettings;
                        }
                        return targetDelta;
                    }
                }
        }

        /// <summary>
        /// Indicates if this is one of the levels that is always a user rather than system level config
        /// </summary>
        /// <remarks>
        /// This is used to do a sensible shim, since system level things at the config setup level must be turned off but
        /// user level could be e.g. "off in activity, but can be turned on by user"
        /// </remarks>
        public static bool LevelIsUserOnly(Levels level) {
            return level == Levels.ActivityUserMode || level == Levels.DocumentUser || level == Levels.UsersActivity;
        }

        public static bool LevelIsShim(Levels level) {
            return level == Config.Levels.AccessShim;
        }
        public static bool LevelIsAdvanced(Levels level) {
            return level == Config.Levels.System || level == Config.Levels.ActivityBoth || level == Config.Levels.ActivityUserMode;
        }

        /// <summary>
        /// Provides an enumeration of possible config levels
        /// </summary>
        internal static IEnumerable<Config.Levels> PossibleLevels {
            get {
                return Enumerable.Range((int)Levels._First, (int)Levels._Last + 1).Select(L => (Levels)L);
            }
        }
        #endregion
        #region Creation, loading, usage etc
        /// <summary>
        /// Returns the specific config for the given id, optionally creating it
        /// </summary>
        /// <param name="id">If the object supports it, this is the SpecificKey</param>
        /// <returns>Config appropriate for object, or null if not in use (default)</returns>
        /// <remarks>
        /// The calling convention for this function is that if you get a result then use this instead of the system level setting
        /// settings loaded at start up.
        /// </remarks>
        public Config SpecificFor(string id, bool create = false)
        {
            if (string.IsNullOrEmpty(id))
                return null;
            if (Specifics?.ContainsKey(id) == true)
                return Specifics[id];
            if (!create)
                return null;
            if (Specifics == null)
                Specifics = new Dictionary<string, Config>();
            Document doc = new Document(true);
            doc.MarkReferencesUpdated();
            doc.ActivityID = Document.ActivityID;
            Specifics.Add(id, doc.GetCreateUserSettings());
            return Specifics[id];
        }

        public string ReadString(string key)
        {
            return Values.TryGetValueEx(key);
        }

        public bool? ReadBoolean(string key)
        {
            if (Values.ContainsKey(key))
                return Convert.ToBoolean(Values[key]);
            else
                return null;
        }

        /// <summary>
        /// Gets the value specified by <paramref name="key"/>, returning false if the key is missing
        /// </summary>
        public bool ReadBooleanEx(string key)
        {
            return Values.ContainsKey(key) && Convert.ToBoolean(Values[key]);
        }
        public int ReadInteger(string key, int defaultValue = 0)
        {
            if (!Values.ContainsKey(key))     // This is the deciding factor about whether to create an item or not
                return defaultValue;
            return int.Parse(Values[key]);
        }
        public T ReadEnum<T>(string key, T defaultValue = default(T)) where T: struct, IConvertible
        {
            string data = this.ReadString(key);
            int value;
            if (data != null && int.TryParse(data, out value))
            {
                if (value == int.MinValue) {
                    PlatformUtilities.LogSubError($"Reading int.MinValue for config enum {key}");
                    return defaultValue;
                }
                return (T)(object)value;
            }
            return defaultValue;
        }
        public float ReadSingle(string key)
        {
            if (Values.ContainsKey(key))
                return Convert.ToSingle(Values[key], System.Globalization.CultureInfo.InvariantCulture);
            return 0;
        }
        public Guid ReadGuid(string key)
        {
            if (Values.ContainsKey(key))
                return new Guid(Values[key]);
            return Guid.Empty;
        }

        public SizeF ReadSize(string key)
        {
            if (!Values.ContainsKey(key))
                return SizeF.Empty;
            string[] s = Values[key].Split('|');
            if (s.Length != 2)
            {
                PlatformUtilities.LogSubError("Config.ReadSize(" + key + ") - value is not correctly formatted");
                return SizeF.Empty;
            }
            float width = Convert.ToSingle(s[0], System.Globalization.CultureInfo.InvariantCulture);
            float height = Convert.ToSingle(s[1], System.Globalization.CultureInfo.InvariantCulture);
            return new SizeF(width, height);
        }

        public XElement ReadXML(string key)
        {
            string value = ReadString(key);
            if (value == null)
                return null;
            return XDocument.Parse(value).Root;
        }
        public void Write(string key, string value)
        {
            if (value?.Contains("PDF.") == true && System.Diagnostics.Debugger.IsAttached)
                System.Diagnostics.Debugger.Break();
            if (string.IsNullOrEmpty(key))
                return; // Added to support external diagnostics
            if (value == null)
            {
                RemoveValue(key);
                return;
            }
            if (!Values.ContainsKey(key) || Values[key] != value)
            {
                Changed = true;
                if (Document != null)
                    Document.Changed = true;
            }
            Values[key] = value;
        }
        
        public void Write(string key, int value)
        {
            Write(key, value.ToString());
        }
        public void Write(string key, float value)
        {
            Write(key, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }
        public void Write(string key, bool value)
        {
            Write(key, value.ToString());
        }
        public void Write(string key, Guid guid)
        {
            Write(key, guid.ToString());
        }
        public void Write(string key, SizeF sz)
        {
            Write(key, Convert.ToString(sz.Width, System.Globalization.CultureInfo.InvariantCulture) + "|" +
                       Convert.ToString(sz.Height, System.Globalization.CultureInfo.InvariantCulture));
        }

        public void WriteOptionalBoolean(string key, bool? state)
        {
            if (string.IsNullOrEmpty(key))
                return; // Added to support external diagnostics
            if (state == null)
            {
                RemoveValue(key);
                return;
            }
            Write(key, (bool)state);
        }

        /// <summary>
        /// Writes the given <see cref="XML"/> element to the settings file (or its subset)
        /// </summary>
        /// <param name="key">The name of the setting in which to save the <see cref="XElement"/></param>
        /// <param name="xml">The XML data to save, or <see langword="null"/> to remove the setting in question</param>
        public void Write(string key, XElement xml)
        {
            Write(key, xml != null ? xml.ToString() : null);
        }
        #region Remove an item
        /// <summary>
        /// Indicates if the specified key has a defined value
        /// </summary>
        public bool HasValue(string key)
        {
            return Values.ContainsKey(key);
        }
        public void RemoveValue(string key)
        {
            if (!Values.ContainsKey(key))
                return;
            if (Document != null)
                Document.Changed = true;
            Values.Remove(key);
            Changed = true;
        }

        public int Count
        {
            get { return Values.Count; }
        }

        public void RemoveByValue(string value)
        {
            foreach (string key in Values.Keys.Where(k => Values[k] == value).ToList())
            {
                Values.Remove(key);
                if (Document != null)
                    Document.Changed = true;
                this.Changed = true;
            }
        }

        public void ClearAllValues()
        {
            Values.Clear();
            Specifics?.Clear();
        }
        #endregion
        /// <summary>
        /// Indicates all settings that this config object contains
        /// </summary>
        public IEnumerable<string> Keys {
            get { return Values.Keys; }
        }
        public List<ShapeFolder> ShapeFolders = new List<ShapeFolder>();
        public List<PaletteShape> PaletteShapes = new List<PaletteShape>();
        #region System level (even if saved in user file) e.g. defaults against applications shapes
        public static string PaletteShapeFolderKey(Config.PaletteShape shape)
        {
            return PREFIX_SHOWPALETTESHAPE + "Folder_" + shape.ID.ToString();
        }
        public static string PaletteShapeEnableKey(Config.PaletteShape shape)
        {
            return PREFIX_SHOWPALETTESHAPE + shape.ID.ToString();
        }
        public static string ShapeFolderKey(Shape.Shapes shape)
        {
            return PREFIX_SHAPEFOLDER + shape.ToString();
        }
        #endregion
        #region User level e.g. if SplashMac user is allowed to mess with folder display
        public const string PREFIX_SHOWPALETTE = "Show_Palette_";
        public const string PREFIX_SHOWSHAPE = "Shape_";      // Changed 134 to Shape_ to avoid need to update config files
        public const string PREFIX_SHOWPALETTESHAPE = "PaletteShape_";
        public const string PREFIX_SHAPEFOLDER = "Shape_Folder_";
        public const string PREFIX_DISPLAYFOLDER = "Folder_";
        public const string PREFIX_SELECTPALETTE = "Select_Palette_";
        public static string ShapeEnableKey(Shape.Shapes shape)
        {
            return PREFIX_SHOWSHAPE + shape.ToString();
        }
        public static string FolderDisplayedKey(Config.ShapeFolder folder)
        {
            return PREFIX_DISPLAYFOLDER + folder.ID.ToString();
        }
        public static string KeyKey(Keys key)
        {
            return "Key_" + Convert.ToInt32(key).ToString("x");
        }
        /// <summary>
        /// Returns a key corresponding to the specified Windows key, or <see cref="Keys.None"/> if the string is not a key key
        /// </summary>
        public static Keys DecodeKeyKey(string key)
        {
            if (!key.StartsWith("Key_"))
                return System.Windows.Forms.Keys.None;
            return (Keys)Convert.ToInt32(key.Substring(4), 16);
        }
        public static string PaletteKeyFragment(PalettePurpose purpose)
        {
            if (purpose.IsCustom)
                return purpose.ToString();
            if (purpose.IsParameter) {
                if (purpose.Parameter == Parameters.FillColour)
                    return "FillColour";    // Important for backwards compatibility to avoid moving the setting
                if (purpose.Parameter == Parameters.FillColour || purpose.Parameter == Parameters.FillPattern || purpose.Parameter == Parameters.LineColour || 
                        purpose.Parameter == Parameters.LinePattern || purpose.Parameter == Parameters.MarkerType || purpose.Parameter == Parameters.FontStyle ||
                        purpose.Parameter == Parameters.Tool)
                    return purpose.Parameter.ToString();
                else if (purpose.Parameter == Parameters.FontSize)
                    return "Font";
                else if ((int)purpose.Parameter >= 14 && (int)purpose.Parameter <= 17)
                    return "ArrowheadEndType";
                else {
                    PlatformUtilities.LogSubError("Invalid PaletteKeyFragment: " + purpose.Parameter);
                    return "ignore";
                }
            } else
                return purpose.ToString();
        }
        public static string ShowPaletteKey(PalettePurpose purpose)
        {
            var f = PaletteKeyFragment(purpose);
            if (f == "ignore")
                return "ignore";
            else
                return PREFIX_SHOWPALETTE + f;
        }
        public static string ShowPaletteKey(Parameters whichPalette)
        {
            return PREFIX_SHOWPALETTE + PaletteKeyFragment(new PalettePurpose(whichPalette));
        }
        public static PalettePurpose PalettePurposeFromKey(string key)
        {
            if (!key.StartsWith(PREFIX_SHOWPALETTE))
                return PalettePurpose.None;
            string fragment = key.Substring(PREFIX_SHOWPALETTE.Length);
            switch (fragment)
            {
                case "FillColour":
                    return new PalettePurpose(Parameters.FillColour);
                case "Font":
                    return new PalettePurpose(Parameters.FontSize);
                case "ArrowheadEndType":
                    return new PalettePurpose(Parameters.ArrowheadEndType);
                case "ignore":
                    return PalettePurpose.None;
                default:
                    if (Enum.TryParse(fragment, out Parameters param))
                        return new PalettePurpose(param);
                        // Failing to parse falls through to the custom palette
                        break;
            }
            return new PalettePurpose(fragment, false);
        }
        /// <summary>
        /// Indicates that custom palette with a particular GUID should be displayed (only applicable if the palette belongs to
        /// this activity)
        /// </summary>
        public static string ShowPaletteKey(Guid customID)
        {
            return ("Show_Palette_" + customID.ToString());
        }
        /// <summary>
        /// Indicates that if the palette gets shown, it defaults to showing a particular parameter
        /// </summary>
        public static string SelectPaletteKey(PalettePurpose purpose)
        {
            if (purpose.IsCustom)
                throw new ArgumentException("Config.SelectPaletteKey not applicable to custom purpose");
            var f = PaletteKeyFragment(purpose);
            if (f == "ignore")
                return "Ignore";
            else
                return PREFIX_SELECTPALETTE + f;
        }
        public static string ToolbarIncludeKey(Functions.Codes code)
        {
            return "TBShow_" + code.ToString();
        }
        #endregion


        #endregion
        #region File/Version
        public override byte TypeByte
        {
            get
            {
                return 237;
            }
        }

		public override void Load(DataReader reader)
		{
			base.Load(reader);
			// I yearn for Do {} Loop
			for (string key = reader.ReadString(); !string.IsNullOrEmpty(key); key = reader.ReadString())
			{
				string value = reader.ReadString();
				Values.Add(key, value);
			}
			ShapeFolders.Clear();
			ShapeFolders.AddRange(from X in reader.ReadDataList(FileMarkers.ShapeFolder).Cast<Config.ShapeFolder>() where true select X);

			PaletteShapes.Clear();
			PaletteShapes.AddRange(from X in reader.ReadDataList(FileMarkers.PaletteShape).Cast<Config.PaletteShape>() where true select X);

			// Custom palettes -- this is set in the Document Loading, not here
			if (reader.Version < 134)
			{
				LegacyData = new List<object> {reader.ReadListString(),
					(StartRoot)StartItem.ReadFrom(reader, null),
					reader.ReadOptionalMemoryImage()};
			}

			LoadLicenses(reader);
			if (reader.Version < 134)
			{
				if (reader.Version >= 72)
					LegacyData.Add(Profile.LoadPalettePositions(reader));
				else
					LegacyData.Add(null);
			}
			if (reader.Version >= 72)
			{
				CustomPalettes.Clear();
				for (int i = reader.ReadInt32(); i > 0; i--)
				{
					Document doc = Document.FromReader(reader);
					doc.PaletteWithin = this;
					// Palettes already have the right name
					doc.Filename = doc.PaletteDescription;

					if (!CustomPalettes.ContainsKey(doc.ID))
						CustomPalettes.Add(doc);
					else
						PlatformUtilities.LogSubError("Config " + this.ID.ToString() + " contains duplicate palette: " + doc.ID.ToString());
				}
			}
			if (reader.Version >= 82 && reader.Version < 120)
			{
				// Not needed any more since we only allow one selection colour set
				if (reader.ReadBoolean())       // ButtonStyle
				{
					ButtonStyle = new List<ButtonStyle>();
					ButtonStyle.Add((ButtonStyle)reader.ReadData(FileMarkers.ButtonStyle));
					ButtonStyle.Add((ButtonStyle)reader.ReadData(FileMarkers.ButtonStyle));
					ButtonStyle[1].ID = global::Splash.ButtonStyle.idSelectionDefault;      // Easiest way to make sure this is unique
				}
			}
			else if (reader.Version >= 120)
			{
				int buttonStylesCount = reader.ReadInt32(); 
				if (buttonStylesCount == 0)
					ButtonStyle = null;
				else
				{
					ButtonStyle = new List<ButtonStyle>();
					for (int i = 0; i < buttonStylesCount; i++) 
						ButtonStyle.Add((ButtonStyle)reader.ReadData(FileMarkers.ButtonStyle));
				}
			}

			if (reader.Version >= 91)
			{
				if (reader.ReadBoolean())
					ShapeSequence = reader.ReadListString().ToArray();
				else
					ShapeSequence = null;
			}

			if (reader.Version >= 131)
			{
				int sc = reader.ReadInt32();
				if (sc > 0)
				{
					Specifics = new Dictionary<string, Config>();
					for (int i = 0; i < sc; i++)
					{
						string key = reader.ReadString();
						var doc = (Document)reader.ReadData(FileMarkers.Document);
						Specifics.Add(key, doc.UserSettings);
					}
				}
			}

			// Quick upgrades
			if (reader.Version < 100)
			{
				// Moved user_* entries into access method (31/05/2016)
				if (ReadBooleanEx("Pointer_User"))
					Write(Config.Access_Method, ((int)Config.AccessMethods.Pointer).ToString());
				if (ReadBooleanEx("Keyboard_User"))
					Write(Config.Access_Method, ((int)Config.AccessMethods.Keyboard).ToString());
				RemoveValue("Pointer_User");
				RemoveValue("Keyboard_User");
			}
			if (reader.Version < 132)
			{
				RemoveValue("Smaller_Tools");
				if (ReadBooleanEx("Hide_Menu"))
				{
					Write(Show_Menu, "Hide");
					RemoveValue("Hide_Menu");
				}
				// Toolbar configuration has itself been improved so not upgrading for this now - needs to be done by hand
				if (ButtonStyle != null) {
					ButtonStyle[0] = null;
					ButtonStyle[1] = null;	// Ensure it is regenerated
					global::Splash.ButtonStyle.EnsureConfigUserDefaultsSet(this);
				}
			}

			if (reader.Version <= 141)
			{
				if (ReadString("Parameter_Font_Size") == "Parameter_13")
					Values.Remove("Parameter_Font_Size");
				// Angle_45 change of default to Snap_Angle = 15
				if (ReadBooleanEx("Angle_45"))
					Write(Snap_Angle, 45);
				RemoveValue("Angle_45");
			}

			if (reader.Version <= 142)
				Values.Remove(Show_MouseStepButton);

			if (reader.Version < 144)
			{
				if (Values.ContainsKey(Display_Jumps))
					Write(Display_Jumps, ReadBoolean(Display_Jumps) == true ? (int)JumpTargetMode.Directional : (int)JumpTargetMode.Off);
			}


			// Loading a config will set it as unchanged since all it is doing is putting values into this.Values
			Changed = false;
		}

        public override void Save(DataWriter writer)
        {
            base.Save(writer);

            foreach (string key in Values.Keys)
            {
                writer.Write(key);
                writer.Write(Values[key]);
            }
            writer.Write("");

            writer.WriteDatumList(ShapeFolders);
            writer.WriteDatumList(PaletteShapes);
            if (writer.Version < 134)
            {
                writer.Write((Int16)0);
                writer.Write((byte)StartTypes.ChooseUser);
                writer.WriteOptionalMemoryImage(null);
            }
            SaveLicenses(writer);
            if (writer.Version < 134)
            {
                if (writer.Version >= 20)
                    writer.Write(0);
            }
            if (writer.Version >= 72)
            {
                writer.Write(CustomPalettes.Count);
                foreach (var doc in CustomPalettes.Values)
                    writer.Write(((Document)doc));
            }



            if (writer.Version >= 82 && writer.Version < 120)      // Not needed any more since we only allow one selection colour set
            {
                if ((ButtonStyle != null) && (ButtonStyle[0] != null))
                {
                    writer.Write(true);
                    writer.Write(ButtonStyle[0]);
                    writer.Write(ButtonStyle[1] ?? ButtonStyle[0]);
                }
                else
                    writer.Write(false);    // ButtonStyle
            }
            else if (writer.Version >= 120)
            {
                if ((ButtonStyle == null) || (ButtonStyle[0] == null))
                    writer.Write(0);
                else
                {
                    writer.Write(ButtonStyle.Count);
                    for (int iBS = 0; iBS < ButtonStyle.Count; iBS++)
                        writer.Write(ButtonStyle[iBS]);
                }
            }

            if (writer.Version >= 91)
            {
                writer.Write(ShapeSequence != null);
                if (ShapeSequence != null)
                    writer.Write(ShapeSequence);
            }
            if (writer.Version >= 131)
            {
                writer.Write(Specifics?.Count ?? 0);
                if (Specifics != null)
                {
                    foreach (var key in Specifics.Keys)
                    {
                        writer.Write(key);     // Must be written early
                        writer.Write(Specifics[key].Document);
                    }
                }
            }


            if (Document != null)
                Document.Changed = false;

            Changed = false;
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            if (depth >= CopyDepth.Shapes)
            {
                Config source = (Config)other;
                Changed = source.Changed;
                Values.Clear();
                foreach (var key in source.Values.Keys)
                    Values.Add(key, source.Values[key]);

                ShapeFolders.Clear();
                ShapeFolders.AddRange(source.ShapeFolders);
                PaletteShapes.Clear();
                PaletteShapes.AddRange(source.PaletteShapes);

                if (source.m_Licences == null)
                    m_LoadedLicences = source.m_LoadedLicences; // Relieves us of needing to generate their text versions
                else
                {
                    m_Licences = new Dictionary<LicenceBlock.Products, Licence>();
                    foreach (var key in source.m_Licences.Keys)
                        m_Licences.Add(key, source.m_Licences[key]);
                }

                if (depth >= CopyDepth.ActivityObjects)
                {
                    CustomPalettes.Clear();
                    foreach (Document doc in source.CustomPalettes.Values.Cast<Document>())
                    {
                        var clone = (Document)doc.Clone(mapID);
                        CustomPalettes.Add(clone);
                        clone.PaletteWithin = this;
                    }
                }
                else
                {
                    CustomPalettes.Clear();
                    CustomPalettes.Add(source.CustomPalettes.Values);
                }

                if (source.ButtonStyle == null)
                    ButtonStyle = null;
                else
                {
                    this.ButtonStyle = new List<ButtonStyle>();
                    for (int iBS = 0; iBS < source.ButtonStyle.Count; iBS++)
                    {
                        if (source.ButtonStyle[iBS] != null && !source.ButtonStyle[iBS].IsUserDefault)
                        {
                            this.ButtonStyle.Add(new ButtonStyle());
                            this.ButtonStyle[iBS].CopyFrom(source.ButtonStyle[iBS], depth, mapID);
                        }
                        else
                            this.ButtonStyle.Add(source.ButtonStyle[iBS]);
                    }
                }
                    
                ShapeSequence = (string[])source.ShapeSequence?.Clone();
                Specifics = source.Specifics;
            }
        }
        public override void UpdateReferencesObjectsCreated(Document document, DataReader reader)
        {
            foreach (PaletteShape ps in PaletteShapes)
                ps.UpdateReferencesObjectsCreated(document, reader);
            if (Specifics != null)
                foreach (var spec in Specifics.Values)
                    spec.Document.UpdateReferencesObjectsCreated(document, reader);
        }
        /// <summary>
        /// Replicating Datum.Iterate(DatumFunction function)
        /// </summary>
        /// <param name="fn"></param>
        public override void Iterate(DatumFunction fn)
        {
            base.Iterate(fn);
            foreach (PaletteShape ps in PaletteShapes)
                ps.Iterate(fn);
        }
        /// <summary>
        /// Generates a config object from a settings document file
        /// </summary>
        /// <param name="file"></param>
        /// <param name="levelHint"></param>
        /// <returns></returns>
        public static Config FromFile(string file, Levels levelHint)
        {
            if (levelHint == Levels.ActivityBoth)
                levelHint = Levels.ActivityUserMode;
            if (levelHint == Levels.DocumentBoth)
                levelHint = Levels.DocumentUser;
            using (var reader = new DataReader(file, FileMarkers.Undetermined))
            {
                Document.ConfigLevelHint = levelHint;   // For legacy format check
                switch (reader.FileType)
                {
                    case FileMarkers.Config:
                        throw new Exception("Configuration file " + file + " is from an early prototype and can no longer be read");
                    case FileMarkers.ConfigDocumentFile:
                        var doc = (Document)reader.ReadData(FileMarkers.Document);
                        doc.UpdateReferencesObjectsCreated(doc, reader);
                        doc.UserSettings.SourceFile = file;
                        // BothSettings may get used for callbacks, but we currently don't store which file to use there
                        if (doc.BothSettings != null)
                            doc.BothSettings.SourceFile = file;
                        return doc.UserSettings;
                    default:
                        throw new IOException("Invalid file: file type must be Config or ConfigDocumentFile");
                }
            }
        }
        /// <summary>
        /// Save the config/settings to a particular file
        /// </summary>
        /// <remarks>
        /// We have updated this to save as <see cref="Document"/> for extra interoperability
        /// </remarks>
        public void SaveTo(string file)
        {
            try
            {
                bool wasFlaggedChanged = Changed;   // Value would get wiped out by creating document
                if (Document == null)
                    Document = new Document(true) { UserSettings = this };
                wasFlaggedChanged |= Document.BothSettings?.Changed ?? false;
                using (var stream = new MemoryStream(10000))
                {
                    using (DataWriter writer = new DataWriter(stream, FileMarkers.ConfigDocumentFile, minVersionToWrite: Document.GetMinVersionToWrite()))
                    {
                        writer.Write(Document);
                    }
                    WriteSettingsStream(stream, file, wasFlaggedChanged, this);
                }
            }
            catch (Exception ex) when (!Globals.Root.IsDebug)      // Don't trap exceptions on debugger, you WANT to fix
            {
                {
                    // On some systems can enter a loop with repeatedly writing a bugger report etc
                    if (!SaveFailureReported)
                        PlatformUtilities.Message(Strings.Item("Config_Save_Failed") + "  " + ex.Message);
                    SaveFailureReported = true;
                }
            }
        }

        internal static void WriteSettingsStream(MemoryStream stream, string file, bool? wasFlaggedChanged, IConfigFile originalObject)
        {
            var resultData = stream.ToArray();
            Globals.Root?.WrittenSettingsFile(file);
            File.WriteAllBytes(file, resultData);
        }


        /// <summary>
        /// Called by IdenticalTo methods in other things when they desire some pre-checking before going into detail
        /// </summary>
        public override bool IdenticalTo(Datum other, bool checkStyles = true)
        {
            Config otherConfig = (Config)other;
            if (Values.Count != otherConfig.Values.Count)
                return false;
            foreach (string key in Values.Keys)
            {
                if (!otherConfig.Values.ContainsKey(key))
                    return false;

                if (Values[key] != otherConfig.Values[key])
                    return false;
            }
            if (PaletteShapes.Count != otherConfig.PaletteShapes.Count)
                return false;
            for (int i = 0; i <= PaletteShapes.Count - 1; i++)
            {
                if (!PaletteShapes[i].IdenticalTo(otherConfig.PaletteShapes[i], checkStyles))
                    return false;
            }
            return true;
        }


        public override int GetMinVersionToWrite()
        {
            var minVersion = PaletteShapes.Select(PS => PS.GetMinVersionToWrite()).DefaultIfEmpty().Max();
            minVersion = Math.Max(minVersion, CustomPalettes.Select(P => P.Value.GetMinVersionToWrite()).DefaultIfEmpty().Max());
            if (ButtonStyle != null)
                minVersion = Math.Max(minVersion, ButtonStyle.Select(S => S.GetMinVersionToWrite()).DefaultIfEmpty().Max());
            if (Values.ContainsKey(Display_Jumps))
                minVersion = Math.Max(144, minVersion);
            return minVersion;
        }


        #region Facilities for student and shared e.g. worksheet accessible to parental control of the task

        /// <summary>
        /// Gets the auto path (worksheet [+shadow]) if specified
        /// </summary>
        public string SaveAutoPath
        {
            get
            {
                string to = ReadString(Config.Save_To);
                if (to == null || !to.Contains(":"))
                    return "";
                return to.Substring(to.IndexOf(":") + 1);
            }
        }

        public SaveOptions SaveOption
        {
            get
            {
                string to = ReadString(Config.Save_To);
                if (to == null)
                    return SaveOptions.Windows;
                if (to.StartsWith("Folder:"))
                    return SaveOptions.AutoFolder;
                if (to.StartsWith("Menu:"))
                    return SaveOptions.AutoMenu;
                return SaveOptions.Windows;
            }
        }
        #endregion

        #region License Objects and Loading & Saving
        Dictionary<LicenceBlock.Products, string> m_LoadedLicences = new Dictionary<LicenceBlock.Products, string>();
        /// <summary>
        /// Provides a list of licences
        /// Two usages: Setting licences usually from the command line, getting licences out
        /// Note that need to check non-null on assign and on getting, because once we've assigned the licences to
        /// the dictionary they are no longer stored
        /// </summary>
        internal Dictionary<LicenceBlock.Products, Licence> LicenceObjects
        {
            get
            {
                if (m_Licences == null)
                {
                    m_Licences = new Dictionary<LicenceBlock.Products, Licence>();
                    foreach (var P in m_LoadedLicences)
                    {
                        m_Licences[P.Key] = new Licence(P.Value, false);
                        Globals.Root.Log.WriteLine("Licence (" + P.Key.ToString() + ") = " + m_Licences[P.Key].Name);
                    }
                    m_LoadedLicences = null;
                }
                return m_Licences;
            }
            set
            {
                m_Licences = value;
                m_LoadedLicences = null;
            }
        }

        void LoadLicenses(DataReader reader)
        {
            m_Licences = null;
            int count = reader.ReadInt32();
            int ic;
            for (ic = 0; ic <= count - 1; ic++)
            {
                LicenceBlock.Products app = (LicenceBlock.Products)reader.ReadInt32();
                string lic = reader.ReadString();
                if (!string.IsNullOrEmpty(lic))
                    m_LoadedLicences[app] = lic;
                else
                    Globals.Root.Log.WriteLine("Null licence for " + app.ToString());
            }
        }

        void SaveLicenses(DataWriter writer)
        {
            if (writer.Version < 63)
                throw new InvalidOperationException("Config cannot save binary versions less than 63");
            Dictionary<LicenceBlock.Products, Licence> keys = new Dictionary<LicenceBlock.Products, Licence>();
            if (m_LoadedLicences != null)
            {
                writer.Write(m_LoadedLicences.Count);
                foreach (KeyValuePair<LicenceBlock.Products, string> KVP in m_LoadedLicences)
                {
                    writer.Write((Int32)KVP.Key);
                    writer.Write(KVP.Value);
                }
            }
            else
            {
                foreach (var forApp in m_Licences.Keys)
                {
                    if (m_Licences[forApp].Valid)
                        keys.Add(forApp, m_Licences[forApp]);
                    else
                        Globals.Root.LogPermanent.WriteLine("Discarding invalid/expired licence: " + forApp.ToString());
                }
                m_Licences = keys;

                writer.Write(m_Licences.Count);
                foreach (var forApp in m_Licences.Keys)
                {
                    try
                    {
                        string text = m_Licences[forApp].GetText(true);
                        writer.Write((Int32)forApp);
                        writer.Write(text);
                    }
                    catch (Exception ex)
                    {
                        Globals.Root.LogPermanent.WriteLine($"Failed to write one licence in config (GetText failed): {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Sets the age and licences, which is known only when the Profile is loaded
        /// </summary>
        internal void SetAgeAndLicence(LicenceBlock.Products preferredAge = LicenceBlock.Products.Undef)
        {
            string pathLicenceFile = System.IO.Path.Combine(Globals.Root.EXEFolder, "license.txt");
            if (!System.IO.File.Exists(pathLicenceFile))
                pathLicenceFile = System.IO.Path.Combine(Globals.Root.EXEFolder, "licence.txt");
            Globals.Root.Log.WriteLine("Prog files licence exists: " + System.IO.File.Exists(pathLicenceFile).ToString() + " @" + pathLicenceFile);
            if (!LicenceObjects.Any() && System.IO.File.Exists(pathLicenceFile))
            {
                // Can't assume any particular text encoding for the humans who generated this, as they probably did in e.g. notepad where every manner of crazy is possible, so use eehh trim
                try
                {
                    string fromFile = System.IO.File.ReadAllText(pathLicenceFile);
                    Globals.Root.LogPermanent.WriteLine("Using licence from prog files");
                    var licence = new Licence(fromFile.Trim(), false);
                    if (licence.Valid)
                        LicenceObjects.Add(licence.Data.Product, licence);
                }
                catch (Exception ex)
                {
                    Globals.Root.Log.WriteLine("Failed loading licence.txt: " + ex.Message);
                }
            }

            if ((int)preferredAge >= 0 && Licence.HasLicence(preferredAge))
            {
                // When you pass in a preferred age you HAVE to have the right licence for that
                Globals.Root.NominalProduct = preferredAge;
                Licence.CurrentApplication = LicenceObjects[preferredAge];
                return;
            }

            // No preferred age, so default to the combined licence, or Infant licence
            Globals.Root.NominalProduct = LicenceBlock.Products.SplashCombined;
            if ((int)preferredAge >= 0)
                Globals.Root.NominalProduct = preferredAge;

            Licence forB = null;
            if (LicenceObjects.ContainsKey(LicenceBlock.Products.SplashCombined))
                forB = LicenceObjects[LicenceBlock.Products.SplashCombined];
            else if (LicenceObjects.ContainsKey(LicenceBlock.Products.SplashInfantJunior))
            {
                forB = LicenceObjects[LicenceBlock.Products.SplashInfantJunior];
                Globals.Root.NominalProduct = LicenceBlock.Products.SplashInfantJunior;
            }
            for (LicenceBlock.Products i = LicenceBlock.Products.SplashInfant; (int)i <= 4; i++)
            {
                if (LicenceObjects.ContainsKey(i))
                {
                    if (forB == null || LicenceObjects[i].Data.SuperiorToOrEqual(forB.Data, true))
                    {
                        Globals.Root.NominalProduct = i;
                        forB = LicenceObjects[i];
                    }
                }
            }
            Licence.CurrentApplication = forB ?? Licence.CreateNull(LicenceBlock.Products.SplashCombined);
        }

        /// <summary>
        /// Sets a particular licence, removing conflicting lesser ones at ages
        /// </summary>
        internal void SetLicence(Licence licence)
        {
            var LicObjects = LicenceObjects;        // Ensure we load what is already there
            LicenceObjects[licence.Data.Product] = licence;
            // Purge licences for lessers if we have this one
            for (LicenceBlock.Products i = LicenceBlock.Products.SplashInfant; (int)i <= (int)LicenceBlock.Products.SplashSenior; i++)
            {
                if (LicenceBlock.AgeContains(licence.Data.Product, i))
                {
                    if (LicObjects.ContainsKey(i))
                    {
                        if (licence.Data.SuperiorToOrEqual(LicObjects[i].Data, false))
                            LicObjects.Remove(i);
                    }
                }
            }
        }

        /// <summary>
        /// Remove a locence that the teacher has confirmed needs to be removed
        /// </summary>
        /// <param name="licence"></param>
        internal void RemoveLicence(Licence licence)
        {
            try
            {
                LicenceObjects.Remove(licence.Data.Product);
            }
            catch (Exception ex)
            {
                PlatformUtilities.LogSubError("Failed to remove licence: " + ex.Message, true);
            }
        }
        #endregion License Objects and Loading

        #region Shims
        static Config()
        {
            g_AccessShims = new Config[4];
            g_AccessShims[0] = new Config() { Values = new Dictionary<string, string>() };
            g_AccessShims[1] = new Config() { Values = new Dictionary<string, string>() { { Show_MouseStepButton, true.ToString() } } };
            g_AccessShims[2] = new Config()
            {
                Values = new Dictionary<string, string>()
                {
                    { Show_MouseStepButton, false.ToString() },
                    { ToolbarIncludeKey(Functions.Codes.Delete), true.ToString() }
                }
            };
            g_AccessShims[3] = new Config()
            {
                Values = new Dictionary<string, string>()
                {
                    { Toolbar_ButtonSize, Toolbar_ButtonSize_Large.ToString() },
                    { Snap_Angle, "45" },
                    { Shape_Resize, false.ToString() },
                    { Show_MouseStepButton, false.ToString() },
                    { ToolbarIncludeKey(Functions.Codes.Delete), true.ToString() }
                }
            };
            g_VIShim = new Config()
            {
                Values = new Dictionary<string, string>()
                {
                    { Moving_Shadow, false.ToString() },
                    { Selection_Bounds, true.ToString() },
                    { Measure_Large_Text, true.ToString() },
                    { Show_InfoMeasurement, false.ToString() },
                    { Show_PageList, false.ToString() },
                    { Shape_Resize, false.ToString() },
                    { Tooltips, false.ToString() },
                    { PageThumb_Numbers, false.ToString() }
                }
            };
            foreach (Config shim in new[] { g_AccessShims[2], g_AccessShims[3] })
            {
                shim.Values.Add("Show_Palette_HundredGrid", AppliedConfig.PersistShowValueAs(ShowStates.ShowOnDemand));
                shim.Values.Add("Show_Palette_NumberLine", AppliedConfig.PersistShowValueAs(ShowStates.ShowOnDemand));
                shim.Values.Add("Show_Palette_NumberPad", AppliedConfig.PersistShowValueAs(ShowStates.ShowOnDemand));
                shim.Values.Add("Show_Palette_Tally", AppliedConfig.PersistShowValueAs(ShowStates.ShowOnDemand));
                shim.Values.Add("Show_Palette_NumberArcLine", AppliedConfig.PersistShowValueAs(ShowStates.ShowOnDemand));
                shim.Values.Add("Show_Palette_Clock", AppliedConfig.PersistShowValueAs(ShowStates.ShowOnDemand));
            }
            g_ExamShim = new Config()
            {
                Values = new Dictionary<string, string>()
                {
                    { Show_InfoMeasurement, false.ToString() },
                    { Multiple_Documents, false.ToString() },
                    { ToolbarIncludeKey(Functions.Codes.Start), false.ToString() },
                    { ToolbarIncludeKey(Functions.Codes.NewDocument), false.ToString() },
                    { ToolbarIncludeKey(Functions.Codes.Open), false.ToString() },
                    { ToolbarIncludeKey(Functions.Codes.ConfigUser), false.ToString() }
                }
            };
            g_CompleteAgeShims = new Config[3];
            g_CompleteAgeShims[0] = new Config()
            {
                Values = new Dictionary<string, string>()
                {
                    { "Show_Palette_Equation.Matrices", false.ToString() },
                    { "Show_Palette_Equation.SetsLogic", false.ToString() },
                    { "Show_Palette_Equation.Standard", false.ToString() },
                    { "Show_Palette_Equation.Symbols", false.ToString() }
                }
            };
            g_CompleteAgeShims[1] = new Config()
            {
                Values = new Dictionary<string, string>()
                {
                    { "Show_Palette_Equation.SetsLogic", false.ToString() },
                    { "Show_Palette_Equation.Symbols", false.ToString() }
                }
            };
        }

        /// <summary>
        /// Settings applied on behalf of the current user's access method and visual impairment choice
        /// </summary>
        public static Config UserShim
        {
            get
            {
                if (g_UserShim == null)
                {
                    g_UserShim = new Config();
                    if (UserUser.ReadBooleanEx(User_VI))
                        g_UserShim.MergeValuesFrom(g_VIShim);
                    g_UserShim.MergeValuesFrom(g_AccessShims[(int)UserUser.ReadEnum(Access_Method, AccessMethods.Both)]);
                }
                return g_UserShim;
            }
        }

        public static void DecacheUserShim()
        {
            g_UserShim = null;
        }

        private void MergeValuesFrom(Config other)
        {
            foreach (var pair in other.Values)
                Values[pair.Key] = pair.Value;
        }

        public static Config GetSplashCompleteShim()
        {
            switch (Profile.CurrentUserProfile.NominalAge)
            {
                case LicenceBlock.Products.SplashInfant:
                    return g_CompleteAgeShims[0];
                case LicenceBlock.Products.SplashJunior:
                    return g_CompleteAgeShims[1];
                case LicenceBlock.Products.SplashSenior:
                    return g_CompleteAgeShims[2];
                default:
                    PlatformUtilities.LogSubError($"Unexpected age in GetSplashCompleteShim:{Profile.CurrentUserProfile.NominalAge}");
                    return null;
            }
        }
        #endregion


        public class PaletteShape : Datum
        {
            public override byte TypeByte
            {
                get
                {
                    return 242;
                }
            }
            public Shape Shape;
            public MemoryImage Thumbnail32;
            public MemoryImage Thumbnail48;
            public MemoryImage Thumbnail64;
            public string Name;
            public bool ApplyStyles = true;
            public bool OnlyStyles = false;
            /// <summary>
            /// Indicates after placing go back to tool by default
            /// </summary>
            public bool ResetToolAfterCreation = false;
            public override void UpdateReferencesObjectsCreated(Document document, DataReader reader)
            {
                Shape.UpdateReferencesObjectsCreated(document, reader);
            }
            /// <summary>
            /// Convinience function to go through the tree applying a recursive function
            /// </summary>
            /// <param name="fn"></param>
            public override void Iterate(DatumFunction fn)
            {
                base.Iterate(fn);
                Shape.Iterate(fn);
            }
            public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
            {
                base.CopyFrom(other, depth, mapID);
                PaletteShape source = (PaletteShape)other;
                Shape = (Shape)source.Shape.Clone(mapID);
                Thumbnail32 = source.Thumbnail32;
                Thumbnail48 = source.Thumbnail48;
                Thumbnail64 = source.Thumbnail64;
                Name = source.Name;
                ApplyStyles = source.ApplyStyles;
                OnlyStyles = source.OnlyStyles;
                ResetToolAfterCreation = source.ResetToolAfterCreation;
            }
            
            public override void Save(DataWriter writer)
            {
                base.Save(writer);
                writer.Write(Shape);
                writer.Write(Name);
                Thumbnail32.Save(writer);
                Thumbnail48.Save(writer);
                Thumbnail64.Save(writer);
                writer.Write(ApplyStyles);
                writer.Write(OnlyStyles);
                writer.Write(ResetToolAfterCreation);
            }
            public override void Load(DataReader reader)
            {
                base.Load(reader);

                Shape = (Shape)reader.ReadData(FileMarkers.Undetermined);
                Name = reader.ReadString();
                Thumbnail32 = new MemoryImage(reader);
                Thumbnail48 = new MemoryImage(reader);
                Thumbnail64 = new MemoryImage(reader);
                ApplyStyles = reader.ReadBoolean();
                OnlyStyles = reader.ReadBoolean();
                ResetToolAfterCreation = reader.ReadBoolean();

                if (OnlyStyles)
                    ApplyStyles = false;
            }
            public override bool IdenticalTo(Datum other, bool checkStyles = true)
            {
                PaletteShape otherShape = (PaletteShape)other;
                if (!Shape.IdenticalTo(otherShape.Shape, checkStyles))
                    return false;
                if (this.Name != otherShape.Name)
                    return false;
                if (this.ApplyStyles != otherShape.ApplyStyles)
                    return false;
                if (this.OnlyStyles != otherShape.OnlyStyles)
                    return false;
                if (this.ResetToolAfterCreation != otherShape.ResetToolAfterCreation)
                    return false;
                return true;
            }
            public override int GetMinVersionToWrite()
            {
                return Shape.GetMinVersionToWrite();
            }
        }
        public class ShapeFolder : Datum
        {
            public override byte TypeByte
            {
                get
                {
                    return 238;
                }
            }
            /// <summary>
            /// Shown to the user, so is translated, even when internal
            /// </summary>
            public string Name = "?";
            public List<Shape.Shapes> Shapes = new List<Shape.Shapes>();
            public ShapeFolder()
            {
            }
            public ShapeFolder(string name)
            {
                Name = name;
            }
            public static readonly ShapeFolder Null = new ShapeFolder("[Folder_General]") { ID = Guid.Empty };
            public override void UpdateReferencesObjectsCreated(Document document, DataReader reader)
            {
            }
            public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
            {
                base.CopyFrom(other, depth, mapID);
                Name = ((ShapeFolder)other).Name;
            }
            public override void Load(DataReader reader)
            {
                base.Load(reader);
                Name = reader.ReadString();
            }
            public override void Save(DataWriter writer)
            {
                base.Save(writer);
                writer.Write(Name);
            }
            public bool IsNull
            {
                get
                {
                    return this == ShapeFolder.Null;
                }
            }
            /// <summary>
            /// Creates a rendered image for a button to choose this folder
            /// </summary>
            /// <param name="size">Must be a multiple of 16</param>
            /// <returns></returns>
            public Bitmap CreateImage(int size)
            {
                Bitmap image = new Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics gr = Graphics.FromImage(image))
                {
                    gr.Clear(Color.Transparent);
                    RenderMultiShapesToButton(gr, Shapes, new Rectangle(0, 0, size, size));
                }
                return image;
            }

            public static void RenderMultiShapesToButton(Graphics gr, IEnumerable<Shape.Shapes> shapes, Rectangle dest, Shape.Shapes frontShape = Shape.Shapes.Null)
            {
                gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                int size = dest.Width * 4 / 5 / 2;
                int inset = (dest.Width - size * 2) / 2;
                dest.X += inset;
                dest.Y += inset;
                int count = 0;

                if (frontShape != Shape.Shapes.Null)
                    shapes = (new[] { frontShape }).Union(shapes);
                foreach (Shape.Shapes sh in shapes)
                {
                    if (Globals.Root.CurrentConfig.ShapeEnabled(sh) && (sh != frontShape || count <= 0))
                    {
                        int left = dest.Left + (count % 2) * size;
                        int top = dest.Top + (count / 2) * size;
                        Rectangle part = new Rectangle(left, top, size, size);
                        Bitmap image = (Bitmap)GUIUtilities.ShapeImage(sh, (int)(Math.Ceiling(size / 16F) * 16));
                        gr.DrawImage(image, part);
                        if (++count > 3)
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Represents a set of config preferences applied by teachers to the system
        /// </summary>
        internal struct Delta
        {
            readonly struct Update : IComparable<Update>
            {
                public readonly float Version;
                public readonly string File;
                public Update(float version, string file)
                {
                    Version = version;
                    File = file;
                }

                public int CompareTo(Update other)
                {
                    return this.Version.CompareTo(other.Version);
                }
            }

            internal static Dictionary<string, Config> LoadDeltas(string file)
            {
                using (var reader = new DataReader(file, FileMarkers.Delta))
                {
                    var conf = new Dictionary<string, Config>();
                    string ID = reader.ReadString();
                    while (!string.IsNullOrEmpty(ID))
                    {
                        reader.ReadString();    // Was key (e.g. Start), now implicit
                        Config conf1 = (Config)reader.ReadData(FileMarkers.Config);
                        conf.Add(ID, conf1);

                        ID = reader.ReadString();
                    }
                    reader.Close();
                    return conf;
                }
            }

            /// <summary>
            /// Runs down the list of deltas found in the specified folder and applies them in version order if required
            /// </summary>
            internal static void ApplyDeltas(string folder)
            {
                Activities.EnsureAllActivitiesLoaded();
                var deltas = new List<Update>();
                foreach (string file in Directory.GetFiles(folder))
                {
                    string name = Path.GetFileNameWithoutExtension(file);
                    if (name.Length > 3 && name[2] == '-')
                    {
                        // If it has a language identification prefix, like FR-123, FR-231, then only use the one for the active language, or default
                        string countryIdent = name.Substring(0, 2);
                        name = name.Substring(3);
                        if (countryIdent != Strings.Language2)
                            continue;
                    }
                    try
                    {
                        float version = SoftwareVersion.VersionNumberFromString(name);
                        deltas.Add(new Update(version, file));
                    }
                    catch (Exception)
                    {
                        PlatformUtilities.LogSubError("Could not parse delta file: " + name);
                    }
                }
                deltas.Sort();
                float versionLastApplied = SystemConfig.ReadSingle(Delta_Applied);
                foreach (var delta in deltas)
                {
                    if (delta.Version > versionLastApplied)
                    {
                        ApplyDeltaFile(delta.File, delta.Version);
                        Globals.Root.LogPermanent.WriteLine($"Applied delta file: {delta.Version} = {Path.GetFileName(delta.File)}");
                    }
                }
                SystemConfig.Write(Delta_Applied, SoftwareVersion.Version);
            }

            /// <summary>
            /// Applies a delta to a literal Config, i.e. a single default setting
            /// </summary>
            internal static void ApplySingleDelta(Config delta, List<Config> configs)
            {
                foreach (Config C in configs)
                {
                    foreach (string key in delta.Values.Keys)
                    {
                        if (string.IsNullOrEmpty(delta.Values[key]))
                            C.RemoveValue(key);
                        else
                        C.Write(key, delta.Values[key]);
                    }
                    foreach (KeyValuePair<Guid, Datum> pal in delta.CustomPalettes)
                    {
                        Globals.Root.LogPermanent.WriteLine($"Applied palette in config delta: {pal.Key} to {C.ID}");
                        C.CustomPalettes[pal.Key] = pal.Value;
                    }
                    if (delta.ShapeSequence != null)
                        C.ShapeSequence = delta.ShapeSequence;
                    if (delta.PaletteShapes?.Any() == true)
                    {
                        foreach (PaletteShape shape in delta.PaletteShapes)
                        {
                            var current = C.PaletteShapes.FirstOrDefault(ps => ps.ID == shape.ID);
                            if (current != null)
                                C.PaletteShapes.Remove(current);
                            C.PaletteShapes.Add(shape);
                        }
                    }
                }
            }

            private static void ApplyDeltaFile(string file, float version)
            {
                try
                {
                    var deltas = LoadDeltas(file);
                    foreach (string target in deltas.Keys)
                    {
                        Globals.Root.Log.WriteLine($"Delta {version}/{target}");
                        var configs = new List<Config>();
                        if (target.StartsWith("User_")) // e.g. "User_Infant"
                        {
                            var kind = target.Substring(5);
                            foreach (Profile user in Profile.Profiles)
                            {
                                if (user.BasisProfile.ToString() == kind)
                                {
                                    configs.Add(user.Config);
                                    Globals.Root.Log.WriteLine("Applies to " + user.MainFilePath);
                                }
                            }
                        }
                        else
                        {
                            Config config = FromDeltaID(target);
                            if (config != null)
                            {
                                configs.Add(config);
                                Globals.Root.Log.WriteLine("Applies to " + (config.SourceFile ?? "Unknown file"));
                            }
                        }
                        ApplySingleDelta(deltas[target], configs);
                    }
                    int versionI = (int)(version * 10 + 0.001);
                    switch (versionI)
                    {
                        case 2040:
                            var activity = Activities.Item(Activities.SeniorNumbersID);
                            if (activity != null)
                                activity.Name = Strings.Item("Activity_Numbers_Senior_Display");
                            break;
                        case 3025:
                        case 3028:  // Orange buttonstyle changes
                            Profile.ResetAllButtonStyles();
                            break;
                        case 3101:  // Add Number Blocks to Infant and Junior start menus (if it exists)
                            foreach (Profile user in Profile.Profiles)
                            {
                                if (user.NominalAge == LicenceBlock.Products.SplashJunior || user.NominalAge == LicenceBlock.Products.SplashInfant)
                                    user.Start?.EnsureActivity(Activities.NumberBlocksID);
                            }
                            break;
                        case 3120:
                        case 3124:
                            Activities.Item(Activities.NumberBlocksID).Info.AgeRange = "5-11";
                            break;
                    }
                    if (version == 312f)
                        Globals.ShowUpgradeNotes = version;
                }
                catch (Exception ex)
                {
                    PlatformUtilities.LogSubError(ex, true, false, false);
                }
            }
        }
        #region Config Enumerations
        /// <summary>
        /// Collected as int at some points, so specified values have to be maintained at the same definition
        /// </summary>
        public enum MouseStepDefaults
        {
            Small = 1,
            Medium = 4,
            Large = 25
        }
        public enum SaveOptions
        {
            Windows,
            AutoFolder,
            AutoMenu
        }
        public enum DiscardOptions {
            Ask,
            Save,
            Discard
        }
        public enum StartTypes
        {
            ChooseUser,
            UserMenu,
            Document
        }
        public enum ShowStates
        {
            /// <summary>
            /// Indicates that a visualisation is within the predefined toolbar list, so its state is determined globally
            /// </summary>
            _NotDefined = -1,
            Hide = 0,
            Show = 1,
            /// <summary>
            /// Show in the work area so it can be dragged
            /// </summary>
            ShowOnScreen = 2,
            /// <summary>
            /// Show in a locked down area above/left
            /// </summary>
            ShowAsCallout = 3,
            /// <summary>
            /// Do not show initially, but allow student to show if they wish
            /// </summary>
            ShowOnDemand = 4,
        }
        /// <summary>
        /// Indicates which mouse pointer offset should be used when jumping between shapes
        /// </summary>
        public enum JumpTargetMode {
            /// <summary>
            /// Indicates to always put the mouse pointer at the shape grab spot top left
            /// </summary>
            Off,
            /// <summary>
            /// This is the inherited formerly boolean setting to magically depend on the shape direction of travel
            /// </summary>
            Directional,
            /// <summary>
            /// Indicates to always use the grabspot, with no directional jump capability
            /// </summary>
            GrabSpotOnly
        }
        public enum Sides
        {
            Left = 3,
            Right = 4,
            Top = 1,
            Bottom = 2
        }
        public enum AccessMethods
        {
            Both,
            Keyboard,
            Pointer,
            Eyegaze,
        }

        public enum Levels
        {
            // DONT CHANGE ORDER -- the values are accessed sequentially

            #region General

            DocumentUser,
            DocumentBoth,
            UsersActivity,
            ActivityUserMode,
            ActivityBoth,
            User,
            AccessShim,
            System,

            [System.ComponentModel.Description("DocumentUser")]
            _First = DocumentUser,
            [System.ComponentModel.Description("System")]
            _Last = System,

            _Auto = -1,
            _Unknown = -2,
            #endregion
        }


        #endregion
        public const int BUTTONSTYLES = 2;
        /// <summary>
        /// Contains the user's colour settings for the buttons, and the resource types (some constant things not indexed here)
        /// </summary>
        public List<ButtonStyle> ButtonStyle;

        public string[] ShapeSequence;


        /// <summary>
        /// Data read from legacy file versions, retained for upgrading
        /// </summary>
        internal List<object> LegacyData;

        /// <summary>
        /// Custom palettes may be local to the activity or global to all activities, but they need to be in the configuration as global as they
        /// might not have their own .PaletteWithin set.
        /// </summary>
        public DatumList CustomPalettes = new DatumList();
        public const string EXTENSION = ".amvcfg";
        #region Support for Specific config object
        internal bool AutoCreated = false;
        /// <summary>
        /// Non-null if this is the top level config and has specifics within - map of keys to configs
        /// </summary>
        internal Dictionary<string, Config> Specifics;
        #endregion
        public Document Document;
        public static Config SystemConfig;
        public static Config UserUser;
        public static Config UserTeacher;
        private Dictionary<string, string> Values = new Dictionary<string, string>();
        internal string SourceFile;
        internal static bool SaveFailureReported = false;
        public bool Changed;
        private Dictionary<LicenceBlock.Products, Licence> m_Licences;
        private static readonly Config[] g_AccessShims;
        private static readonly Config g_VIShim;
        /// <summary>
        /// This is only applied to the current available exam set
        /// </summary>
        public static readonly Config g_ExamShim;
        private static readonly Config[] g_CompleteAgeShims;
        private static Config g_UserShim;
        #endregion

    }
}
