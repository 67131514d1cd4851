using System;
using System.Drawing;

namespace Splash
{
    /// <summary>
    /// The colours and style with which toolbar and palette buttons are drawn.  Each user's config holds two: for action
    /// buttons (index 0) and for buttons which show a selection (index 1)
    /// </summary>
    public class ButtonStyle : Datum
    {
        public enum RenderTypes : byte
        {
            /// <summary>Drawn with the colours of this style</summary>
            Normal,
            /// <summary>Drawn as the default style for action buttons</summary>
            Use_ActionDefault,
            /// <summary>Drawn as the default style for selection buttons</summary>
            Use_SelectionDefault
        }

        /// <summary>The ID of the default style for selection buttons</summary>
        public static readonly Guid idSelectionDefault = new Guid("8f3c2d1e-7a6b-4c5d-9e8f-0a1b2c3d4e5f");

        public RenderTypes RenderType = RenderTypes.Normal;
        public Color TextColour = Color.Black;
        public Color BackgroundColour = Color.White;
        public Color SelectedColour = Color.Orange;
        public Color BorderColour = Color.DarkGray;

        public override byte TypeByte => (byte)FileMarkers.ButtonStyle;

        /// <summary>True if this is one of the default styles (which are not copied, but shared)</summary>
        public bool IsUserDefault => RenderType != RenderTypes.Normal;

        /// <summary>The styles in use for the current user: action buttons and selection buttons</summary>
        public static ButtonStyle[] UserDefaults { get; private set; } = new ButtonStyle[Config.BUTTONSTYLES];

        /// <summary>Makes sure that the config has both button styles</summary>
        public static void EnsureConfigUserDefaultsSet(Config config)
        {
            if (config.ButtonStyle == null)
                config.ButtonStyle = new System.Collections.Generic.List<ButtonStyle>();
            while (config.ButtonStyle.Count < Config.BUTTONSTYLES)
                config.ButtonStyle.Add(null);
            if (config.ButtonStyle[0] == null)
                config.ButtonStyle[0] = new ButtonStyle { RenderType = RenderTypes.Use_ActionDefault };
            if (config.ButtonStyle[1] == null)
                config.ButtonStyle[1] = new ButtonStyle { RenderType = RenderTypes.Use_SelectionDefault, ID = idSelectionDefault };
        }

        /// <summary>Takes the styles of the user now using the program</summary>
        public static void SetDefaultOnUserChange()
        {
            Config config = Config.UserCurrent;
            if (config == null)
                return;
            EnsureConfigUserDefaultsSet(config);
            UserDefaults = config.ButtonStyle.ToArray();
        }

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            RenderType = (RenderTypes)reader.ReadByte();
            TextColour = reader.ReadColour();
            BackgroundColour = reader.ReadColour();
            SelectedColour = reader.ReadColour();
            BorderColour = reader.ReadColour();
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write((byte)RenderType);
            writer.Write(TextColour);
            writer.Write(BackgroundColour);
            writer.Write(SelectedColour);
            writer.Write(BorderColour);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            ButtonStyle style = (ButtonStyle)other;
            RenderType = style.RenderType;
            TextColour = style.TextColour;
            BackgroundColour = style.BackgroundColour;
            SelectedColour = style.SelectedColour;
            BorderColour = style.BorderColour;
        }
    }

    /// <summary>
    /// A button placed on a page, drawn with a ButtonStyle.  No kind of button belongs to this program yet, so no button shape
    /// can be created; the class only exists for the parts of the application which would edit them
    /// </summary>
    public abstract class ButtonShape : Shape
    {
        public ButtonStyle Style;
    }
}
