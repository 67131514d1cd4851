/*
 * Keeps the program's user profiles. Each profile bundles a user-level Config with a picture, a
 * start-menu tree, recent files with their last pages, palette positions and an age template.
 * InitialiseUsers must run first: it loads every profile file in the config folder, converts old
 * .amvcfg files, creates licensed defaults when no pupils exist and restores the last selected
 * user. The teacher profile is held apart in TeacherProfile, while pupils live in the static
 * Profiles list, and UserIndex picks the current one. SelectUser then rebuilds the applied
 * configuration from the system and user configs. Profiles persist through the
 * DataWriter/DataReader Datum format, via Save and Load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using static Splash.Config;

namespace Splash
{
	//	The Profile class stores the definition of a user. The installation ships with a set of
	//	standard profiles; those matching the licence are created as users.

	internal class Profile : Datum, IConfigFile
	{
		/// <summary>
		/// The same extension is used for saved profiles in the config folder and for the template
		/// profiles in the internal folder.
		/// </summary>
		public const string EXTENSION = ".splprofile";	

		public string Name;

		public Config Config;
		/// <summary>
		/// When set, this replaces the ID in the file and folder names. The teacher uses TEACHER,
		/// and pupils leave it null so that their files are named by GUID.
		/// </summary>
		public string SpecialFileName;
		/// <summary>
		/// The age template this profile was built from. It drives ChangeBasis, the default picture
		/// and the licence matching.
		/// </summary>
		public StandardProfile BasisProfile;

		public const string TEACHER = "Teacher";

		//Linked to main settings
		internal static bool UsersInitialised;
		/// <summary>
		/// Set only when InitialiseUsers found no pupil profiles and had to create them.
		/// </summary>
		internal static bool CreatedDefaultProfiles;

		/// <summary>
		/// A recent-file entry. CurrentPage is -1 when no page is known.
		/// </summary>
		private struct Recent
		{
			public string Path;
			public int CurrentPage;
			public Recent(string path, int currentPage)
			{
				Path = path;
				CurrentPage = currentPage;
			}
		}
		/// <summary>
		/// Ordered oldest first: RememberFile appends the newest entry at the end and trims from
		/// the front.
		/// </summary>
		private List<Recent> m_RecentFiles = new List<Recent>();

		/// <summary>
		/// Kept outside Profiles, so UserIndex and SelectUser never reach the teacher.
		/// </summary>
		public static Profile TeacherProfile;
		
		public MemoryImage Picture;
		public StartRoot Start;

		/// <summary>
		/// Keyed by palette ID. It may be null, which Save, StorePalettePositions and
		/// RestorePalettePositions all handle.
		/// </summary>
		public Dictionary<string, PalettePosition> PalettePositions;

		/// <summary>
		/// Values start at 1 and are stored as a single byte. StandardProfiles yields them in
		/// declaration order.
		/// </summary>
		public enum StandardProfile : byte
		{
			Infant = 1,
			Junior,
			Senior,
			SeniorAdvanced,
		}

		public Profile()
		{ }

		/// <summary>
		/// Unpacks LegacyData by fixed slot: 0 holds the recent paths, each given page -1, 1 the
		/// start tree, 2 the picture and 3 the palette positions. Unlike FromOldConfigFile, it
		/// leaves LegacyData in place and does not set BasisProfile.
		/// </summary>
		public static Profile FromImportedConfig(Config config)
		{
			Profile ret = new Profile() { Config = config, Name = "?" };
			ret.m_RecentFiles = ((List<string>)config.LegacyData[0]).Select(file => new Recent(file, -1)).ToList();
			ret.Start = (StartRoot)config.LegacyData[1];
			ret.Picture = (MemoryImage)config.LegacyData[2];
			ret.PalettePositions = (Dictionary<string, PalettePosition>)config.LegacyData[3];
			return ret;
		}

		public override string ToString() { return string.Format("{0}: {1}", Name, ID); }

		public static string ConfigFolder { get { return Globals.Root.ConfigFolder; } }

		public string MainFilePath
		{
			get
			{
				// A pupil's file becomes Profile_<guid>.splprofile and the teacher's becomes
				// Profile_Teacher.splprofile. FolderPath is the same name without the extension.
				return Path.Combine(ConfigFolder, "Profile_" + (SpecialFileName ?? ID.ToString()) + Profile.EXTENSION);
			}
		}

		public string FolderPath
		{
			get
			{
				return Path.Combine(ConfigFolder, "Profile_" + (SpecialFileName ?? ID.ToString()));
			}
		}

		/// <summary>
		/// Lower-cases the name. It is used only to find a resource folder to move in
		/// UpgradeV2User.
		/// </summary>
		public static string OldFolderPathForName(string name)
		{
			return Path.Combine(ConfigFolder, "user_" + name.ToLower());
		}

		/// <summary>
		/// Makes sure Config has a Document, because Save(DataWriter) writes Config.Document. It
		/// serialises to memory at format 149 and passes the stream to Config.WriteSettingsStream.
		/// Outside debug, failures are logged and the message box appears only once per Config,
		/// through SaveFailureReported. In debug builds the exception propagates.
		/// </summary>
		public void Save(bool reportErrors = true)
		{
			var destination = MainFilePath;

			try
			{
				if (Config.Document == null)
					Config.Document = new Document(true) { UserSettings = Config };
				using (var stream = new MemoryStream(10000))
				{
					using (var writer = new DataWriter(stream, FileMarkers.Profile, 149))
						writer.Write(this);
					Config.WriteSettingsStream(stream, destination, null, this);
				}
				Config.SourceFile = destination; // a profile made from a template is read again from here
			}
			catch (Exception ex)
			when (!Globals.Root.IsDebug)
			{
				PlatformUtilities.LogSubError(ex);
				if (!Config.SaveFailureReported)
					PlatformUtilities.Message(Strings.Item("Config_Save_Failed") + "  " + ex.Message);
				Config.SaveFailureReported = true;
			}
		}

		private static Profile FromOldConfigFile(string path)
		{
			try
			{
				// The name is the file name with its first five characters dropped, so
				// "User_Sam.amvcfg" gives "Sam". Any failure outside debug is logged and returns
				// null.
				var conf = Config.FromFile(path, Levels.User);
				conf.EnsureUserResources();
				Profile profile = new Profile() { Name = Path.GetFileNameWithoutExtension(path).Substring(5), Config = conf };
				profile.m_RecentFiles = ((List<string>)conf.LegacyData[0]).Select(file => new Recent(file, -1)).ToList();
				profile.Start = (StartRoot)conf.LegacyData[1];
				profile.Picture = (MemoryImage)conf.LegacyData[2];
				profile.PalettePositions = (Dictionary<string, PalettePosition>)conf.LegacyData[3];
				// Reads the basis from the stored setting, defaulting to the global NominalAge,
				// and narrows it through byte.
				profile.BasisProfile = (StandardProfile)(byte)conf.ReadInteger("Nominal_Age_Product", (int)Globals.Root.NominalAge);
				// LegacyData is cleared once its slots have been copied into the profile.
				conf.LegacyData = null;
				return profile;
			}
			catch (Exception ex)
			when (!Globals.Root.IsDebug)
			{
				Globals.Root.LogPermanent.WriteLine(string.Format("Failed to load user config file: {0}: {1}", path, ex));
				PlatformUtilities.LogSubError(ex, false, false);
				return null;
			}
		}

		internal static Profile FromProfileFile(string path)
		{
			using (DataReader reader = new DataReader(path, FileMarkers.Profile))
			{
				// Set before ReadData so that the embedded Document loads its Config at user
				// level.
				Document.ConfigLevelHint = Config.Levels.User;
				var user = (Profile)reader.ReadData(FileMarkers.Profile);
				// References are resolved only after the whole object graph is read. SourceFile is
				// recorded for Reload and FindProfileLoadedFrom.
				user.Config.Document.UpdateReferencesObjectsCreated(user.Config.Document, reader);
				user.Config.SourceFile = path;
				return user;
			}
		}

		/// <summary>
		/// Swaps in a freshly read object. Anything still holding the old instance keeps the old
		/// data. Throws if the profile is neither the teacher nor in Profiles.
		/// </summary>
		internal static void Reload(Profile profile)
		{
			var loaded = FromProfileFile(profile.Config.SourceFile);
			if (profile == TeacherProfile)
				TeacherProfile = loaded;
			else
			{
				int i = Profiles.IndexOf(profile);
				if (i < 0)
					throw new ArgumentException("profile");
				Profiles[i] = loaded;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void InitialiseUsers()
		{
			UsersInitialised = true;

			//load profiles
			string[] list = Directory.GetFiles(ConfigFolder, "*" + EXTENSION);
			Profile profile;
			foreach (string file in list)
			{
				profile = FromProfileFile(file);
				var name = Path.GetFileNameWithoutExtension(file);
				if (name == "Profile_Teacher")
				{
					TeacherProfile = profile;
					TeacherProfile.SpecialFileName = TEACHER;
				}
				else
				{
					Profiles.Add(profile);
				}
			}

			//handles upgrade from v2
			if (TeacherProfile == null)
			{
				var oldTeacherConfigPath = Path.Combine(ConfigFolder, "Teacher.amvcfg");
				if (File.Exists(oldTeacherConfigPath))
					TeacherProfile = FromOldConfigFile(oldTeacherConfigPath);
				if (TeacherProfile == null)
					TeacherProfile = FromProfileFile(Path.Combine(Globals.Root.InternalFolder, "Profile_Teacher" + EXTENSION));
				TeacherProfile.SpecialFileName = Profile.TEACHER;
				TeacherProfile.Save(false);
			}

			// Both lines run on every start, whatever the teacher file held.
			ResetAllButtonStyles(TeacherProfile);
			TeacherProfile.Config.Write("Advanced_Editing", true);
			
			//more upgrade from v2
			list = Directory.GetFiles(ConfigFolder, "User*.amvcfg");
			foreach (string file in list)
				UpgradeV2User(file);

			Globals.Root.Log.WriteLine(Profile.Profiles.Count.ToString() + " users found");
			// Runs only when no pupils were found. AutoCreated is cleared so that
			// SaveUserConfigs(true) writes each new profile. The unsaved "Default" fallback keeps
			// Profiles non-empty, so CurrentUserProfile has an entry to index.
			if (Profiles.Count == 0)
			{
				// Creates default profiles appropriate to the licence
				// and saves them.
				CreatedDefaultProfiles = true;
				Globals.Root.LogPermanent.WriteLine("No users - creating defaults");
				foreach (StandardProfile sp in StandardProfiles)
				{
					if (Licence.HasLicence(AgeFromStandard(sp)))
						CreateDefaultUser(sp).Config.AutoCreated = false;
				}
				SaveUserConfigs(true);
				if (Profile.Profiles.Count == 0)
					Profile.Profiles.Add(new Profile() { Name = "Default", Config = new Config() });
			}

			// Listed in the order of their file names, as Windows gives the files, so that the same
			// order comes back at each start, whatever order the file system gives them in.
			Profiles.Sort((first, second) => string.Compare(first.MainFilePath, second.MainFilePath, StringComparison.OrdinalIgnoreCase));
			// Restores the last user by name. If there is none, UserIndex keeps its value,
			// initially 0. UserIndex is assigned directly, so CurrentConfig is not rebuilt here.
			string current = SystemConfig.ReadString("Current_User");
			var currentUser = FindByName(current);
			if (!string.IsNullOrEmpty(current) && currentUser != null)
				UserIndex = Profiles.IndexOf(currentUser);
			CurrentUserProfile.Start?.Iterate(s => (s as StartResource)?.ShadowFileChanged());
		}

		private static void UpgradeV2User(string file)
		{
			// Steps run in order: load, add, save in the new format, move the resource folder,
			// delete the old file. If the move fails it returns early, and the old .amvcfg is
			// kept.
			var v2User = FromOldConfigFile(file);
			if (v2User == null)
				return;
			// A duplicate name is only logged; the profile is added anyway.
			var existing = FindByName(v2User.Name);
			Globals.Root.Log.WriteLine(string.Format("V2 User found: {0}, name already exists: {1}", v2User.Name, existing != null));
			Profiles.Add(v2User);
			v2User.Save(false);

			//move the resource folder
			try
			{
				string oldFolder = OldFolderPathForName(v2User.Name);
				if (Directory.Exists(oldFolder))
					Directory.Move(oldFolder, v2User.FolderPath);
			}
			catch (Exception ex)
			{
				PlatformUtilities.LogSubError(ex, true, false);
				PlatformUtilities.Message(Strings.Item("User_Rename_FolderFailed"));
				return;
			}

			//delete the old file
			try
			{
				File.Delete(file);
			}
			catch (Exception ex)
			{
				Globals.Root.LogPermanent.WriteLine("Failed to remove old v2 config file " + file + ": " + ex.Message);
			}
		}

		static AppliedConfig CurrentConfig { get { return Globals.Root.CurrentConfig; } }

		public static Profile CurrentUserProfile { get { return Profiles[UserIndex]; } }

		/// <summary>
		/// Returns null when a profile with the name (by default the localised standard name) already exists. Otherwise
		/// it loads the template, gives it a new GUID so its file name is unique, and sets
		/// SpecialFileName to null so files are named by that ID.
		/// </summary>
		public static Profile CreateDefaultUser(StandardProfile standard, string name = null)
		{
			name = name ?? StandardName(standard);
			if (FindByName(name) != null)
			{
				PlatformUtilities.LogSubError("Trying to create default user, but the user already exists: " + name);
				return null;
			}

			Profile profile = FromProfileFile(FileForStandard(standard));
			profile.Name = name;
			profile.ID = Guid.NewGuid();
			profile.Picture = new MemoryImage((Bitmap)frmUsers.GetDefaultUserImage(profile.BasisProfile));

			profile.SpecialFileName = null;

			Profiles.Add(profile);
			profile.Save(false);
			Globals.Root.LogPermanent.WriteLine("Added profile: " + name);
			return profile;
		}

		public static void CreateDefaultUsersForLicence(Licence licence)
		{
			// Acts only for products up to SplashAdvanced. A standard is created when the
			// licence's age range contains its product or equals it, and only if no pupil already
			// has that basis.
			if (licence.Data.Product <= LicenceBlock.Products.LastAge)
			{
				foreach (StandardProfile sp in StandardProfiles)
				{
					var lp = AgeFromStandard(sp);
					if (LicenceBlock.AgeContains(licence.Data.Product, lp) || licence.Data.Product == lp)
					{
						if (!HaveUserOfType(sp))
							CreateDefaultUser(sp);
					}
				}
				SaveUserConfigs(true);
			}
		}

		internal LicenceBlock.Products NominalAge
		{
			get
			{
				return AgeFromStandard(BasisProfile);
			}
		}

		public static bool HaveUserOfType(StandardProfile standard)
		{
			// Matches by basis, not by name, so a renamed pupil still counts.
			return Profiles.Any(P => P.BasisProfile == standard);
		}

		public static Profile FindByName(string name)
		{
			return Profiles.Where(P => P.Name == name).FirstOrDefault();
		}

		public static Profile FindByID(Guid id)
		{
			return Profiles.Where(P => P.ID.Equals(id)).FirstOrDefault();
		}

		#region Users and Profiles

		public static string CurrentUserDisplayname { get { return Profile.Profiles[Profile.UserIndex].Name; } }

		public static void DeleteCurrentUser()
		{
			// Refuses to delete when fewer than two pupils remain.
			if (Profiles.Count < 2)
				return; //Lets have at least one
			Profile user = Profile.CurrentUserProfile;
			// File removal is best effort: failures are logged, and the profile is still removed
			// from the list.
			try
			{
				File.Delete(user.MainFilePath);
				if (Directory.Exists(user.FolderPath))
					Directory.Delete(user.FolderPath, true);
			}
			catch (Exception ex)
			{
				PlatformUtilities.LogSubError("Delete user config or folder failed: " + ex.Message);
			}

			// If the last entry was deleted, the index steps back. With three pupils and index 2,
			// the list drops to two and index 1 is selected. Setting UserIndex to -1 first makes
			// SelectUser's same-index check pass.
			Profiles.RemoveAt(UserIndex);
			if (UserIndex >= Profiles.Count)
				UserIndex--;
			int index = UserIndex;
			UserIndex = -1;
			SelectUser(index);
		}

		public static void SelectUser(int index)
		{
			if (UserIndex == index)
				return;
			// An index past the end is clamped to the last pupil. A negative one is not clamped.
			UserIndex = Math.Min(index, Profiles.Count - 1);
			Config.UserUser = Profiles[UserIndex].Config;

			//Remove old priority configs
			Globals.Root.CurrentConfig = new AppliedConfig();
			CurrentConfig.AddConfigAtEnd(Config.SystemConfig);
			CurrentConfig.AddConfigWithPriority(Config.UserUser);
			Globals.Root.ShapeFolders = Globals.Root.CurrentConfig.GetAllShapesInFolders(true);

			ButtonStyle.SetDefaultOnUserChange();
			CurrentUserProfile.Start?.Iterate(s => (s as StartResource)?.ShadowFileChanged());

			// Saving the name lets InitialiseUsers restore this user on the next start.
			Config.SystemConfig.Write("Current_User", CurrentUserProfile.Name);
		}

		#endregion Users and Profiles

		public static void SaveUserConfigs(bool allUsers = false)
		{
			try
			{
				// When the internal folder path contains "installer files", recent lists are
				// emptied before saving.
				if (Globals.Root.InternalFolder.ToLower().Contains("installer files"))
				{
					CurrentUserProfile.m_RecentFiles?.Clear();
					TeacherProfile?.m_RecentFiles?.Clear();
				}

				// The teacher is saved only when its Config is known not to be AutoCreated. With
				// allUsers false, only the current pupil is saved.
				if (TeacherProfile?.Config?.AutoCreated == false)
					TeacherProfile.Save(true);
				if (allUsers)
				{
					foreach (Profile user in Profiles)
						if (!user.Config.AutoCreated)
							user.Save(true);
				}
				else
					CurrentUserProfile.Save(true);
			}
			catch (Exception ex)
			when (!Globals.Root.IsDebug)
			{
				PlatformUtilities.LogSubError(ex, false, false);
			}
		}

		/// <summary>
		/// The argument must already be lower case for the teacher test. Pupils are compared
		/// case-insensitively.
		/// </summary>
		public static Profile FindProfileLoadedFrom(string fileLower)
		{
			if (fileLower == TeacherProfile.Config.SourceFile.ToLower())
				return TeacherProfile;
			return Profiles.Cast<Profile>().Where(P => string.Compare(P.Config.SourceFile, fileLower, true) == 0).FirstOrDefault();
		}

		/// <summary>
		/// The order is stored picture, then null, then the teacher image when Config is the
		/// UserTeacher instance, then the default image for the basis.
		/// </summary>
		public Image GetPicture(bool returnDefaultIfNull)
		{
			if (Picture != null)
				return Picture.GetNetImage(false);
			else if (!returnDefaultIfNull)
				return null;
			else if (Config == Config.UserTeacher)
				return frmUsers.GetDefaultTeacherImage(128);
			else
				return frmUsers.GetDefaultUserImage(BasisProfile);
		}

		/// <summary>
		/// An empty path returns the Start root. Element 0 is skipped as the root, and each later
		/// element must match a child's Text, so "Root\Maths\Shapes" walks Maths and then Shapes. A
		/// missing element, a path that goes through a non-page, or any error returns null.
		/// </summary>
		public StartItem FindStartItemFromPath(string path, bool mustBePage = false)
		{
			StartItem node = Start;
			if (string.IsNullOrEmpty(path) || node == null)
				return node;
			string[] elements = path.Split(Path.DirectorySeparatorChar.ToString().ToCharArray());
			try
			{
				for (int i = 1; i <= elements.Length - 1; i++)
				{
					if (!(node is StartPage))
						throw new Exception("Path continues within a document");
					var page = (StartPage)node;
					var child = page.Items.FirstOrDefault(x => x.Text.Replace(Path.DirectorySeparatorChar, '\\') == elements[i]);
					if (child == null)
					{
						PlatformUtilities.LogSubError("Cannot find '" + elements[i] + "' within path '" + path + "'");
						return null;
					}
					node = child;
				}
				if (mustBePage && !(node is StartPage))
				{
					PlatformUtilities.LogSubError("Specified start menu path '" + path + "' is not a page");
					return null;
				}
				return node;
			}
			catch (Exception ex)
			{
				PlatformUtilities.LogSubError(ex, false);
				return null;
			}
		}

		public void StorePalettePositions()
		{
			// Only palettes shown on screen or on demand are recorded. Existing entries are
			// updated in place, and hidden palettes keep their last stored position.
			if (PalettePositions == null)
				PalettePositions = new Dictionary<string, PalettePosition>();
			Globals.Root.CurrentConfig.CreatePaletteLists();
			foreach (Palette palette in Palette.List.Values)
			{
				var ShowState = Globals.Root.CurrentConfig.ShowPaletteEx(palette);
				if (ShowState == ShowStates.ShowOnScreen || ShowState == ShowStates.ShowOnDemand)
				{
					if (!PalettePositions.ContainsKey(palette.ID))
						PalettePositions.Add(palette.ID, palette.Position.Clone());
					else
						PalettePositions[palette.ID].CopyFrom(palette.Position);
				}
			}
			// Drops entries whose palette ID is gone. ToList takes a copy so the dictionary is not
			// changed while being enumerated.
			var orphans = PalettePositions.Keys.Where(key => !Palette.List.ContainsKey(key)).ToList();
			foreach (string orphan in orphans)
				PalettePositions.Remove(orphan);
		}

		/// <summary>
		/// Copies into each live palette's Position and ignores keys with no matching palette.
		/// </summary>
		public void RestorePalettePositions()
		{
			if (PalettePositions == null)
				return;
			foreach (string key in PalettePositions.Keys)
				if (Palette.List.ContainsKey(key))
					Palette.List[key].Position.CopyFrom(PalettePositions[key]);
		}

		/// <summary>
		/// Moves the file to the end as newest. A negative page keeps the page stored before. From
		/// [a(3), b(5)], RememberFile(a, -1) gives [b(5), a(3)]. Past 10 entries, the oldest are
		/// dropped.
		/// </summary>
		public void RememberFile(string file, int page)
		{
			if (string.IsNullOrEmpty(file))
				return;
			var match = m_RecentFiles.FindIndex(x => x.Path == file);
			if (match >= 0)
			{
				if (page < 0)
					page = m_RecentFiles[match].CurrentPage;
				m_RecentFiles.RemoveAt(match);
			}
			m_RecentFiles.Add(new Recent(file, page));
			while (m_RecentFiles.Count > MAXIMUMRECENTFILES)
				m_RecentFiles.RemoveAt(0);
		}

		public bool HasRecentFiles { get { return m_RecentFiles.Count > 0; } }
		/// <summary>
		/// Returned oldest first, as stored.
		/// </summary>
		public List<string> DisplayedRecentFiles { get { return m_RecentFiles.Select(R => R.Path).ToList(); } }
		const int MAXIMUMRECENTFILES = 10;

		public void ClearRecentFiles()
		{
			m_RecentFiles.Clear();
		}

		/// <summary>
		/// Updates the page only for a file already in the list. It neither adds nor reorders.
		/// </summary>
		public void RememberPage(Document doc, int page)
		{
			if (string.IsNullOrEmpty(doc.Filename))
				return;
			string file = doc.Filename;
			var match = m_RecentFiles.FindIndex(x => x.Path == file);
			if (match >= 0)
			{
				m_RecentFiles[match] = new Recent(file, page);
				return;
			}
		}

		/// <summary>
		/// Returns -1 both for an unknown file and for a file with no known page.
		/// </summary>
		public int LastRememberedPageForFile(string file)
		{
			var match = m_RecentFiles.FindIndex(x => x.Path == file);
			if (match >= 0)
				return m_RecentFiles[match].CurrentPage;
			return -1;
		}

		#region I/O

		public override byte TypeByte { get { return (byte)FileMarkers.Profile; } }

		public override void UpdateReferencesObjectsCreated(Document document, DataReader reader)
		{
			//Nothing here
		}

		public override void Load(DataReader reader)
		{
			// Fields must be read in the order Save writes them. The older-format branches fill
			// the same fields with defaults.
			base.Load(reader);
			Name = reader.ReadString();
			// At format 134, SpecialFileName was a plain string. Every other format reads it as an
			// optional string.
			if (reader.Version == 134)
				SpecialFileName = reader.ReadString();
			else
				SpecialFileName = reader.ReadOptionalString();
			// The Config is not stored directly; it comes from the embedded Document's
			// UserSettings.
			Config = ((Document)reader.ReadData(FileMarkers.Document)).UserSettings;
			Picture = reader.ReadOptionalMemoryImage();
			Start = (StartRoot)StartItem.ReadFrom(reader, null);
			if (reader.Version < 147)
			{
				//Before version 147 there was no current page as an int after the filename
				m_RecentFiles = reader.ReadListString().Select(file => new Recent(file, -1)).ToList();
			}
			else
				m_RecentFiles = reader.ReadListCustom<Recent>(r => new Recent(r.ReadString(), r.ReadInt32()));
			PalettePositions = LoadPalettePositions(reader);
			// Before format 139 there is no basis byte, so the basis is taken from the
			// Nominal_Age_Product setting.
			if (reader.Version >= 139)
				BasisProfile = (StandardProfile)reader.ReadByte();
			else
				BasisProfile = (StandardProfile)(byte)Config.ReadInteger("Nominal_Age_Product", (int)Globals.Root.NominalAge);
		}

		public override int GetMinVersionToWrite()
		{
			// Save always writes the format 147 layout: pages after paths, an optional
			// SpecialFileName and a basis byte.
			return 147;
		}

		public override void Save(DataWriter writer)
		{
			base.Save(writer);
			writer.Write(Name);
			writer.WriteOptionalString(SpecialFileName);
			writer.Write(Config.Document);
			writer.WriteOptionalMemoryImage(Picture);
			// A null Start is written as a single zero byte.
			if (Start == null)
				writer.WriteByte(0);
			else
				Start.Save(writer);
			writer.WriteListCustom<Recent>(m_RecentFiles, (w, R) => { w.Write(R.Path); w.Write(R.CurrentPage); });
			// A null dictionary is written as count 0, and LoadPalettePositions turns count 0 back
			// into null.
			if (PalettePositions == null)
				writer.Write(0);
			else
			{
				writer.Write(PalettePositions.Count);
				foreach (var key in PalettePositions.Keys)
				{
					writer.Write(key);
					PalettePositions[key].Save(writer);
				}
			}
			writer.WriteByte((byte)BasisProfile);
		}

		/// <summary>
		/// Copies the settings into the existing Config, which must not be null. The Picture is
		/// shared by reference. Palette positions are deep-cloned only at Properties depth or
		/// above. Name, Start, recent files and basis are not touched here.
		/// </summary>
		public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
		{
			base.CopyFrom(other, depth, mapID);
			Profile source = (Profile)other;
			Config.CopyFrom(source.Config, depth, mapID);
			Picture = source.Picture;
			if (depth >= CopyDepth.Properties)
			{
				if (source.PalettePositions == null)
					PalettePositions = null;
				else
				{
					PalettePositions = new Dictionary<string, PalettePosition>();
					foreach (var key in source.PalettePositions.Keys)
						PalettePositions.Add(key, source.PalettePositions[key].Clone());
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static Dictionary<string, PalettePosition> LoadPalettePositions(DataReader reader)
		{
			// A zero or negative count returns null without reading any entries.
			int n = reader.ReadInt32();
			if (n <= 0)
				return null;
			Dictionary<string, PalettePosition> ret = new Dictionary<string, PalettePosition>();
			for (int i = 0; i <= n - 1; i++)
			{
				string key = reader.ReadString();
				PalettePosition pp = new PalettePosition();
				pp.Load(reader);
				ret.Add(key, pp);
			}
			return ret;
		}

		#endregion I/O

		public static LicenceBlock.Products AgeFromStandard(StandardProfile standard)
		{
			switch (standard)
			{
				case StandardProfile.Infant:
					return LicenceBlock.Products.SplashInfant;
				case StandardProfile.Junior:
					return LicenceBlock.Products.SplashJunior;
				case StandardProfile.Senior:
				// Both senior templates map to SplashSenior. Any undefined value, such as 0, is
				// logged and falls back to SplashJunior.
				case StandardProfile.SeniorAdvanced:
					return LicenceBlock.Products.SplashSenior;
			}
			PlatformUtilities.LogSubError(string.Format("Unexpected profile in AgeFromStandard: {0}", standard));
			return LicenceBlock.Products.SplashJunior;
		}

		public static IEnumerable<StandardProfile> StandardProfiles { get { return Enum.GetValues(typeof(StandardProfile)).Cast<StandardProfile>().Select(S => (StandardProfile)S); } }

		public static string FileForStandard(StandardProfile standard)
		{
			// Junior gives <InternalFolder>\Profile_Junior.splprofile.
			return Path.Combine(Globals.Root.InternalFolder, string.Format("Profile_{0}{1}", standard, EXTENSION));
		}

		public static string StandardName(StandardProfile standard)
		{
			// The localised display name is looked up under the key "Profile_<member>".
			// CreateDefaultUser uses it both as the new name and as its duplicate check.
			return Strings.Item("Profile_" + standard.ToString());
		}

		public void ChangeBasis(StandardProfile newBasis)
		{
			var oldConfig = FromProfileFile(FileForStandard(this.BasisProfile)).Config;
			var newConfig = FromProfileFile(FileForStandard(newBasis)).Config;
			// Only keys whose string values differ between the two templates are examined. Keys
			// the profile has changed from the old template's value are left alone.
			var changedKeys = Enumerable.Union(oldConfig.Keys, newConfig.Keys).Distinct().Where(K => oldConfig.ReadString(K) != newConfig.ReadString(K));

			var t = new Transaction();
			t.Edit(Config);

			foreach (string Key in changedKeys)
			{
				if (this.Config.ReadString(Key) == oldConfig.ReadString(Key))
					if (!newConfig.HasValue(Key))
						this.Config.RemoveValue(Key);
					else
						this.Config.Write(Key, newConfig.ReadString(Key));
			}

			// Top-level activities found only in the old template are removed, and those found
			// only in the new one are added. Start must not be null.
			var oldIDs = StartRoot.GetStandardActivities(BasisProfile).ToList();
			var newIDs = StartRoot.GetStandardActivities(newBasis).ToList();
			foreach (Guid id in oldIDs)
				if (!newIDs.Contains(id))
					Start.Items.RemoveAll(x => (x is StartActivity A) && A.ActivityID.Equals(id));
			foreach (Guid id in newIDs)
				if (!oldIDs.Contains(id))
					Start.EnsureActivity(id);

			Globals.Root.StoreNewTransaction(t);

			// Assigned last because the lookups above need the old basis.
			BasisProfile = newBasis;
		}

		/// <summary>
		/// Covers pupils only. InitialiseUsers calls the single-profile overload for the teacher.
		/// </summary>
		public static void ResetAllButtonStyles()
		{
			Globals.Root.LogPermanent.WriteLine("Resetting button styles");
			foreach (Profile profile in Profiles)
				ResetAllButtonStyles(profile);
		}

		public static void ResetAllButtonStyles(Profile profile)
		{
			ButtonStyle.EnsureConfigUserDefaultsSet(profile.Config);
			// EnsureConfigUserDefaultsSet runs first so that slots 0 and 1 exist. They are then
			// forced to the action and selection default render types.
			profile.Config.ButtonStyle[0].RenderType = ButtonStyle.RenderTypes.Use_ActionDefault;
			profile.Config.ButtonStyle[1].RenderType = ButtonStyle.RenderTypes.Use_SelectionDefault;
		}



		/// <summary>
		/// Pupils only. Their positions are the indices UserIndex refers to.
		/// </summary>
		public static List<Profile> Profiles = new List<Profile>();

		/// <summary>
		/// An index into Profiles. It is -1 only briefly inside DeleteCurrentUser.
		/// </summary>
		public static int UserIndex = 0;

	}
}
