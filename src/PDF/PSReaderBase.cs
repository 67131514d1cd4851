/*
 * Interprets the PostScript operators that PostScript-style readers share: stack manipulation,
 * relational and bitwise logic, arithmetic, conversions, and if/ifelse, all working on a
 * ParameterStack. RunAll hands the inherited RunAll a delegate that sends each command to
 * RunCommand first. Any name RunCommand does not know goes to an outer runner, which must return
 * true when it handled the name, or an exception is thrown. Procedures are PDFArray values that
 * Execute walks item by item: tokens run through the same RunCommand and everything else is pushed
 * as data. Calc, Logic and Compare pop the top operand first and call their function as (deeper,
 * top), so results read like infix.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Splash.PDF
{
    /// <summary>
    /// Subclasses add their own operators by passing their handler as the outer runner that
    /// RunCommand falls back to.
    /// </summary>
    internal abstract class PSReaderBase : Reader
    {
        protected PSReaderBase(byte[] data)
            : base(data)
        {
            // Set in the constructor so the flag already holds when the first data is read.
            IsPostscript = true;
        }

        /// <summary>
        /// Replaces the inherited stream with one over the new bytes, positioned at their start.
        /// Any unread part of the old stream is dropped, so later reads, such as ReadByteString in
        /// subclasses, see only the new data.
        /// </summary>
        public void LoadNewData(byte[] data)
        {
            m_Stream = new System.IO.MemoryStream(data);
        }

        /// <summary>
        /// Puts RunCommand in front of the caller's runner: standard operators are handled here and
        /// only names this class does not know reach runner.
        /// </summary>
        public override void RunAll(CommandRunner runner)
        {
            base.RunAll(
              delegate(string commandName, ParameterStack aParameters)
              {
                  return RunCommand(commandName, aParameters, runner);
              });
        }

        /// <summary>
        /// Runs one operator against the stack. It returns true only for clear, and Execute answers
        /// that by emptying the stack. Unknown names go to outerRunner, and the method throws if
        /// outerRunner declines them.
        /// </summary>
        private bool RunCommand(string commandName, ParameterStack parameters, CommandRunner outerRunner)
        {
            //from section 3.10 of http://www.adobe.com/products/postscript/pdfs/PLRM.pdf
            switch (commandName)
            {
                //Stack operators
                case "dup":
                    parameters.Push(parameters.Peek());
                    break;
                case "exch":
                    // The top is pulled first and pushed back first, so the two elements end up in
                    // swapped order.
                    Element holder1 = parameters.Pull();
                    Element holder2 = parameters.Pull();
                    parameters.Push(holder1);
                    parameters.Push(holder2);
                    break;
                case "pop":
                    parameters.Pull();
                    break;
                case "clear":
                    // The stack is left alone here; the true return asks the caller, for example
                    // Execute, to clear it.
                    return true;
                case "count":
                    // Pushes the depth measured before the push, so a stack holding a b ends up as
                    // a b 2.
                    parameters.Push(parameters.Count);
                    break;
                case "index":
                    {
                        // The index operand is consumed before GetNth looks at the stack, so it
                        // does not count toward the position.
                        int index = (int)parameters.Pull().ReadNumber();
                        parameters.Push(parameters.GetNth(index));
                    }
                    break;
                case "roll":
                    {
                        // Operands are n j roll with j on top. j is the shift amount, and positive
                        // values roll elements toward the top.
                        int direction = (int)parameters.Pull().ReadNumber();
                        int n = (int)parameters.Pull().ReadNumber();
                        // A count larger than the stack would make Pull run past the bottom, and a
                        // negative count could not size the holder array.
                        if (n < 0 || n > parameters.Count)
                        {
                            throw new Exception("PS 'roll' count out of range: " + n);
                        }
                        // holders[0] receives the top element and holders[n-1] the deepest.
                        Element[] holders = new Element[n];
                        for (int i = 0; i < n; i++)
                        {
                            holders[i] = parameters.Pull();
                        }
                        // Refills from the bottom up, taking holders at (i + direction) mod n; the
                        // double modulo keeps negative shifts in range. Example: a b c with 3 1
                        // roll gives holders c b a, and i = 2, 1, 0 picks c, a, b, leaving c a b.
                        // With n = 0 neither loop runs, so the modulo by zero is never reached.
                        for (int i = n - 1; i >= 0; i--)
                        {
                            parameters.Push(holders[((i + direction) % n + n) % n]);
                        }
                    }
                    break;
                case "copy":
                    {
                        // Only the integer form is handled here. The count is peeked, not pulled,
                        // so a non-integer top (another form of copy) reaches the outer runner
                        // with the stack untouched.
                        Element first = parameters.Peek();
                        if (first is PDFInteger count)
                        {
                            int n = count.Content;
                            parameters.Pull();
                            if (n < 0 || n > parameters.Count)
                            {
                                throw new Exception("PS 'copy' count out of range: " + n);
                            }
                            Element[] stuff = new Element[n];
                            for (int i = 0; i < n; i++)
                            {
                                stuff[i] = parameters.Pull();
                            }
                            // Pushes the n saved elements twice in their original order: a b 2
                            // copy leaves a b a b, and 0 copy changes nothing.
                            for (int i = 0; i < 2; i++)
                            {
                                for (int j = n - 1; j >= 0; j--)
                                {
                                    parameters.Push(stuff[j]);
                                }
                            }
                        }
                        else
                        {
                            if (!outerRunner(commandName, parameters))
                            {
                                throw new Exception("Unexpected PS command: " + commandName);
                            }
                        }
                    }
                    break;
                //Relational, boolean, and bitwise operators
                case "eq":
                    // Equality is textual: the ToString results of the two elements are compared,
                    // so whether 1 and 1.0 are equal depends on how each type prints.
                    parameters.Push(new PDFBoolean(parameters.Pull().ToString() == parameters.Pull().ToString()));
                    break;
                case "ne":
                    parameters.Push(new PDFBoolean(parameters.Pull().ToString() != parameters.Pull().ToString()));
                    break;
                case "and":
                    Logic(parameters, delegate (int i1, int i2) { return i1 & i2; }, delegate (bool b1, bool b2) { return b1 & b2; });
                    break;
                case "or":
                    Logic(parameters, delegate (int i1, int i2) { return i1 | i2; }, delegate (bool b1, bool b2) { return b1 | b2; });
                    break;
                case "xor":
                    // For booleans, xor is simply inequality of the two values.
                    Logic(parameters, delegate (int i1, int i2) { return i1 ^ i2; }, delegate (bool b1, bool b2) { return b1 != b2; });
                    break;
                case "not":
                    {
                        // Booleans are negated and integers get a bitwise complement, so 0 not
                        // gives -1; any other type throws.
                        Element first = parameters.Pull();
                        if (first is PDFBoolean boolValue)
                        {
                            parameters.Push(new PDFBoolean(!boolValue.Content));
                        }
                        else
                        {
                            if (first is PDFInteger integValue)
                            {
                                parameters.Push(new PDFInteger(~integValue.Content));
                            }
                            else
                            {
                                throw new Exception("PS: not requires a bool or int parameter");
                            }
                        }
                    }
                    break;
                case "ge":
                    // Compare pushes the boolean of deeper-op-top, so 3 2 gt pushes true.
                    Compare(parameters, delegate (int i1, int i2) { return i1 >= i2; });
                    break;
                case "gt":
                    Compare(parameters, delegate (int i1, int i2) { return i1 > i2; });
                    break;
                case "le":
                    Compare(parameters, delegate (int i1, int i2) { return i1 <= i2; });
                    break;
                case "lt":
                    Compare(parameters, delegate (int i1, int i2) { return i1 < i2; });
                    break;
                case "bitshift":
                    {
                        // Both operands must be PDFInteger; for reals or any other type the casts
                        // throw InvalidCastException.
                        int shift = ((PDFInteger)parameters.Pull()).Content;
                        int value = ((PDFInteger)parameters.Pull()).Content;
                        // A negative shift moves right by its magnitude using C#'s arithmetic
                        // shift, so 8 -2 bitshift gives 2 and -8 -1 bitshift gives -4. C# uses
                        // only the low five bits of the shift count, so a shift of 32 leaves the
                        // value unchanged.
                        if (shift >= 0)
                        {
                            parameters.Push(new PDFInteger(value << shift));
                        }
                        else
                        {
                            parameters.Push(new PDFInteger(value >> -shift));
                        }
                    }
                    break;
                //Arithmetic operators
                case "add":
                    // Two integers add as integers; any real operand makes the sum a PDFReal.
                    Calc(parameters, delegate (float f1, float f2) { return f1 + f2; }, delegate (int i1, int i2) { return i1 + i2; });
                    break;
                case "div":
                    {
                        // The divisor is on top, so it is pulled first. The result is always a
                        // PDFReal, and a zero divisor gives infinity or NaN from float division
                        // rather than an exception.
                        float divisor = parameters.Pull().ReadNumber();
                        parameters.Push(new PDFReal(parameters.Pull().ReadNumber() / divisor));
                    }
                    break;
                case "idiv":
                    // Real operands are truncated to int before dividing, and the quotient comes
                    // back as a PDFReal: 7.9 2 idiv gives 3.0. If the divisor is zero after
                    // truncation, DivideByZeroException is thrown on either path.
                    Calc(parameters, delegate (float f1, float f2) { return (int)f1 / (int)f2; }, delegate (int i1, int i2) { return i1 / i2; });
                    break;
                case "mod":
                    // The remainder follows C#, so its sign matches the dividend: -7 2 mod gives
                    // -1.
                    Calc(parameters, delegate (float f1, float f2) { return (int)f1 % (int)f2; }, delegate (int i1, int i2) { return i1 % i2; });
                    break;
                case "mul":
                    Calc(parameters, delegate (float f1, float f2) { return f1 * f2; }, delegate (int i1, int i2) { return i1 * i2; });
                    break;
                case "sub":
                    Calc(parameters, delegate (float f1, float f2) { return f1 - f2; }, delegate (int i1, int i2) { return i1 - i2; });
                    break;
                case "abs":
                    // Unary operators keep an integer operand as PDFInteger and turn anything else
                    // into a PDFReal.
                    Calc(parameters, new Func<float, float>(Math.Abs), new Func<int, int>(Math.Abs));
                    break;
                case "neg":
                    Calc(parameters, delegate (float f1) { return -f1; }, delegate (int i1) { return -i1; });
                    break;
                case "ceiling":
                    Calc(parameters, delegate (float f1) { return (float)Math.Ceiling(f1); }, delegate (int i1) { return (int)Math.Ceiling((double)i1); });
                    break;
                case "floor":
                    Calc(parameters, delegate (float f1) { return (float)Math.Floor(f1); }, delegate (int i1) { return (int)Math.Floor((double)i1); });
                    break;
                case "round":
                    // Rounds halves upward by flooring x + 0.5, so 2.5 gives 3 and -2.5 gives -2.
                    // Integers pass through unchanged.
                    Calc(parameters, delegate (float f1) { return (float)Math.Floor(f1 + 0.5); }, delegate (int i1) { return i1; });
                    break;
                case "truncate":
                    // Real input is cut toward zero but stays a PDFReal, so -3.7 becomes -3.0.
                    Calc(parameters, delegate (float f1) { return (int)f1; }, delegate (int i1) { return i1; });
                    break;
                case "sqrt":
                    // These functions always produce a PDFReal, even for integer input.
                    parameters.Push(new PDFReal(Math.Sqrt(parameters.Pull().ReadNumber())));
                    break;
                case "cos":
                    // Angles are in degrees and are converted to radians before Math.Cos and
                    // Math.Sin, so 90 sin gives about 1.
                    parameters.Push(new PDFReal(Math.Cos(parameters.Pull().ReadNumber() * Math.PI / 180)));
                    break;
                case "sin":
                    parameters.Push(new PDFReal(Math.Sin(parameters.Pull().ReadNumber() * Math.PI / 180)));
                    break;
                case "ln":
                    parameters.Push(new PDFReal(Math.Log(parameters.Pull().ReadNumber())));
                    break;
                case "log":
                    parameters.Push(new PDFReal(Math.Log10(parameters.Pull().ReadNumber())));
                    break;
                case "exp":
                    {
                        // The exponent is on top and pulled first, so 2 3 exp computes 2 to the
                        // power 3, which is 8.
                        float exponent = parameters.Pull().ReadNumber();
                        parameters.Push(new PDFReal(Math.Pow(parameters.Pull().ReadNumber(), exponent)));
                    }
                    break;
                case "atan":
                    {
                        // Operands are num den atan. Atan2 yields -180 to 180 degrees, and
                        // negative results are shifted by 360 to give [0, 360). Example: -1 0 atan
                        // gives -90, stored as 270; 1 -1 atan gives 135.
                        float divider = parameters.Pull().ReadNumber();
                        double angle = Math.Atan2(parameters.Pull().ReadNumber(), divider) * 180 / Math.PI;
                        parameters.Push(new PDFReal(angle < 0 ? angle + 360 : angle));
                    }
                    break;
                //Conversion operators
                case "cvi":
                    // Truncates toward zero, so -2.9 cvi gives -2.
                    parameters.Push(new PDFInteger((int)parameters.Pull().ReadNumber()));
                    break;
                case "cvr":
                    parameters.Push(new PDFReal(parameters.Pull().ReadNumber()));
                    break;
                case "cvrs":
                    {
                        // Both string conversions throw NotSupportedException instead of falling
                        // through to the outer runner.
                        throw new NotSupportedException("cvrs");
                    }
                case "cvs":
                    {
                        throw new NotSupportedException("cvs");
                    }
                //Control operators
                case "if":
                    {
                        // Operands are bool proc if with the procedure on top. A different type at
                        // either position makes the cast throw.
                        PDFArray ifProc = (PDFArray)parameters.Pull();
                        PDFBoolean test = (PDFBoolean)parameters.Pull();
                        if (test.Content)
                        {
                            // The procedure runs on the same stack with the same outer runner, so
                            // it can consume values and leave results for the code that follows.
                            Execute(ifProc, parameters, outerRunner);
                        }
                    }
                    break;
                case "ifelse":
                    {
                        // The false branch is pulled first because it is the topmost operand.
                        PDFArray ifFalseProc = (PDFArray)parameters.Pull();
                        PDFArray ifTrueProc = (PDFArray)parameters.Pull();
                        PDFBoolean test = (PDFBoolean)parameters.Pull();
                        if (test.Content)
                        {
                            Execute(ifTrueProc, parameters, outerRunner);
                        }
                        else
                        {
                            Execute(ifFalseProc, parameters, outerRunner);
                        }
                    }
                    break;
                default:
                    // Names this switch does not know go to the outer runner; a false reply means
                    // no handler took the name.
                    if (outerRunner(commandName, parameters))
                    {
                        break;
                    }
                    else
                    {
                        throw new Exception("Unexpected PS command: " + commandName);
                    }
            }
            // Handled operators other than clear report false, so the caller keeps the stack as it
            // is.
            return false;
        }

        /// <summary>
        /// Runs a procedure body: comments are skipped and tokens run as commands. Every other
        /// element, including nested arrays, is pushed as data for operators such as if and ifelse
        /// to consume.
        /// </summary>
        protected void Execute(PDFArray function, ParameterStack parameters, CommandRunner outerRunner)
        {
            foreach (Element item in function.Contents)
            {
                if (item is PDFComment)
                { continue; }

                PDFToken localToken = item as PDFToken;
                if (localToken != null)
                {
                    if (RunCommand(localToken.Content, parameters, outerRunner))
                    {
                        // A true result comes only from clear, so this is where clear empties the
                        // stack inside procedures.
                        parameters.Clear();
                    }
                }
                else
                {
                    parameters.Push(item);
                }
            }
        }

        /// <summary>
        /// Binary arithmetic: pops the top, then the next, and calls the function as (next, top),
        /// so 7 2 sub gives 5. Only two PDFIntegers give an integer result; any other pair is read
        /// as numbers and gives a PDFReal, so 1 2.0 add gives 3.0.
        /// </summary>
        private static void Calc(ParameterStack aParams, Func<float, float, float> floatFunction, Func<int, int, int> intFunction)
        {
            Element first = aParams.Pull();
            Element second = aParams.Pull();
            if (second is PDFInteger i2)
            {
                if (first is PDFInteger i1)
                {
                    aParams.Push(new PDFInteger(intFunction(i2.Content, i1.Content)));
                    return;
                }
            }
            aParams.Push(new PDFReal(floatFunction(second.ReadNumber(), first.ReadNumber())));
        }

        /// <summary>
        /// Unary form: an integer uses the integer function and keeps its type, while anything else
        /// is read as a number and yields a PDFReal.
        /// </summary>
        private static void Calc(ParameterStack aParams, Func<float, float> floatFunction, Func<int, int> intFunction)
        {
            Element first = aParams.Pull();
            if (first is PDFInteger i)
            {
                aParams.Push(new PDFInteger(intFunction(i.Content)));
                return;
            }
            aParams.Push(new PDFReal(floatFunction(first.ReadNumber())));
        }

        /// <summary>
        /// Uses the same operand order as Calc: two integers are combined bitwise and two booleans
        /// logically.
        /// </summary>
        private static void Logic(ParameterStack aParams, Func<int, int, int> intFunction, Func<bool, bool, bool> boolFunction)
        {
            Element first = aParams.Pull();
            Element second = aParams.Pull();
            if (second is PDFInteger i2)
            {
                if (first is PDFInteger i1)
                {
                    aParams.Push(new PDFInteger(intFunction(i2.Content, i1.Content)));
                    return;
                }
            }
            if (second is PDFBoolean b1)
            {
                if (first is PDFBoolean b2)
                {
                    aParams.Push(new PDFBoolean(boolFunction(b1.Content, b2.Content)));
                }
            }
        }

        /// <summary>
        /// Two integers compare directly. Otherwise two numbers (integer or real) compare as
        /// floats, and any other pair compares by string.Compare on their text, which is
        /// culture-sensitive. The sign of that result is then tested against 0 with the same
        /// function. Example: 3 2.5 gt gives CompareTo = 1, and 1 &gt; 0, so true.
        /// </summary>
        private static void Compare(ParameterStack aParams, Func<int, int, bool> intFunction)
        {
            Element first = aParams.Pull();
            Element second = aParams.Pull();
            if (second is PDFInteger i2)
            {
                if (first is PDFInteger i1)
                {
                    aParams.Push(new PDFBoolean(intFunction(i2.Content, i1.Content)));
                    return;
                }
            }
            int compare = (first is PDFInteger || first is PDFReal) && (second is PDFInteger || second is PDFReal)
                ? second.ReadNumber().CompareTo(first.ReadNumber())
                : string.Compare(second.ToString(), first.ToString());
            aParams.Push(new PDFBoolean(intFunction(compare, 0)));
        }
    }
}
