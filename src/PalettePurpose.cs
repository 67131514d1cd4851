/*
 * Wraps one saved palette identifier in a value that can stand for a drawing parameter, a built-in
 * tool, a custom palette GUID or a text code such as "Equation.Standard", and keeps a text form of
 * it in m_NewPurpose. That text is what is saved, compared, hashed and used as a key, while
 * Parameter, Special and CustomID let callers test which kind it is. Constructors and implicit
 * conversions build values from ints, enums, GUIDs and saved strings, and they all name a given
 * purpose in the same way, so values from different sources compare equal. The static constructor
 * fills the list of every purpose a user can pick. Other methods give the display name, icon,
 * toolbar order and sort order, and remap identifiers saved in the older format.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Splash
{
    // Signals used to configure toolbar button states on selection, and to call back when they get selected
    public struct PalettePurpose : IComparable<PalettePurpose>
    {
        // Main tools treated as palettes
        public enum Specials
        {
            /// <summary>
            /// Values start above 1000 because the int and string constructors read any number of
            /// 1000 or more as a Specials value and any smaller number as a Parameters value.
            /// </summary>
            NumberLine = 1001,
            HundredGrid = 1002,
            NumberPad = 1003,
            [Obsolete("Use custom 'Equation.Standard' instead")]
            EquationStandard = 1004,
            Transform = 1005,
            Alignment = 1006,
            Keyboard = 1007,
            Symbols = 1008,
            Number = 1009,
            Tally = 1010,
            NumberArcLine = 1011,
            Clock = 1012,

            // Corresponding to functions not actual palettes
            Protect = 2000,
            TypedAnswers = 2001,
            Sockets = 2002,
            DocumentOutline = 2003,
        }

        // Persistent in 'always on top', 'auto focus' and group lists
        private readonly string m_NewPurpose;

        /// <summary>
        /// Empty unless the purpose came from a GUID; Parameter and Special stay 0 when their kind
        /// doesn't apply, and the text form in m_NewPurpose is the only field that Equals (with
        /// CustomID), GetHashCode, ToString and Write use.
        /// </summary>
        public readonly Guid CustomID;
        public readonly Parameters Parameter;
        public readonly Specials Special;

        /// <summary>
        /// Built through the int constructor, so its text is "" and IsNone is true.
        /// </summary>
        public static PalettePurpose None = new PalettePurpose(0);

        // Note the third option for saved purposes here is a custom palette ID
        public PalettePurpose(string persist, bool knownToBeCustomText = false)
        {
            // Parses saved text in order: first an integer, then a GUID, then an enum name. For
            // example "1005" becomes Special Transform with text "Transform", and "0" gives an
            // empty purpose.
            CustomID = Guid.Empty;
            m_NewPurpose = persist;
            Parameter = Parameters.None;
            Special = 0;

            // Text codes such as "Equation.Greek.Upper" skip all parsing and keep their text with
            // no parameter, special or GUID.
            if (knownToBeCustomText)
                return;

            // A numeric string is turned into its enum name, so a purpose saved as a number equals
            // one saved or built by name.
            if (Int32.TryParse(persist, out var digits))
            {
                if (digits == 0)
                {
                    m_NewPurpose = "";
                    return;
                }
                // Any number of 1000 or more is cast to Specials without a range check; for
                // example 1012 becomes Clock.
                if (digits >= 1000)
                {
                    Special = (Specials)digits;
                    m_NewPurpose = Special.ToString();
                    return;
                }

                Parameter = (Parameters)digits;
                m_NewPurpose = Parameter.ToString();
                // Forces the text to "FillColour" whatever ToString gives for that value, so the
                // key always matches the name-parsed form.
                if (Parameter == Parameters.FillColour)
                    m_NewPurpose = "FillColour";
            }
            else if (Guid.TryParse(persist, out var guid))
            {
                // The text stays exactly as it was read, not reformatted from the parsed GUID.
                CustomID = guid;
            }
            else
            {
                // Enum.TryParse sets its out value to 0 when parsing fails, so "Transform" leaves
                // Parameter None and Special Transform. An empty or unknown name leaves both at 0,
                // and an empty string gives IsNone.
                Enum.TryParse(persist, out Parameter);
                Enum.TryParse(persist, out Special);
            }
        }

        /// <summary>
        /// Specials 0 gives empty text, so new PalettePurpose((Specials)0) equals None.
        /// </summary>
        public PalettePurpose(Specials special)
        {
            m_NewPurpose = special.ToString();
            if (special == 0) m_NewPurpose = "";

            CustomID = Guid.Empty;
            Parameter = Parameters.None;
            Special = special;
        }

        /// <summary>
        /// Names the value the same way as the int and string paths, including the "FillColour"
        /// rule, so all three build equal values.
        /// </summary>
        public PalettePurpose(Parameters parameter)
        {
            m_NewPurpose = parameter.ToString();
            if (parameter == Parameters.FillColour)
                m_NewPurpose = "FillColour";
            if (parameter == 0) m_NewPurpose = "";

            CustomID = Guid.Empty;
            Parameter = parameter;
            Special = 0;
        }

        /// <summary>
        /// Same split as the numeric branch of the string constructor: 0 is none, 1000 and above is
        /// a Specials value, and anything else is a Parameters value.
        /// </summary>
        public PalettePurpose(int i)
        {
            Parameter = Parameters.None;
            Special = 0;

            if (i == 0)
            {
                m_NewPurpose = "";
            }
            else if (i >= 1000)
            {
                Special = (Specials)i;
                m_NewPurpose = Special.ToString();
            }
            else
            {
                Parameter = (Parameters)i;
                m_NewPurpose = Parameter.ToString();
                if (Parameter == Parameters.FillColour)
                    m_NewPurpose = "FillColour";
            }

            CustomID = Guid.Empty;
        }

        public PalettePurpose(Guid idCustom)
        {
            // The text is the GUID's default hyphenated lower-case form.
            m_NewPurpose = idCustom.ToString();
            CustomID = idCustom;
            Parameter = Parameters.None;
            Special = 0;
        }

        // For content referring to a few standard palettes
        public static implicit operator PalettePurpose(string s)
        {
            // Runs the full string parsing, so numbers, GUIDs and enum names all convert.
            return new PalettePurpose(s);
        }

        // For content referring to parameters
        public static implicit operator PalettePurpose(Parameters param)
        {
            return new PalettePurpose(param);
        }

        // For content referring to standard palettes
        public static implicit operator PalettePurpose(Specials special)
        {
            return new PalettePurpose(special);
        }

        // For content referring to a custom palette
        public static implicit operator PalettePurpose(Guid idCustom)
        {
            return new PalettePurpose(idCustom);
        }

        public bool IsParameter => Parameter != 0;
        public bool IsCustom => !CustomID.IsEmpty();
        public bool IsNone => String.IsNullOrEmpty(m_NewPurpose);

        /// <summary>
        /// True only for Protect, TypedAnswers, Sockets and DocumentOutline, the values of 2000 and
        /// above.
        /// </summary>
        public bool IsTeacher => (int)Special >= 2000;
        /// <summary>
        /// Matches the "PDF." text codes added in the static constructor.
        /// </summary>
        public bool IsInvisible => m_NewPurpose?.StartsWith("PDF.") == true;

        /// <summary>
        /// Filled once by the static constructor and exposed through PossiblePurposes in the order
        /// it was added: parameters, then all Specials, then text codes.
        /// </summary>
        private static readonly List<PalettePurpose> g_Possible = new List<PalettePurpose>();
        internal static Guid CUSTOMNUDGE = new Guid("{9a6759e4-d6fa-4aef-81c6-93f5aa0b7ce2}");

        static PalettePurpose()
        {
            Parameters[] allParams =
            {
                Parameters.FillColour, Parameters.FillPattern,
                Parameters.LineColour, Parameters.LinePattern,
                Parameters.MarkerType,
                Parameters.FontSize, Parameters.ArrowheadEndType
            };
            foreach (var param in allParams)
            {
                // Skips a parameter whose value is 0 or less or whose name contains an underscore.
                if ((int)param <= 0 || param.ToString().Contains("_"))
                    continue;
                g_Possible.Add(new PalettePurpose(param));
            }
            // Takes every defined Specials value, EquationStandard included.
            foreach (Specials special in Enum.GetValues(typeof(Specials)))
            {
                g_Possible.Add(new PalettePurpose(special));
            }

            // Each slash-separated code becomes a text-only purpose, so
            // "PDF.Main/PDF.Grid/PDF.Colours" adds three entries.
            AddTextCodesToPossible("Table/View");
            AddTextCodesToPossible("Equation.Standard/Equation.Symbols/Equation.Greek.Upper/Equation.Matrices/Equation.SetsLogic/Equation.Greek.Lower");
            AddTextCodesToPossible("PDF.Main/PDF.Grid/PDF.Colours");
        }

        private static void AddTextCodesToPossible(string slashList)
        {
            foreach (var code in slashList.Split('/'))
            {
                g_Possible.Add(new PalettePurpose(code, true));
            }
        }

        public static IEnumerable<PalettePurpose> PossiblePurposes => g_Possible;

        /// <summary>
        /// Two custom purposes need both the same text and the same GUID; every other kind matches
        /// on text alone, since its CustomID is empty.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is PalettePurpose))
                return false;

            var other = (PalettePurpose)obj;

            return m_NewPurpose == other.m_NewPurpose && CustomID.Equals(other.CustomID);
        }

        public override int GetHashCode()
        {
            // Equal values always share m_NewPurpose, so hashing the text alone agrees with
            // Equals.
            return (m_NewPurpose ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return m_NewPurpose;
        }

        public string ToStringWithAdvanced()
        {
            // Adds the "Advanced." prefix only to purposes with IsTeacher set; "Protect" becomes
            // "Advanced.Protect".
            return IsTeacher ? "Advanced." + m_NewPurpose : m_NewPurpose;
        }

        // Human readable
        public string Name
        {
            get
            {
                // Named specials come first; the pad-style tools add the shared
                // "Palette_AutoSuffix" string after their own name.
                switch (Special)
                {
                    case Specials.HundredGrid:
                        return Strings.Item("Grid_Pad") + " " + Strings.Item("Palette_AutoSuffix");
                    case Specials.NumberLine:
                        return Strings.Item("NumberLine_Pad") + " " + Strings.Item("Palette_AutoSuffix");
                    case Specials.NumberPad:
                        return Strings.Item("Number_Pad") + " " + Strings.Item("Palette_AutoSuffix");

                    case Specials.Transform:
                        return Strings.Item("Advanced_Transform");
                    case Specials.Alignment:
                        return Strings.Item("Advanced_Alignment");
                    case Specials.Protect:
                        return Strings.Item("Advanced_Protect");
                    case Specials.TypedAnswers:
                        return Strings.Item("Advanced_Typed_Answers");

                    case Specials.Number:
                        return Strings.Item("Palette_Numbers");
                    case Specials.Tally:
                        return Strings.Item("Shape_Tally2") + " " + Strings.Item("Palette_AutoSuffix");
                    case Specials.NumberArcLine:
                        return Strings.Item("Shape_NumberArcLine") + " " + Strings.Item("Palette_AutoSuffix");
                }

                if (Parameter == Parameters.LinePattern)
                    return Strings.Item("Palette_LineStyle"); // There are two line styles needing the translation
                // Custom and empty purposes share one generic name; a custom palette's own title
                // is not looked up here.
                if (IsCustom || IsNone)
                    return Strings.Item("Palette_Custom");

                // Some hacking to use translations for names
                if (Special == 0 && Parameter == 0)
                {
                    // Text codes map to a translation key with dots changed to underscores, so
                    // "Equation.Greek.Upper" looks up "Palette_Equation_Greek_Upper". If there is
                    // no such key, the name falls back to the title of an open palette with this
                    // purpose, then to the raw text.
                    var transItem = "Palette_" + m_NewPurpose.Replace(".", "_");
                    if (Strings.Exists(transItem))
                        return Strings.Item(transItem);
                    // A lambda inside a struct member cannot capture this, so it compares against
                    // a local copy.
                    var thisPurpose = this;
                    var search = Palette.List.Values.FirstOrDefault(p => p.PalettePurpose.Equals(thisPurpose));
                    return search != null ? search.Title : m_NewPurpose;
                }

                // Special is 0 for parameters, so they get the parameter type name; other specials
                // use "Palette_" plus the enum name, for example "Palette_Keyboard".
                return (int)Special < 1000
                    ? ParameterSupport.GetParameterTypeName(Parameter)
                    : Strings.Item("Palette_" + Special);
            }
        }

        /// <summary>
        /// Returns a resource key and an optional image suffix. Marker and font parameters share
        /// one key per group, other parameters use their enum name, and an empty key means there is
        /// no icon.
        /// </summary>
        public (string Key, string Img) ImageName()
        {
            if (Special == Specials.Transform)
                return ("Verb", "_RotateRight");
            if (Special == Specials.Alignment)
                return ("Verb", "_AlignLeft");
            if (Special == Specials.Number)
                return ("TOOLIMG", "_NUMBERGRID");
            if (Parameter == Parameters.MarkerSize || Parameter == Parameters.MarkerType)
                return ("MarkerStyle", null);
            if (Parameter == Parameters.FontFace || Parameter == Parameters.FontSize)
                return ("TextStyle", null);
            // This only catches parameters not handled above, since MarkerSize, MarkerType,
            // FontFace and FontSize return earlier.
            if (Parameter > 0)
                return (Parameter.ToString(), null);
            if (m_NewPurpose == "Equation.Standard")
                return ("TOOLIMG", "_EQUATION");
            return ("", null);
        }

        public Functions.Action GetSelectAction()
        {
            return new Functions.PaletteAction(this);
        }

        // Ordering in toolbox where these match
        public int DefaultDockIndex()
        {
            // Lower numbers dock earlier. The common line, fill, text and marker parameters take 1
            // to 7, and text codes and empty purposes return 4001 from the first case.
            switch (Parameter)
            {
                case 0:
                    if (IsCustom || Special != 0)
                        break;
                    return 4001;
                case Parameters.LineColour:
                    return 1;
                case Parameters.LinePattern:
                    return 2;
                case Parameters.FillColour:
                    return 3;
                case Parameters.FillPattern:
                    return 4;
                case Parameters.TextColour:
                    return 5;
                case Parameters.FontSize:
                    return 6;
                case Parameters.MarkerType:
                    return 7;
            }
              
            // Reached by custom purposes, specials and parameters not listed above; such parameters
            // have no GUID and Special 0, so they get 0.
            return IsCustom ? 4000 : (int)Special;
        }

        // Convert to a 'show this palette' dictionary key
        public string ListKey => IsNone || IsCustom ? "" : m_NewPurpose;

        // Convert to a 'show this under active items key'
        public string ShowKey => Config.ShowPaletteKey(this);

        public static PalettePurpose FromReader(DataReader reader)
        {
            // Reads the text form written by Write; an empty string parses to a none purpose.
            return new PalettePurpose(reader.ReadString());
        }

        public void Write(DataWriter writer)
        {
            // A default-constructed value has null text, so it is written as "" and reads back as
            // none.
            writer.Write(m_NewPurpose ?? "");
        }

        public int CompareTo(PalettePurpose other)
        {
            // Sorts parameters first by value, then specials by value, then everything else by
            // ordinal text.
            var comparison = Parameter.CompareTo(other.Parameter);
            // When exactly one side is a parameter, the comparison is reversed so the parameter
            // sorts first. For example FillColour against None first gives a positive result,
            // which is turned into a negative one.
            if ((Parameter == 0) != (other.Parameter == 0))
                return -comparison;
            if (comparison != 0)
                return comparison;

            comparison = Special.CompareTo(other.Special);
            // The same reversal puts specials before custom and text purposes.
            if ((Special == 0) != (other.Special == 0))
                return -comparison;
            // Reached only when both sides have equal Parameter and Special, for example two text
            // codes, so the text decides.
            if (comparison == 0)
                comparison = String.Compare(m_NewPurpose, other.m_NewPurpose, StringComparison.Ordinal);
            return comparison;
        }

        // Purpose remapping
        public static PalettePurpose GetV3Purpose(PalettePurpose v2Purpose)
        {
            // Maps certain custom palette GUIDs saved in the older format, and the
            // EquationStandard name, onto the newer equation text codes; two GUIDs both map to
            // "Equation.Symbols".
            switch (v2Purpose.m_NewPurpose)
            {
                case "8b241368-cdc7-4583-8d12-07335070ba59":
                    return new PalettePurpose("Equation.Greek.Lower", true);
                case "2a9db32c-f67a-4e8f-aab4-f97ed03ca1e0":
                    return new PalettePurpose("Equation.Symbols", true);
                case "bab5ee2b-e2ae-4f28-ac27-4a909ad8f0d4":
                    return new PalettePurpose("Equation.SetsLogic", true);
                case "8541c374-3a64-4460-b9cf-767d9abbb757":
                    return new PalettePurpose("Equation.Matrices", true);
                case "8b6ea845-750a-445a-a178-b1eff1b83e6c":
                    return new PalettePurpose("Equation.Greek.Upper", true);
                case "948d2003-c681-4c3f-a221-dcebe4296179":
                    return new PalettePurpose("Equation.Symbols", true);
                case "EquationStandard":
                    return new PalettePurpose("Equation.Standard", true);

                // Any other purpose is returned as it is.
                default:
                    return v2Purpose;
            }
        }
    }
}
