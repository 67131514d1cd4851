using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Splash.PDF.Graphics
{
	public class CCITTDecode
	{
		#region Mode enum and code class

		public enum AlignmentModes { Bit, Byte, Word }
		private enum Modes { Pass, Horizontal, Vertical, Extension, Value, EOFB }
		private struct Code
		{
			public int CodeWord;
			public Modes Mode;
			public int DeltaOrValue;
			public Code(string bits, Modes mode, int deltaOrValue = default)
			{
				CodeWord = Bin(bits);
				Mode = mode;
				DeltaOrValue = deltaOrValue;
			}
		}

		#endregion

		#region Code lists

		private class CodeList : Dictionary<int, Code>
		{
			public void Add(Code newCode)
			{
				Add(newCode.CodeWord, newCode);
			}
		}

		private static readonly CodeList Codes;
		private static readonly CodeList White;
		private static readonly CodeList Black;

		static CodeList LoadCodeList(string data)
		{
			CodeList list = new CodeList();
			using (var sr = new System.IO.StringReader(data))
			{
				string line = sr.ReadLine();
				while (line != null)
				{
					var parts = line.Split(',');
					list.Add(new Code(parts[1], Modes.Value, int.Parse(parts[0])));
					line = sr.ReadLine();
				}
			}
			return list;
		}

		static CCITTDecode()
		{
			Codes = new CodeList();
			// The following code is defined in PDF spec as 0001
			Codes.Add(new Code("0001", Modes.Pass));

			// Horizontal mode code
			Codes.Add(new Code("001", Modes.Horizontal));

			// Vertical mode codes
			Codes.Add(new Code("1", Modes.Vertical)); // V0
			Codes.Add(new Code("011", Modes.Vertical, 1)); // VR1
			Codes.Add(new Code("000011", Modes.Vertical, 2)); // VR2
			Codes.Add(new Code("0000011", Modes.Vertical, 3)); // VR3
			Codes.Add(new Code("010", Modes.Vertical, -1)); // VL1
			Codes.Add(new Code("000010", Modes.Vertical, -2)); // VL2
			Codes.Add(new Code("0000010", Modes.Vertical, -3)); // VL3

			// Extension 111
			Codes.Add(new Code("0000001", Modes.Extension));

			// End of line, End of fax buffer
			Codes.Add(new Code("000000000001", Modes.EOFB));

			White = LoadCodeList(Resources.AM.CCITTWhite);
			Black = LoadCodeList(Resources.AM.CCITTBlack);
		}

		private static int Bin(string s)
		{
			return (Convert.ToInt32(s, 2) + (s.Length << 24));
		}

		#endregion

		#region Decoder

		public int Width;
		public int Height;
		public AlignmentModes EncodedAlignment;
		public AlignmentModes DecodedAlignment = AlignmentModes.Byte;
		public bool BlackIs1 = true;

		private byte[] m_Source;
		private int m_BitPosition;
		private int m_BytePosition;
		private int[] m_PreviousLine;
		private int[] m_CurrentLine;

		private static int AlignmentSize(AlignmentModes align)
		{
			switch (align)
			{
				case AlignmentModes.Bit:
					return 1;
				case AlignmentModes.Byte:
					return 8;
				case AlignmentModes.Word:
					return 4 * 8;
				default:
					throw new ArgumentException("align");
			}
		}

		public byte[] Decode(byte[] source)
		{
			m_Source = source;

			if (EncodedAlignment == AlignmentModes.Word)
				throw new Exception("EncodedAlignment cannot be Word");

			m_PreviousLine = new int[Width + 2];
			m_CurrentLine = new int[Width + 2];
			for (int i = 0; i < Width + 1; i++)
				m_PreviousLine[i] = Width;
			m_PreviousLine[0] = -1;

			m_BitPosition = 0;
			m_BytePosition = 0;

			bool eof = false;
			bool vertical = false;
			int align = AlignmentSize(DecodedAlignment);
			int rowWidth = ((Width % align) == 0) ? Width : (align - Width % align + Width); // Width of row in output data
			int height = (Height > 0) ? Height : 200; // Output buffer height

			var buffer = new byte[(height * rowWidth + 7) / 8]; // Output buffer

			var horizontalProxy = new Queue<bool>();
			bool? proxyNewColor = null;

			for (int row = 0; (row < Height || Height == 0) && !eof; row++)
			{
				if (row >= height)
				{
					// Output buffer too small, resize it
					height += 200;
					Array.Resize(ref buffer, (height * rowWidth + 7) / 8);
					}
				
				int pPrev = 1; // reference element			
				int pCurr = 1; // current line element
				m_CurrentLine[0] = -1; // Changing element on imaginary line before line start
				for (int i = 1; i < Width + 1; i++)
					m_CurrentLine[i] = Width;
				// Initial conditions:
				int actChPos = 0; // actual position of changing element (the first one on current line)
				bool newColor = true; // color of first changing element
				while (actChPos < Width) // Width is the changing element to the right of the right border
				{
					if (vertical)
					{
						if (proxyNewColor == null && horizontalProxy.Count == 0)
						{
							int sum = ReadToOneBit();
							int nextColourLength = (sum >= 6) ? sum - 6 : sum;
							for (int n = 0; n < nextColourLength; n++)
								horizontalProxy.Enqueue(true);
							if (sum < 5)
								horizontalProxy.Enqueue(false);

							if (sum >= 6)
								proxyNewColor = (ReadBit() == 0);
						}

						while (actChPos < Width && horizontalProxy.Any())
						{
							bool pixel = horizontalProxy.Dequeue();
							if (pixel != newColor)
							{
								m_CurrentLine[pCurr++] = actChPos; // Set the actual position to where we are
								newColor = !newColor;
							}
							
							++actChPos;
						}

						if (horizontalProxy.Count == 0 && proxyNewColor.HasValue)
						{
							vertical = false;
							newColor = proxyNewColor.Value;
						}
					}
					else
					{
						// Read the current code
						var pCode = ReadCode(Codes);
						switch (pCode.Mode)
						{
							case Modes.Pass:
								actChPos = m_PreviousLine[pPrev + 1];
								pPrev = pPrev + 2; // Move reference element forward
								break;
							case Modes.Horizontal:
								int L1 = ReadHorizontalLength(newColor ? White : Black);// Get the run lengths
								int L2 = ReadHorizontalLength(newColor ? Black : White);//
								m_CurrentLine[pCurr] = actChPos + L1; // Add run lengths to actual position => find the first changing element
								actChPos = actChPos + L1 + L2; // Update actual position
								m_CurrentLine[pCurr + 1] = actChPos; // Set the next changing element after this run
								pCurr += 2;
								break;

							case Modes.Vertical:

								actChPos = m_PreviousLine[pPrev] + pCode.DeltaOrValue; // Compute the actual position
								m_CurrentLine[pCurr++] = actChPos; // Set this position as new changing element
								--pPrev; // Move reference element back
								newColor = !newColor; // Colour is now opposite of the reference element colour
								break;
							case Modes.Extension:
								int XX = (ReadBit() << 2) + (ReadBit() << 1) + ReadBit();
								if (XX != 7)
									throw new Exception("CCITT: only extension 111 expected");
								vertical = true;
								proxyNewColor = null;
								break;
							case Modes.EOFB:
								actChPos = 100000;
								eof = true;
								break;
							default:
								throw new Exception("Wrong code mode");
						}
						while (actChPos < Width && m_PreviousLine[pPrev] <= actChPos) // Do this while our change element is leftwards of reference yet next is still on the same row
							pPrev += 2; // Move the refereence element forward
					}
				}
				// Bit and byte position of the start of this row in the output buffer
				int bitpoint = (row * rowWidth) % 8;
				int bytepoint = (row * rowWidth) / 8;
				newColor = true;
				int i2 = 1;
				for (int i = 0; i < Width; i++)
				{
					if (m_CurrentLine[i2] == i)
					{
						newColor = !newColor;
						i2++;
					}

					if (newColor ^ BlackIs1)
						buffer[bytepoint] += (byte)(1 << (7 - bitpoint));

					bitpoint++;
					if (bitpoint >= 8)
					{
						bitpoint = 0;
						bytepoint++;
					}
				}

				// Swap the rows
				var t = m_CurrentLine;
				m_CurrentLine = m_PreviousLine;
				m_PreviousLine = t;
				// Alignment
				if (EncodedAlignment == AlignmentModes.Byte && m_BitPosition > 0)
				{
					m_BitPosition = 0;
					m_BytePosition++;
				}

				if (((Height == 0) && ((m_BytePosition >= (m_Source.Length - 2)) | eof)))
				{
					Height = (eof && pCurr == 1) ? row : row + 1;
					Array.Resize(ref buffer, (Height * rowWidth + 7) / 8);
				}
			}
			
			return buffer;
		}

		private int ReadBit()
		{
			int result = m_Source[m_BytePosition] >> (7 - m_BitPosition);

			m_BitPosition++;
			if (m_BitPosition > 7)
			{
				m_BitPosition = 0;
				m_BytePosition++;
			}
			return result & 0x1;
		}

		private Code ReadCode(CodeList possibleCodes)
		{
			// Get the first bits
			int codeWord = ReadBit();
			int bitCount = 1;

			while (!possibleCodes.ContainsKey(codeWord + (bitCount << 24)))
			{
				// Add next bit
				codeWord <<= 1;
				codeWord += ReadBit();
				bitCount++;
				if (bitCount > 16)
					throw new Exception("CCITT read code failed at: " + Convert.ToString(codeWord, 2).PadLeft(bitCount, '0'));
			}

			return possibleCodes[codeWord + (bitCount << 24)];
		}

		private int ReadHorizontalLength(CodeList codes)
		{
			int code = ReadCode(codes).DeltaOrValue;

			if (code == 2560)
			{
				int temp = ReadCode(codes).DeltaOrValue;
				while (temp == 2560)
				{
					code += temp;
					temp = ReadCode(codes).DeltaOrValue;
				}
				code += temp;
				if (temp >= 64)
					code += ReadCode(codes).DeltaOrValue;
				return code;
			}
			else
			{
				if (code >= 64)
					code += ReadCode(codes).DeltaOrValue;
				return code;
			}
		}

		private int ReadToOneBit()
		{
			int zeroes = 0;
			for (int bit = ReadBit(); bit == 0; bit = ReadBit())
				++zeroes;
			return zeroes;
		}

		#endregion
	}
}
