/*
 * Wraps a content stream used as a reusable drawing sub-program, exposing its BBox rectangle and
 * its resource dictionary.
 */
using System;
using System.Drawing;

namespace Splash.PDF.Graphics {
	/// <summary>A block of instructions to used a sub-program of sorts</summary>
	public class FormObject : PDFStream, IGraphicsStreamContainer {
		public FormObject(PDFDictionary dictionary, byte[] data, Reader source) : base(dictionary, data, source) { }
		public static new FormObject Ensure(Element e) {
			e = e.Actualise();
			if (e is FormObject form)
				return form;
			else {
				// Ensure never converts: a dictionary that is not already a FormObject still
				// throws, only with a different message.
				if (e is not PDFDictionary) throw new Exception("Expected FormObject: got non-dictionary");
				else throw new Exception("FormObject not constructed as such");
			}
		}
		public RectangleF BoundingBox => (Contents["BBox"] as PDFArray).ToRectangle();
		public ResourceDictionary Resources => this.ActualiseField<ResourceDictionary>("Resources", "ResourceDictionary");
	}
}
