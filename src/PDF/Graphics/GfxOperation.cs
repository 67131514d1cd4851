/*
 * Holds one graphics operator with its operand elements, an optional bounds and a sequence number.
 * The typed getters throw InvalidOperationException, naming the index and the operator's command,
 * when an operand has the wrong PDF type.
 */
using System;
using System.Drawing;
using System.Linq;

namespace Splash.PDF.Graphics
{
	public class GfxOperation
	{
		public GfxOperator Operator;
		public Element[] Parameters;
		public RectangleF? Bounds;
		public int Number;

		public GfxOperation(GfxOperator op, Element[] parameters)
		{
			Operator = op;
			Parameters = parameters;
		}

		public int GetIntParameter(int index)
		{
			if (!(Parameters[index] is PDFInteger))
				throw new InvalidOperationException($"Parameter {index} to operation {Operator.Command} was not an integer");
			return ((PDFInteger)Parameters[index]).Content;
		}

		public float GetFloatParameter(int index)
		{
			return Parameters[index].ReadNumber();
		}

		public string GetNameParameter(int index)
		{
			if (!(Parameters[index] is PDFName name))
				throw new InvalidOperationException($"Parameter {index} to operation {Operator.Command} was not a name");
			return name.Content;
		}

		public override string ToString()
		{
			// Formats as number:operator followed by the comma-separated parameters, with any NUL
			// characters shown as '#'.
			return $"{Number}:{Operator} ({string.Join(",", Parameters.Select(p => p.ToString().Replace('\0', '#')).ToArray())})";
		}
	}
}
