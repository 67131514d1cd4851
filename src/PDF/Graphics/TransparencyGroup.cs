using System;

namespace Splash.PDF.Graphics {
	/// <summary>An isolated or non-isolated drawing area for transparency</summary>
	public class TransparencyGroup : FormObject {
		public readonly bool Isolated, Knockout;
		public readonly PDFDictionary GroupObject;
		public TransparencyGroup(PDFDictionary dictionary, byte[] data, Reader source) : base(dictionary, data, source) {
			GroupObject = (PDFDictionary)dictionary["Group"].Actualise();
			if (GroupObject["S"]?.ToString() != "Transparency") throw new Exception("Not a transparency group");
			Isolated = GroupObject.GetBoolean("I"); Knockout = GroupObject.GetBoolean("K");
		}
		/// <summary>
		/// Uses the group's own CS entry first, then the parent colour space, and only when neither
		/// exists reports a non-fatal error and returns DeviceRGB.
		/// </summary>
		public ColourSpace GetCS(ColourSpace parentColourSpace) {
			if (GroupObject["CS"] is not null) return ColourSpace.GetColourSpace(GroupObject["CS"]);
			else if (parentColourSpace is null) {
				Globals.NonFatalOperationalError("TransparencyGroup had no CS field and no parent ColourSpace provided when determining colourspace");
				return ColourSpace.DeviceRGB;
			} else return parentColourSpace;
		}
		public static TransparencyGroup Ensure(Element e) {
			e = e.Actualise();
			if (e is TransparencyGroup group)
				return group;
			else {
				if (e is not PDFDictionary) throw new Exception("Expected TransparencyGroup: got non-dictionary");
				else throw new Exception("TransparencyGroup not constructed as such");
			}
		}
	}
}
