/*
 * Holds one image that shapes in a document can share, either as image data in MemoryImage or,
 * when that is null, as one or two resource names turned into an image when asked for. Load and
 * Save handle the two names first and then the optional image data, in the same order, so a change
 * to one must be matched in the other. CopyFrom assigns the same MemoryImage and names as the
 * source.
 */
using System.Drawing;

namespace Splash
{
    /// <summary>
    /// An image held once by a document and shared by the shapes which use it (e.g. as a texture).  A lightweight image
    /// is one of the program's own resources, stored by name rather than as image data
    /// </summary>
    public class SharedImage : Datum
    {
        public MemoryImage MemoryImage;
        public string ResourceName1 = "";
        public string ResourceName2 = "";

        public SharedImage()
        { }

        public SharedImage(MemoryImage image)
        {
            MemoryImage = image;
        }

        public SharedImage(string resourceName1, string resourceName2 = "")
        {
            ResourceName1 = resourceName1;
            ResourceName2 = resourceName2;
        }

        /// <summary>
        /// A null MemoryImage is what marks the item as lightweight, and the resource names are
        /// then used instead.
        /// </summary>
        public bool IsLightweight => MemoryImage == null;

        public MemoryImage Image => MemoryImage;

        public Image GetNetImage(int preferredSize = 64)
        {
            // Only the lightweight form uses preferredSize; image data is returned through its own
            // GetNetImage without a size.
            if (IsLightweight)
                return GUIUtilities.VariableSizeImage(ResourceName1, ResourceName2, preferredSize);
            return MemoryImage.GetNetImage();
        }

        public override byte TypeByte => (byte)FileMarkers.SharedImage;

        public override void Load(DataReader reader)
        {
            base.Load(reader);
            ResourceName1 = reader.ReadString();
            ResourceName2 = reader.ReadString();
            MemoryImage = reader.ReadOptionalMemoryImage();
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            // Null names are written as empty strings, so Load always reads strings back.
            writer.Write(ResourceName1 ?? "");
            writer.Write(ResourceName2 ?? "");
            writer.WriteOptionalMemoryImage(MemoryImage);
        }

        public override void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            base.CopyFrom(other, depth, mapID);
            SharedImage image = (SharedImage)other;
            MemoryImage = image.MemoryImage;
            ResourceName1 = image.ResourceName1;
            ResourceName2 = image.ResourceName2;
        }

        public override bool IdenticalTo(Datum other, bool checkStyles = true)
        {
            return other is SharedImage image && image.ResourceName1 == ResourceName1 && image.ResourceName2 == ResourceName2 && image.MemoryImage == MemoryImage;
        }
    }
}
