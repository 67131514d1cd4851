using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Splash.PDF.Fonts;

namespace Splash.PDF.Graphics {
	///<summary>A named set of modifications made to the graphics state</summary>
	public class ExtGState : PDFDictionary {
		public ExtGState(Reader source, Dictionary<string, Element> contents) : base(source, contents) { }
		/// <summary>Apply this ExtGState to the given graphics state</summary>
		///<exception cref="NotImplementedException">Unimplemented key in dictionary (see message)</exception>
		public void ApplyToState(GraphicsState state) {
			foreach (string key in Contents.Keys) { switch (key) {
				// For now only add implementations as they're needed
				case "LW": state.LineWidth = GetFloat("LW").LimitTo(0, 50); break;
				case "LC": state.LineCap = GetInteger("LC").LimitTo(0, 2); break;
				case "LJ": state.LineJoin = GetInteger("LJ").LimitTo(0, 2); break;
				case "ML": state.MitreLimit = GetFloat("ML").LimitTo(0, 50); break;

				case "Type": case "Name": case "OPM": case "UCR2": case "SM": case "FL": case "UCR": case "BG": case "TR":
				case "TR2": case "HT": case "op": case "BG2": case "OP":
					break;

				case "D": throw new NotImplementedException("ExtGState/D not implemented");

				case "RI":
					state.RenderingIntent = GraphicsState.IntentFromName((PDFName)Contents["RI"]);
					break;
				case "Font": {
					Element[] f = GetArray("Font");
					state.SetFont((PDFFont)f[0].Actualise(), f[1].ReadNumber());
				} break;
				case "SA": state.StrokeAdjustment = GetBoolean("SA"); break;
                case "BM": {
                        Element bmf = Contents["BM"];
							if (bmf is PDFName name) 
								state.ApplyBlendingModeName(name.Content);
							else
								foreach (PDFName name2 in (PDFArray)bmf) 
									state.ApplyBlendingModeName(name2.Content);
						} break;
				case "SMask": state.SoftMask = SMask.Ensure(Contents["SMask"], state.FillColourSpace); break;
				case "CA": state.StrokeAlphaConstant = GetFloat("CA"); break;
				case "ca": state.FillAlphaConstant = GetFloat("ca"); break;
				case "AIS": state.AlphaSourceIsShape = GetBoolean("AIS"); break;
				case "TK": state.TextKnockout = GetBoolean("TK"); break;

				case "Length": case "Deflate":
					break;

				default:
					Globals.NonFatalOperationalError($"Unknown ExtGState field: {key}");
					break;
			} }
			state.SetChanged();
		}
	}

	/// <summary>A soft mask (PDF 32000-1:2008, 11.6.5.2)</summary>
	public class SMask : PDFDictionary {
		/// <summary>Indicates whether the calculated TransparencyGroup alpha masks should
		/// affect whatever is being drawn (if not then they affect the group underneath instead).
		/// Can be Luminosity or Alpha — currently only luminosity is used and supported.</summary>
		public readonly bool Luminosity;
		public readonly TransparencyGroup Group;
		public PDFColour BackgroundColour;
		public object CalculatedMask; // When luminosity is set, group.GetImage()
		public bool CalculatedEmpty; // If there's nothing in the mask group, set this
		public SMask(Dictionary<string, Element> contents, Reader source, ColourSpace parentColourSpace) : base(source, contents) {
			Luminosity = (Contents["S"].Actualise() as PDFName).Content == "Luminosity";
			Group = TransparencyGroup.Ensure(Contents["G"]);
			if (Luminosity && ContainsKey("BC")) {
				float[] components = (Contents["BC"].Actualise() as PDFArray).Contents.Select(c => c.ReadNumber()).ToArray();
				ColourSpace cs = Group.GetCS(parentColourSpace);
				if (cs.Components != components.Length)
					cs = ColourSpace.GetDefaultForNComponents(components.Length);

				BackgroundColour = cs?.CreateColour(components)
					?? ColourSpace.DeviceRGB.CreateColour(new float[] { 0f, 0f, 0f });
			}
		}

		/// <summary>Get an SMask from a given Element.</summary>
		public static SMask Ensure(Element e, ColourSpace parentColourSpace) {
			e = e.Actualise();
			if (e is PDFName name) {
				if (name.Content != "None") throw new Exception("SMask: only expected name is 'None'");
				return null;
			} else if (e is SMask mask) return mask;
			else if (e is PDFDictionary dictionary) {
				Reader source = dictionary.Source;
				SMask newMask = new SMask(dictionary.Contents, source, parentColourSpace);
				// Replace target if we have one
				if (source is PDFReader pdfSource)
					pdfSource.ReplaceObjectTarget(e, newMask);
				return newMask;
			} else throw new Exception("Expected SMask: got non-dictionary");
		}

		public void RemoveCalculatedCopy() {
			(CalculatedMask as IDisposable)?.Dispose();
			CalculatedMask = null; CalculatedEmpty = false;
		}
	}
}
