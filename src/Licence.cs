/*
 * Packs licence terms into a 20-byte block, signs it with a DSA key chosen by a key letter, and
 * checks licences given as text of the form "##name##block##signature##". The Licence constructor
 * cleans the text, and Parse splits it, checks revocation, builds a LicenceBlock, and checks
 * expiry and version. It then accepts a cached fingerprint, asks the server, or verifies the DSA
 * signature and a CRC of the name locally. The Licence objects in
 * Config.SystemConfig.LicenceObjects are scanned by HasLicence to decide whether a product or an
 * age range is covered. Licence lists are stored joined with "||" and encrypted by the nested
 * Encryption class, which also serves named files from an encrypted blob.
 */
using Splash.Repo2;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace Splash
{
  /// <summary>
  /// Fields are listed in byte order: NameHash at offset 0, Expiry at 4, KeyNumber at 6, Version at
  /// 7, FeaturesData at 8, Reserved2 at 12 and Reserved3 at 16, giving 20 bytes. The constructor
  /// and GetBytes must keep this same order, or signatures will no longer match.
  /// </summary>
  internal struct LicenceBlock
  {
    public int NameHash;
    /// <summary>
    /// Days counted from 1 Jan 2010; zero means the licence never expires.
    /// </summary>
    public short Expiry;
    /// <summary>
    /// Offset from the letter 'A'; the Key property converts between the two.
    /// </summary>
    byte KeyNumber; // 0 = A, almost always zero
    public byte Version;
    /// <summary>
    /// Bits 0-1 hold Level, bits 2-15 hold Product and bits 16-23 hold FeatureFlags.
    /// </summary>
    internal int FeaturesData;
    /// <summary>
    /// Both are read and written back unchanged, so the signed bytes stay identical.
    /// </summary>
    int Reserved2, Reserved3;   // must write to keep to size

    public const int Size = 20;	// total, bytes

    /// <summary>
    /// Two bits give levels 0-3; the product mask 0xFFFC gives fourteen bits, enough for values up
    /// to 0x3FFF.
    /// </summary>
    private const int LevelMask = 0b11, LevelShift = 0;
    private const int ProductMask = 0b1111_1111_1111_1100, ProductShift = 2;

    public enum Levels
    {
      /// <summary>
      /// The order matters: callers compare levels with &lt; and &gt;=. None is returned only by
      /// MaximumLevel, and any stored level, which is 0-3, is greater than it.
      /// </summary>
      Demo = 0, User, PowerUser, Distributor, None = -1
    }

    // IMPORTANT: Update AgeContains code if changing anything
    public enum Products
    {
      /// <summary>
      /// Values 0 to LastAge are age products; higher values are non-age products, and HasLicence
      /// treats them differently.
      /// </summary>
      SplashCombined = 0,  // covers all ages
      SplashInfant,
      SplashJunior,
      SplashSenior,
      SplashInfantJunior,
      LastAge = SplashInfantJunior,
      /// <summary>
      /// HasLicence skips the product test entirely for this value.
      /// </summary>
      NotRequired = 0b0001_1111_1111_1111, // can be used for software which has uses for more than one product, so don't need licence based on age
      FirstResource = 0b0010_0000_0000_0000,  // documents that come as part of Splash
      FreeResources = FirstResource,        // free downloads
      /// <summary>
      /// A free resource for age a is numbered FreeResources + 0x100 * a, which is how AgeContains
      /// finds the Infant and Junior ranges.
      /// </summary>
      FreeResourceAgeMultiplier = 0x100, //For indexing FreeResource products by age.
      Undef = -1
    }

    [Flags]
    public enum FeatureFlags
    {
      /// <summary>
      /// The flags sit above the product bits, in bits 16-23, so they never overlap Level or
      /// Product.
      /// </summary>
      Inclusive = 0x1_0000,
      FirstUnused = 0x2_0000,
      LastUnused = 0x80_0000,
      UnusedOn = 0xE_0000,
      All = 0xff_0000
    }

    /// <summary>
    /// Reads the fields at the offsets GetBytes writes them. The block is rejected when its level
    /// is above what its key letter may sign.
    /// </summary>
    public LicenceBlock(byte[] data) : this()
    {
      if (data.Length != Size) // can be changed in future
        throw new ArgumentException("LicenceBlock must be " + Size + " bytes long");
      NameHash = BitConverter.ToInt32(data, 0);
      Expiry = BitConverter.ToInt16(data, 4);
      KeyNumber = data[6];
      Version = data[7];
      FeaturesData = BitConverter.ToInt32(data, 8);
      Reserved2 = BitConverter.ToInt32(data, 12);
      Reserved3 = BitConverter.ToInt32(data, 16);

      // Keys E and K-Z give Levels.None, so every block that uses them is rejected here.
      if (Level > MaximumLevel(Key))
        throw new ArgumentException("License invalid: level exceeds maximum for this key");
      // A product above LastAge only breaks into the debugger; construction still goes on.
      if (Product > Products.LastAge)
        Debugger.Break();
    }

    // For signing purposes (doesn't include signature)
    public byte[] GetBytes()
    {
      // Writing int, short, byte, byte and three ints gives exactly Size bytes. These bytes are
      // what is signed and verified.
      byte[] data = new byte[Size];
      using (BinaryWriter bw = new BinaryWriter(new MemoryStream(data)))
      {
        bw.Write(NameHash);
        bw.Write(Expiry);
        bw.Write(KeyNumber);
        bw.Write(Version);
        bw.Write(FeaturesData);
        bw.Write(Reserved2);
        bw.Write(Reserved3);
      }
      return data;
    }

    public Levels Level
    {
      // Example: FeaturesData 0x1000A gives level 2 (PowerUser), product 2 (SplashJunior) and the
      // Inclusive flag.
      get { return (Levels)((FeaturesData & LevelMask) >> LevelShift); }
      // Clears the two level bits, then ORs in the value. The value is not masked, so it must be
      // 0-3.
      set { FeaturesData = (FeaturesData & ~LevelMask) | ((int)value << LevelShift); }
    }

    public Products Product
    {
      // Example: bits 0x8 shifted right by 2 give 2, which is SplashJunior.
      get { return (Products)((FeaturesData & ProductMask) >> ProductShift); }
      // The shifted value is not masked, so a value outside 0..0x3FFF also changes the bits above
      // the product field.
      set { FeaturesData = (FeaturesData & ~ProductMask) | ((int)value << ProductShift); }
    }

    public bool FeatureFlag(FeatureFlags flag)
    {
      // True only when every bit of the flag is set, so All needs all eight bits. A flag of zero
      // is always true.
      return (FeaturesData & (int)flag) == (int)flag;
    }

    public void SetFeatureFlag(bool value, FeatureFlags flag)
    {
      // Clears the flag's bits first, so passing false removes them.
      FeaturesData &= ~(int)flag;
      if (value)
        FeaturesData |= (int)flag;
    }

    public string ProductName()
    {
      return ProductName(Product);
    }

    public static string ProductName(Products product)
    {
      // Names come from the string table under "App_<number>". Products above LastAge look up "?"
      // instead, and "?" is returned when no string exists.
      string key = "App_" + (int)product;
      if ((int)product > (int)Products.LastAge)
        key = "?";
      if (Strings.Exists(key))
        return Strings.Item(key);
      else
        return "?";
    }

    public DateTime ExpiryDate
    {
      // Reading adds Expiry + 1 days. Setting stores the whole days since the base date; for
      // example, 2010-01-11 is stored as 10.
      get { return new DateTime(2010, 1, 1).AddDays(Expiry + 1); }
      set { Expiry = (short)(value.Subtract(new DateTime(2010, 1, 1)).TotalDays); }
    }

    public bool Expires
    {
      // Only a positive count is treated as an expiry.
      get { return Expiry > 0; }
    }

    public char Key
    {
      // Example: KeyNumber 2 gives 'C'.
      get { return (char)((byte)'A' + KeyNumber); }
      set
      {
        // Keeps KeyNumber within 0-25.
        if (value < 'A' || value > 'Z')	// E.g. array index will go out of range
          throw new ArgumentException("LicenceBlock.Key must be A-Z");
        KeyNumber = (byte)(value - 'A');
      }
    }

    public bool Expired
    {
      // A zero Expiry is never expired; otherwise the stored date is compared with the local time
      // now.
      get { return Expiry != 0 && ExpiryDate < DateTime.Now; }
    }

    // maximum level we want to allow to be signed with these keys
    internal static Levels MaximumLevel(char key)
    {
      // Sets the highest level each key letter may sign. Any letter not listed gives None, so no
      // block signed with it will load.
      switch (key)
      {
        case 'A':
          return Levels.Distributor;  // s/w distributor
        case 'B':
          return Levels.Demo;     // permanent demo for shared demo machine
        case 'C':
          return Levels.PowerUser; // internal for secretly switching into power user mode
        case 'D':
          return Levels.User;
        case 'E':
          return Levels.None;
        case 'F':
        case 'G':
        case 'H':
          return Levels.User;
        case 'I':
        case 'J':
          return Levels.User;
        default:
          return Levels.None;
      }
    }

    /// <summary>
    /// Tests whether this licence gives at least what other gives. If this one expires, other must
    /// also expire, and no later. Level must be at least as high. If other has all eight feature
    /// bits, this one must have them too. Last, products must be equal or contained, unless
    /// ignoreProduct is set.
    /// </summary>
    public bool SuperiorToOrEqual(LicenceBlock other, bool ignoreProduct)
    {
      if (Expires)
      {
        if (!other.Expires)
          return false;
        if (ExpiryDate < other.ExpiryDate)
          return false;
      }
      if (Level < other.Level)
        return false;
      // Fails only when other has All and this licence does not.
      if ((FeatureFlag(FeatureFlags.All) && other.FeatureFlag(FeatureFlags.All)) != other.FeatureFlag(FeatureFlags.All))
        return false;

      if (ignoreProduct)
        return true;
      if (Product == other.Product)
        return true;
      if (AgeContains(Product, other.Product))
        return true;

      return false;
    }

    // a Licence on age 'outer' covers age 'inner'
    public static bool AgeContains(Products outer, Products inner)
    {
      // SplashCombined as the inner product is never contained; equal products are handled by
      // callers.
      if (inner == Products.SplashCombined)
        return false;
      switch (outer)
      {
        case Products.SplashCombined:
          // Combined covers every other product, including non-age ones.
          return true;
        case Products.SplashInfantJunior:
          // InfantJunior covers Infant, Junior, and free resources from 0x2000 + 0x100*1 = 0x2100
          // up to, but not including, 0x2000 + 0x100*3 = 0x2300.
          return inner == Products.SplashInfant || inner == Products.SplashJunior
                || (((int)inner >= (int)Products.FreeResources + (int)Products.FreeResourceAgeMultiplier * (int)Products.SplashInfant)
                    && ((int)inner < (int)Products.FreeResources + (int)Products.FreeResourceAgeMultiplier * ((int)Products.SplashJunior + 1)));
        default:
          return false;
      }
    }

    //Removes the Splash prefix from the age of the licence, and returns it as short string.
    public static string AgeString(Products age)
    {
      // Example: SplashJunior gives "Junior". The name must start with the six-character prefix.
      return age.ToString().Substring("Splash".Length);
    }
    /// <summary>Returns the lower age limit for the given  age/product</summary>
    /// <remarks>Is used for determining which age range a software covers.</remarks>
    public static int AgeLower(Products age)
    {
      switch (age)
      {
        case LicenceBlock.Products.SplashJunior:
          return 7;
        case LicenceBlock.Products.SplashSenior:
          return 11;
        case LicenceBlock.Products.SplashInfant:
        default:
          // Combined, InfantJunior and any other value fall here and give 4.
          return 4;
      }
    }
    /// <summary>Returns the upper age limit for the given age/product</summary>
    public static int AgeUpper(Products age)
    {
      switch (age)
      {
        case LicenceBlock.Products.SplashInfantJunior:
        case LicenceBlock.Products.SplashJunior:
          return 11;
        case LicenceBlock.Products.SplashInfant:
          return 7;
        default:  //Senior includes 18+.
          // Combined also falls here, so it spans 4-18.
          return 18;
      }
    }
  }

  // Stored in registry or file
  internal class Licence
  {
    /// <summary>
    /// Startup reads this right after SetAgeAndLicence, so it must be set by then.
    /// </summary>
    internal static Licence CurrentApplication;

    public string Name;   // of recipient
    public LicenceBlock Data;
    /// <summary>
    /// Parse leaves this null on success; the constructor sets Valid from that.
    /// </summary>
    public string ErrorMessage = "";

    /// <summary>
    /// Used by CreateNull and CreateNew. m_OriginalText stays empty, so GetText signs the data
    /// instead of returning stored text.
    /// </summary>
    private Licence()
    {
    }

    /// <summary>
    /// Returns true when the current licence is valid. Otherwise it logs the count of loaded
    /// licences and shows frmLicenseNeeded modally; only an OK result counts as success.
    /// </summary>
    internal static bool Startup()
    {
      Config.SystemConfig.SetAgeAndLicence(LicenceBlock.Products.Undef);

      if (CurrentApplication.Valid)
        return true;

      Globals.Root.LogPermanent.WriteLine("No licence available.  List contains " + Config.SystemConfig.LicenceObjects.Count + " licences");
      frmLicenseNeeded f = new frmLicenseNeeded();
      if (f.ShowDialog() == DialogResult.OK)
        return true;
      else
        return false;
    }

    internal static LicenceBlock.Levels CurrentLevel
    {
      get { return CurrentApplication.Data.Level; }
    }

    /// <summary>
    /// Builds an invalid placeholder that still carries a product. Because ErrorMessage is not
    /// empty, GetText returns empty text for it instead of signing.
    /// </summary>
    internal static Licence CreateNull(LicenceBlock.Products product)
    {
      Licence l = new Licence();
      l.ErrorMessage = Strings.Item("License_None");
      l.Valid = false;
      l.Data.Product = product;
      return l;
    }

    internal bool IsFull
    {
      // True for User, PowerUser and Distributor.
      get { return Data.Level >= LicenceBlock.Levels.User; }
    }

    bool _valid = false;

    public bool Valid
    {
      get { return _valid; }
      private set { _valid = value; }
    }

    internal byte MaximumVersion
    {
      get
      {
        // Versions 0 and 1 are treated as 2. Example: a Version 3 block is accepted up to major
        // version 3 of the software.
        if (Data.Version > 1)
          return Data.Version;
        else
          return 2;
      }
    }

    /// <summary>
    /// Lazily built list of "name/hash" fingerprints. Parse accepts these without checking the
    /// signature.
    /// </summary>
    static List<string> g_KnownGood;   
    static List<string> KnownGood
    {
      get
      {
        if (g_KnownGood == null)
        {
          g_KnownGood = new List<string>()
          {
            "jsmith/H5IJokAWiYaPZTkHvLI83w==",
            "i30802-site/NvmBMaXU5pum+Suxq8+W9Q==",
            "i31975-6a/6SZkgAWWSpglqT4V2LCvRw"
          };

          // A single fingerprint saved by an earlier server check is added. A null SystemConfig is
          // tolerated.
          string fromRegistry = Config.SystemConfig?.ReadString("KnownGood_Licence");
          if (fromRegistry != null)
            g_KnownGood.Add(fromRegistry);
        }
        return g_KnownGood;
      }
    }

    /// <summary>
    /// Null text is treated as empty, so Parse reports a format error.
    /// </summary>
    public Licence(string text, bool throwErrors)
    {
      if (text == null)
        text = "";

      // Removes line breaks, spaces and '>'. The Trim then strips the outer "##", so the stored
      // text is "name##block##signature".
      text = text.Replace("\r", "").Replace("\n", "").Replace(" ", "").Replace(">", "");
      text = text.Trim(" #".ToCharArray());

      m_OriginalText = text;
      ErrorMessage = Parse();

      // With throwErrors, a failed parse raises a UserException after Valid and ErrorMessage are
      // set.
      Valid = ErrorMessage == null;
      if (throwErrors && ErrorMessage != null)
        throw new UserException(ErrorMessage, false);
    }

    /// <summary>
    /// Returns null on success, or a message saying why the licence was refused.
    /// </summary>
    string Parse()
    {
      try
      {
        if (!m_OriginalText.Contains("##"))
          return Strings.Item("License_Format_Incorrect");

        // RemoveEmptyEntries drops empty pieces, so there must be exactly three non-empty parts.
        string[] parts = m_OriginalText.Split(new string[] { "##" }, StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length != 3)
          return Strings.Item("License_Format_Incorrect");

        Name = parts[0];

        // A substring test: the licence is refused when its name appears anywhere in the
        // Licence_Revoke text.
        if (Config.SystemConfig?.ReadString("Licence_Revoke")?.Contains(Name) ?? false)
          return Strings.Item("Licence_Revoke", Name);

        byte[] block, signature;
        try
        {
          // Bad base64 in the block or the signature raises a FormatException, which gives
          // License_Invalid.
          block = Convert.FromBase64String(parts[1]);
          if (block.Length != LicenceBlock.Size)
            return "License: data block is wrong length";
          signature = Convert.FromBase64String(parts[2]);
        }
        catch (FormatException)
        {
          return Strings.Item("License_Invalid");
        }

        // May throw when the level exceeds the key's maximum; the outer catch turns that into
        // "Failed: ..." text.
        Data = new LicenceBlock(block);
        if (Data.Expired)
          return Strings.Item("License_Expired");

        if (MaximumVersion < SoftwareVersion.MajorVersion)
        {
          Valid = false;
          return Strings.Item("Licence_OldVersion").Replace("%0", MaximumVersion.ToString());
        }

        // The name is lower-cased and joined with a hash of the text with its "##" delimiters put
        // back. This must match the form of the KnownGood entries.
        string fingerprint = Name.ToLower() + "/" + Document.HashPassword("##" + m_OriginalText + "##");
        if (!KnownGood.Contains(fingerprint))
        {
          // do server check
          if (Globals.Root.DSAUnavailable)
          {
            try
            {
              Repo2SoapClient client = new Repo2SoapClient("Repo2Soap", Server.TechURL + "repo2.asmx");
              string result = client.CheckLicenceSignature(m_OriginalText);
              Globals.Root.Log.WriteLine("Server licence check: " + (result ?? "null"));
              // A non-empty reply is an error message. A reply containing '_' is treated as a
              // string key and translated in brackets.
              if (!string.IsNullOrEmpty(result))
              {
                if (result.Contains("_"))
                  result = Strings.Translate("[" + result + "]");
                return result;
              }
              else
              {
                // An empty reply means success. The fingerprint is cached in memory and saved to
                // the registry, replacing the one value stored there.
                KnownGood.Add(fingerprint);
                Config.SystemConfig.Write("KnownGood_Licence", fingerprint);
                Globals.Root.LogPermanent.WriteLine("Added to known good: " + fingerprint);
              }
            }
            catch (Exception e)
            {
              Globals.Root.Log.WriteLine("Failed server licence check: " + e.ToString());
              // Any failure of the server call refuses the licence with this fixed message.
              return "Cannot verify locally due to temporary profile, and failed to verify with server";
            }
          }
          else
          {
            // The public key is picked by the block's key letter. GetPublicKey throws when no
            // resource exists, and the outer catch reports it.
            DSACryptoServiceProvider crypto = (DSACryptoServiceProvider)GetPublicKey(Data.Key);
            if (!crypto.VerifySignature(block, signature))
              return Strings.Item("License_Invalid");
            // The CRC of the name's bytes in the default encoding must equal the NameHash in the
            // signed block, which ties the name to the signature.
            int nameHash = CRCCalc.Calc(Encoding.Default.GetBytes(Name));
            if (Data.NameHash != nameHash)
              return Strings.Item("License_Invalid") + " [CRC]";
          }
        }

        Valid = true;
        return null;
      }
      catch (Exception e)
      {
        // Globals.Root may be null during early startup, hence the null checks.
        Globals.Root?.Log?.WriteLine("Licence parse failed: " + e.ToString());
        return "Failed: " + e.Message;
      }
    }

    /// <summary>
    /// Text parsed from input is returned as stored, without its outer "##". Built licences are
    /// signed with the private key file for the key letter. Any failure, including a level above
    /// the key's maximum, returns "".
    /// </summary>
    public string GetText(bool throwErrors)
    {
      if (!string.IsNullOrEmpty(m_OriginalText) || !string.IsNullOrEmpty(ErrorMessage))
        return m_OriginalText;
      try
      {
        DSACryptoServiceProvider crypto = (DSACryptoServiceProvider)GetPrivateKey(Data.Key);
        byte[] block = Data.GetBytes();
        byte[] signature = crypto.CreateSignature(block);

        // The check comes after signing, but the exception still discards the signature.
        if (Data.Level > LicenceBlock.MaximumLevel(Data.Key))
          throw new Exception("License exceeds maximum level for this key");

        return "##" + Name + "##" + Convert.ToBase64String(block) + "##" + Convert.ToBase64String(signature) + "##";
      }
      catch (Exception)
      {
        return "";
      }
    }

    // Generates a generic unsigned licence with specified key
    public static Licence CreateNew(string name, char key)
    {
      // strip weird chars
      name = name.Replace('#', '-').Replace('\r', '-').Replace('\n', '-').Replace('|', '-').Replace('/', '-');
      // Replaces the characters the text format and fingerprint use as separators, so the name
      // cannot split a licence.
      Licence l = new Licence();
      l.Name = name;
      l.Valid = true;
      l.Data.NameHash = CRCCalc.Calc(Encoding.Default.GetBytes(l.Name));
      // The Key setter throws for any letter outside A-Z.
      l.Data.Key = key;
      l.Data.Version = 3;
      return l;
    }

    // returns an encrypted string
    public static string SerialiseList(Dictionary<LicenceBlock.Products, Licence> colLicences)
    {
      // Joins each licence's text with "||"; an unsigned licence whose signing fails adds empty
      // text.
      StringBuilder sb = new StringBuilder();
      foreach (Licence licence in colLicences.Values)
      {
        if (sb.Length > 0)
          sb.Append("||");
        sb.Append(licence.GetText(false));
      }

      return Encryption.Encrypt(sb.ToString());
    }

    // Expects an encrypted string
    public static Dictionary<LicenceBlock.Products, Licence> DeserialiseList(string list)
    {
      list = Encryption.Decrypt(list);
      Dictionary<LicenceBlock.Products, Licence> colLicences = new Dictionary<LicenceBlock.Products, Licence>();
      // Splits on the single character '|', so an empty entry appears between each pair of
      // licences. Those entries fail to parse and are skipped.
      string[] parts = list.Split("||".ToCharArray()[0]);
      foreach (string licenceInfo in parts)
      {
        try
        {
          // throwErrors is true, so invalid licences throw and are dropped. When two licences
          // share a product, the first one kept wins.
          Licence newLicence = new Licence(licenceInfo, true);
          if (!colLicences.ContainsKey(newLicence.Data.Product))
            colLicences.Add(newLicence.Data.Product, newLicence);
        }
        catch { }
      }
      return colLicences;
    }

    // Tests all licences to see if specified product matches amongst those considered valid
    internal static bool HasLicence(LicenceBlock.Products requiredProduct, LicenceBlock.FeatureFlags flags = 0)
    {
      //If a product level more restrictive is added, must update ItemResolver.OrderedSearchingSuffixes()
      foreach (Licence licence in Config.SystemConfig.LicenceObjects.Values)
      {
        // Returns true for the first licence that is valid and passes the flag and product tests.
        // A requiredProduct of NotRequired or a negative one skips the product test.
        bool ok = licence.Valid;
        if (flags > 0 && !licence.Data.FeatureFlag(flags))
          ok = false;
        if (requiredProduct != LicenceBlock.Products.NotRequired && requiredProduct >= 0)
        {
          if (requiredProduct == LicenceBlock.Products.SplashCombined)
          {
            // Combined is met by any age product, 0 through LastAge.
            if (licence.Data.Product < 0 || licence.Data.Product > LicenceBlock.Products.LastAge)
              ok = false;
          }
          else if (requiredProduct == LicenceBlock.Products.SplashInfantJunior && (licence.Data.Product > LicenceBlock.Products.LastAge || licence.Data.Product == LicenceBlock.Products.SplashSenior))
            ok = false;
          else if (!LicenceBlock.AgeContains(licence.Data.Product, requiredProduct) && licence.Data.Product != requiredProduct)
            ok = false;
        }
        if (ok)
          return true;
      }
      return false;
    }
    /// <summary>
    /// Examples: a Junior licence (7-11) asked for 7-10 gives an overlap of min(10,11)-max(7,7) =
    /// 3, which is more than 2, so it passes. Asked for 11-11, the overlap is 0, but 11 &lt;= 11
    /// and 11 &gt;= 11, so the second test passes.
    /// </summary>
    internal static bool HasLicence(int lowAge, int highAge, LicenceBlock.FeatureFlags flags = 0)
    {
      //If a product level more restrictive is added, must update ItemResolver.OrderedSearchingSuffixes()
      foreach (Licence licence in Config.SystemConfig.LicenceObjects.Values)
      {
        if (licence.Valid)
        {
          if (flags > 0 && !licence.Data.FeatureFlag(flags))
            continue;
          // Only age products have age bounds; all others are skipped.
          if (licence.Data.Product <= LicenceBlock.Products.LastAge)
          {
            //Get the numbers of overlapping years that the licence covers and the range.  If these are the same, then the licence is for the whole range.
            int overlap = Math.Min(highAge, LicenceBlock.AgeUpper(licence.Data.Product)) - Math.Max(lowAge, LicenceBlock.AgeLower(licence.Data.Product));
            if (overlap > ((highAge >= lowAge) ? 2 : 1))
              return true;
            //Cover junior, which means cover 7-10 and 7-11.
            else if (lowAge <= LicenceBlock.AgeUpper(licence.Data.Product) && highAge >= LicenceBlock.AgeUpper(licence.Data.Product))
              return true;
          }
        }
      }
      return false;
    }

    public static void TempCode()
    {
    }

    /// <summary>
    /// The shared folder where private key files are read and new key pairs are written.
    /// </summary>
    static string RootFolder
    {
      get { return Globals.Root.SharedFolder; }
    }

    /// <summary>
    /// Writes the public-only and full key XML to newkey.public and newkey.private. GetPrivateKey
    /// reads only files named "&lt;letter&gt;.private".
    /// </summary>
    public static void CreateKeyPair()
    {
      DSACryptoServiceProvider crypto = new DSACryptoServiceProvider();
      StreamWriter sw = new StreamWriter(RootFolder + "\\newkey.public", false);
      sw.Write(crypto.ToXmlString(false));
      sw.Close();
      sw = new StreamWriter(RootFolder + "\\newkey.private", false);
      sw.Write(crypto.ToXmlString(true));
      sw.Close();
    }

    public static DSA GetPublicKey(char whichKey)
    {
      // Public keys come from resources named "key_<letter>".
      object key = Globals.GetResource("key_" + whichKey);
      if (key == null)
        throw new Exception(Strings.Item("License_Key_Not_Available").Replace("%0", whichKey.ToString())); ;
      DSACryptoServiceProvider crypto = new DSACryptoServiceProvider();
      crypto.FromXmlString(key.ToString());
      return crypto;
    }

    public static DSA GetPrivateKey(char key)
    {
      // Example: key 'C' reads "C.private" in RootFolder; a missing file raises
      // InvalidOperationException.
      string path = Path.Combine(RootFolder, key + ".private");
      if (!File.Exists(path))
        throw new InvalidOperationException(Strings.Item("License_Private_Key_Missing").Replace("%0", path));
      StreamReader sr = new StreamReader(path);
      string xml = sr.ReadToEnd();
      sr.Close();

      DSACryptoServiceProvider crypto = new DSACryptoServiceProvider();
      crypto.FromXmlString(xml);
      return crypto;
    }

    /// <summary>
    /// Path errors count as not available instead of throwing.
    /// </summary>
    internal static bool PrivateKeyAvailable(char key)
    {
      try
      {
        string path = Path.Combine(RootFolder, key + ".private");
        return File.Exists(path);
      }
      catch
      {
        return false;
      }
    }


    /// <summary>
    /// Signs an 8-byte value padded with zeros to the 20 bytes that
    /// DSACryptoServiceProvider.CreateSignature expects. Key 'C' is used, and a missing private key
    /// becomes a UserException.
    /// </summary>
    internal static string ServerSignParameter(long parameter)
    {
      DSACryptoServiceProvider crypto;
      try
      {
        crypto = (DSACryptoServiceProvider)GetPrivateKey('C');  // c for client/server
      }
      catch (Exception)
      {
        throw new UserException("Private key required for server communication not available");
      }
      byte[] block = BitConverter.GetBytes(parameter);
      Array.Resize(ref block, 20);
      return Convert.ToBase64String(crypto.CreateSignature(block));
    }

    /// <summary>
    /// Applies the same padding with public key 'C'. It throws ArgumentException on a mismatch, and
    /// FormatException for bad base64.
    /// </summary>
    internal static void CheckParameterSignature(long parameter, string signature)
    {
      DSACryptoServiceProvider crypto = (DSACryptoServiceProvider)GetPublicKey('C');
      byte[] data = Convert.FromBase64String(signature);
      byte[] block = BitConverter.GetBytes(parameter);
      Array.Resize(ref block, 20);
      if (!crypto.VerifySignature(block, data))
        throw new ArgumentException("Signature not correct");
    }

    #region Internal Data

    /// <summary>
    /// Set only by the text constructor; it stays empty for CreateNew and CreateNull.
    /// </summary>
    private readonly string m_OriginalText = "";

    #endregion

    /// <summary>
    /// Symmetric encryption for stored licence lists and the blob file. One static Rijndael
    /// instance is shared by all calls.
    /// </summary>
    public class Encryption
    {
      static System.Security.Cryptography.RijndaelManaged rjn;

      public static System.Security.Cryptography.RijndaelManaged GetObject()
      {
        if (rjn == null)
        {
          // The key is derived once from a fixed password and salt, and sized to the default key
          // size.
          Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes("AccessMathsV", Encoding.Unicode.GetBytes("Der einzige, den er je furchtete"), 2);
          rjn = (System.Security.Cryptography.RijndaelManaged)System.Security.Cryptography.Rijndael.Create();
          rjn.Key = pdb.GetBytes(rjn.KeySize / 8);
        }
        // The IV is reset on each call; eight UTF-16 characters give the 16 bytes of one block.
        rjn.IV = Encoding.Unicode.GetBytes("ACESHIGH");
        return rjn;
      }



      /// <summary>
      /// Encrypts UTF-16 bytes and returns base64; the string Decrypt reverses this exactly.
      /// </summary>
      public static string Encrypt(string text)
      {
        System.Security.Cryptography.RijndaelManaged rjn = GetObject();
        ICryptoTransform transform = rjn.CreateEncryptor();
        byte[] input = Encoding.Unicode.GetBytes(text);
        using (MemoryStream output = new MemoryStream())
        {
          using (CryptoStream cstr = new CryptoStream(output, transform, CryptoStreamMode.Write))
          {
            cstr.Write(input, 0, input.Length);
            cstr.FlushFinalBlock();
            return Convert.ToBase64String(output.ToArray());
          }
        }
      }

      /// <summary>
      /// The byte-array forms skip text encoding and base64.
      /// </summary>
      public static byte[] Encrypt(byte[] block)
      {
        System.Security.Cryptography.RijndaelManaged rjn = GetObject();
        ICryptoTransform transform = rjn.CreateEncryptor();
        using (MemoryStream output = new MemoryStream())
        {
          using (CryptoStream cstr = new CryptoStream(output, transform, CryptoStreamMode.Write))
          {
            cstr.Write(block, 0, block.Length);
            cstr.FlushFinalBlock();
            return output.ToArray();
          }
        }
      }



      public static string Decrypt(string text)
      {
        System.Security.Cryptography.RijndaelManaged rjn = GetObject();
        ICryptoTransform transform = rjn.CreateDecryptor();
        byte[] input = Convert.FromBase64String(text);
        using (MemoryStream output = new MemoryStream())
        {
          using (CryptoStream cstr = new CryptoStream(output, transform, CryptoStreamMode.Write))
          {
            cstr.Write(input, 0, input.Length);
            cstr.FlushFinalBlock();
            // The decrypted bytes are read back as UTF-16, matching Encrypt.
            return Encoding.Unicode.GetString(output.ToArray());
          }
        }
      }

      public static byte[] Decrypt(byte[] block)
      {
        System.Security.Cryptography.RijndaelManaged rjn = GetObject();
        ICryptoTransform transform = rjn.CreateDecryptor();
        using (MemoryStream output = new MemoryStream())
        {
          using (CryptoStream cstr = new CryptoStream(output, transform, CryptoStreamMode.Write))
          {
            cstr.Write(block, 0, block.Length);
            cstr.FlushFinalBlock();
            return output.ToArray();
          }
        }
      }

      /// <summary>
      /// Built on first use, with names in lower case.
      /// </summary>
      static Dictionary<string, byte[]> EncryptedFiles;
      
      /// <summary>
      /// The first call decrypts the BlobData file and reads records until the name "END". Each
      /// record is a length-prefixed name, an Int32 length and that many bytes. A duplicate name
      /// throws during loading, and an unknown name throws KeyNotFoundException.
      /// </summary>
      public static byte[] GetEncryptedFile(string name)
      {
        if (EncryptedFiles == null)
        {
          EncryptedFiles = new Dictionary<string, byte[]>();
          byte[] secret = Decrypt(File.ReadAllBytes(Globals.Root.InternalFolder + "\\BlobData"));
          using (MemoryStream ms = new MemoryStream(secret))
          {
            using (BinaryReader br = new BinaryReader(ms))
            {
              string fileName = br.ReadString();
              while (fileName != "END")
              {
                int length = br.ReadInt32();
                byte[] data = br.ReadBytes(length);
                EncryptedFiles.Add(fileName.ToLower(), data);
                fileName = br.ReadString();
              }
            }
          }
        }
        return EncryptedFiles[name.ToLower()];
      }
    }
  }
}
