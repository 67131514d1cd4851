/*
 * Adds dictionaries, arrays, strings, the for loop and reading from the current file on top of the
 * shared PostScript operators, keeping a stack of dictionaries for name lookup. RunAll chains
 * three layers: PSReaderBase handles the standard operators and passes other names to this
 * RunCommand. RunCommand handles its own set, then asks the caller's runner, and finally searches
 * the dictionary stack, running a found procedure or pushing a found value. The stack starts with
 * the system, user and global dictionaries, which end never removes, and def writes into whichever
 * dictionary is on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Splash.PDF
{
    internal class PostscriptReader : PSReaderBase
    {
        /// <summary>
        /// The top entry is the current dictionary for def and the first one Find searches; the
        /// three dictionaries pushed in the constructor stay at the bottom.
        /// </summary>
        internal readonly Stack<PDFDictionary> DictionaryStack = new Stack<PDFDictionary>();
        public readonly PDFDictionary SystemDict = new PDFDictionary(null, new Dictionary<string, Element>());
        public readonly PDFDictionary UserDict = new PDFDictionary(null, new Dictionary<string, Element>());
        public readonly PDFDictionary GlobalDict = new PDFDictionary(null, new Dictionary<string, Element>());
        public readonly PDFDictionary FontDirectory = new PDFDictionary(null, new Dictionary<string, Element>());

        public PostscriptReader(byte[] data)
            : base(data)
        {
            // Pushed in this order so GlobalDict ends up on top and receives top-level defs; end
            // refuses to pop below these three.
            DictionaryStack.Push(SystemDict);
            DictionaryStack.Push(UserDict);
            DictionaryStack.Push(GlobalDict);
        }

        /// <summary>
        /// Registers this RunCommand as the outer runner of the base dispatcher, with the caller's
        /// runner behind it.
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
        /// Handles the operators the base passes on and returns true for every name it accepts, as
        /// the base's outer-runner check expects; names it cannot resolve throw.
        /// </summary>
        private bool RunCommand(string commandName, ParameterStack parameters, CommandRunner outerRunner)
        {
            switch (commandName)
            {
                case "array":
                case "packedarray":
                    {
                        // Creates an array from the popped count; packedarray is treated the same
                        // as array.
                        int capacity = (int)parameters.Pull().ReadNumber();
                        parameters.Push(new PDFArray(capacity));
                        break;
                    }
                case "dict":
                    {
                        // Discards the capacity operand and creates an empty dictionary.
                        parameters.Pull();
                        parameters.Push(PDFDictionary.CreateObject(new Dictionary<string, Element>(), this)); //the passed-in capacity is only a hint
                        break;
                    }
                case "begin":
                    // A non-dictionary operand is still consumed, and is reported as a non-fatal
                    // error rather than thrown.
                    Element holder = parameters.Pull();
                    if (holder is PDFDictionary dictionary)
                    {
                        DictionaryStack.Push(dictionary);
                        return true;
                    }
                    Globals.NonFatalOperationalError("Unexpected 'begin'");
                    return true;
                case "end":
                    // Keeping the three base dictionaries means CurrentDictionary always has a
                    // dictionary to return.
                    if (DictionaryStack.Count <= 3)
                    {
                        throw new Exception("Cannot end system dictionaries");
                    }
                    DictionaryStack.Pop();
                    return true;
                case "def":
                    // Checked up front so that a short stack gives a clear message before any
                    // operand is pulled.
                    if (parameters.Count < 2)
                    {
                        throw new Exception("PS 'def' expected 2 parameters, got " + parameters.Count);
                    }
                    Element value = parameters.Pull();
                    Element key = parameters.Pull();
                    if (!(key is PDFName))
                    {
                        throw new Exception("PS 'def' expected name as first parameter");
                    }
                    // Keys are stored by the name's text, the same string that Find, get and known
                    // look up later.
                    string keyString = key.ToString();
                    // A repeated def replaces the value and is reported as a non-fatal error
                    // instead of being thrown.
                    if (CurrentDictionary.ContainsKey(keyString))
                    {
                        CurrentDictionary.Contents[keyString] = value;
                        Globals.NonFatalOperationalError("PS repeated def of key " + keyString);
                    }
                    else
                    {
                        CurrentDictionary.Contents.Add(keyString, value);
                    }
                    return true;
                case "undef":
                    // Operands are dict key undef with the key on top.
                    string name = parameters.Pull().ToString();
                    PDFDictionary dict = (PDFDictionary)parameters.Pull();
                    dict.Contents.Remove(name);
                    return true;
                case "known":
                    string name2 = parameters.Pull().ToString();
                    PDFDictionary dict2 = (PDFDictionary)parameters.Pull();
                    parameters.Push(new PDFBoolean(dict2.ContainsKey(name2)));
                    return true;
                case "currentdict":
                    parameters.Push(CurrentDictionary);
                    return true;
                case "FontDirectory":
                    parameters.Push(FontDirectory);
                    return true;
                case "currentfile":
                    // Wraps this reader so that readstring takes bytes from this reader's own
                    // stream at its current position.
                    parameters.Push(new PSCurrentFile(this));
                    return true;
                case "executeonly":
                case "readonly":
                // Access attributes are ignored and the operand stays on the stack unchanged.
                case "noaccess":
                    return true;
                case "length":
                    // Arrays report their element count and dictionaries their entry count.
                    Element objHolder = parameters.Pull();
                    if (objHolder is PDFArray array)
                    {
                        parameters.Push(array.Count());
                    }
                    else
                    {
                        if (objHolder is PDFDictionary dict3)
                        {
                            parameters.Push(dict3.Contents.Count());
                        }
                    }
                    return true;
                case "string":
                    int length = (int)parameters.Pull().ReadNumber();
                    // The new string holds length spaces, and that length later fixes how many
                    // bytes readstring reads into it.
                    parameters.Push(new PDFString(new string(' ', length)));
                    return true;
                case "put":
                    // Operands are container key value put, with the value on top. Arrays take the
                    // key truncated to an int index; dictionaries take the key's text.
                    Element objByKey1 = parameters.Pull();
                    Element index1 = parameters.Pull();
                    Element obj = parameters.Pull();
                    if (obj is PDFArray arrayPut)
                    {
                        arrayPut.Contents[(int)index1.ReadNumber()] = objByKey1;
                    }
                    else
                    {
                        if (obj is PDFDictionary dictPut)
                        {
                            dictPut.Contents[index1.ToString()] = objByKey1;
                        }
                        else
                        {
                            throw new Exception("'put' expected array or dictionary");
                        }
                    }
                    return true;
                case "get":
                    // Operands are container key get; the looked-up value replaces both.
                    Element index2 = parameters.Pull();
                    Element obj2 = parameters.Pull();
                    if (obj2 is PDFArray arrayGet)
                    {
                        parameters.Push(arrayGet.Contents[(int)index2.ReadNumber()]);
                    }
                    else
                    {
                        if (obj2 is PDFDictionary dictGet)
                        {
                            parameters.Push(dictGet.Contents[index2.ToString()]);
                        }
                        else
                        {
                            throw new Exception("'get' expected array or dictionary");
                        }
                    }
                    return true;
                case "currentpacking":
                    {
                        // If false indicates a "normal" array;
                        // if true indicates a packed array.
                        parameters.Push(new PDFBoolean(false));
                        return true;
                    }
                case "for":
                    {
                        // Operands are init increment limit proc for, pulled in reverse order. All
                        // three numbers are truncated to int, so 0 0.5 2 gets increment 0 and is
                        // rejected.
                        PDFArray proc = (PDFArray)parameters.Pull();
                        int limit = (int)parameters.Pull().ReadNumber();
                        int increment = (int)parameters.Pull().ReadNumber();
                        int init = (int)parameters.Pull().ReadNumber();
                        // A zero step could never pass the limit, so the loop would never end.
                        if (increment == 0)
                        {
                            throw new Exception("PS 'for' expected a non-zero increment");
                        }
                        // The counter is a long so that adding the step cannot wrap an int past
                        // the limit; a limit of int.MaxValue with step 1 still ends. Positive
                        // steps run while the counter is at most the limit, negative steps while
                        // it is at least the limit: 0 2 6 yields 0, 2, 4, 6 and 3 -1 1 yields 3,
                        // 2, 1.
                        for (long item = init; increment > 0 ? item <= limit : item >= limit; item += increment)
                        {
                            // Each pass pushes the counter for the procedure to use, then runs the
                            // procedure through the same chain of runners.
                            parameters.Push(new PDFInteger((int)item));
                            Execute(proc, parameters, delegate(string commandName2, ParameterStack parameters2)
                              {
                                  return RunCommand(commandName2, parameters2, outerRunner);
                              });
                        }
                    }
                    return true;
                case "systemdict":
                    {
                        parameters.Push(SystemDict);
                        return true;
                    }
                case "globaldict":
                    {
                        parameters.Push(GlobalDict);
                        return true;
                    }
                case "setpacking":
                    {
                        // The packing flag is discarded; arrays stay unpacked, as currentpacking
                        // reports.
                        parameters.Pull();
                        return true;
                    }
                case "readstring":
                    {
                        // Operands are file string readstring. The string is filled in place and
                        // left under the file, which stays on top.
                        PDFString str = (PDFString)parameters.Pull();
                        PSFile file = (PSFile)parameters.Pull();
                        file.ReadString(str);
                        parameters.Push(str);
                        parameters.Push(file);
                        return true;
                    }
                case "userdict":
                    {
                        parameters.Push(UserDict);
                        return true;
                    }
                default:
                    // The caller's runner gets the name before any dictionary is searched, so def
                    // cannot shadow its operators.
                    if (outerRunner(commandName, parameters))
                    {
                        return true;
                    }
                    // An array found in the dictionaries is run as a procedure, and any other
                    // value is pushed as it is.
                    Element element = Find(commandName);
                    if (element == null)
                    {
                        throw new Exception("Unexpected PS command: " + commandName);
                    }
                    if (element is PDFArray array2)
                    {
                        Execute(array2, parameters,
                          delegate(string commandName2, ParameterStack aParameters2)
                          {
                              return RunCommand(commandName2, aParameters2, outerRunner);
                          });
                    }
                    else
                    {
                        parameters.Push(element);
                    }
                    return true;
            }
            return true;
        }

        /// <summary>
        /// Never empty, since end keeps the three base dictionaries.
        /// </summary>
        public PDFDictionary CurrentDictionary => DictionaryStack.Peek();

        /// <summary>
        /// Reads exactly the requested number of bytes, one at a time, from the current position of
        /// the inherited stream, advancing it.
        /// </summary>
        public byte[] ReadByteString(int bytes)
        {
            byte[] bytesArray = new byte[bytes];
            for (int i = 0; i < bytes; i++)
            {
                bytesArray[i] = (byte)m_Stream.ReadByte();
            }
            return bytesArray;
        }

        private Element Find(string key)
        {
            // Stack enumeration runs from top to bottom, so the most recently begun dictionary
            // wins. FirstOrDefault gives null when no dictionary has the key.
            return DictionaryStack.Where(
              delegate(PDFDictionary dict)
              {
                  return dict.ContainsKey(key);
              }).Select(
              delegate(PDFDictionary dict)
              {
                  return dict.Contents[key];
              }).FirstOrDefault();
        }
        public void Stop() => ForceEOF = true;

        /// <summary>
        /// Holds raw bytes. Its ToString gives only the length, such as 12 bytes, so the text-based
        /// eq treats byte blocks of equal length as equal.
        /// </summary>
        public class PDFBytes : Element
        {
            public readonly byte[] Data;

            public PDFBytes(byte[] data)
            {
                Data = data;
            }

            public override string ToString()
            {
                return Data.Length + " bytes";
            }
        }

        /// <summary>
        /// A readable file for readstring; ReadString replaces the given string's content in place.
        /// </summary>
        protected abstract class PSFile : Element
        {
            public abstract void ReadString(PDFString str);
        }

        protected class PSCurrentFile : PSFile
        {
            private readonly PostscriptReader m_Reader;

            public PSCurrentFile(PostscriptReader reader)
            {
                m_Reader = reader;
            }

            public override void ReadString(PDFString str)
            {
                // Reads as many bytes as the string already holds and maps each byte to the char
                // with the same code (0 to 255), so the length stays the same: a 5-character
                // string takes the next 5 bytes.
                byte[] bytes = m_Reader.ReadByteString(str.Content.Length);
                str.Content = new string(bytes
                  .Select(delegate(byte b) { return (char)b; }).ToArray());
            }
        }
    }
}
