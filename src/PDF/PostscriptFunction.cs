/*
 * Runs a stack-based function program. The constructor wraps the stream bytes in a private reader.
 * Each call pushes the inputs, runs the program, executes the procedure left on top of the stack
 * and pops the results.
 */
using System;

namespace Splash.PDF
{
    /// <summary>
    /// Type 4 function
    /// </summary>
    public class PostscriptFunction : PDFFunction
    {
        FunctionReader reader;

        public PostscriptFunction(PDFDictionary dictionary, byte[] data, Reader source) : base(dictionary, data, source)
        {
            reader = new FunctionReader(this.GetByteContents());
        }

        protected override float[] DoCalculate(float[] inputs)
        {
            foreach (var v in inputs)
                reader.Parameters.Push((Element)v);

            // The callback returns false for every command name. The reader and its parameter
            // stack persist between calls.
            reader.RunAll((string commandName, Reader.ParameterStack aParameters) => false);
            reader.ExecuteLast();

            float[] outputs = new float[OutputDimensions];
            // Results come off the stack last first, so the loop fills the output array from its
            // end.
            for (int i = OutputDimensions - 1; i >=0; i--)
                outputs[i] = reader.Parameters.Pull().ReadNumber();
            return outputs;
        }

        class FunctionReader : PSReaderBase
        {
            public FunctionReader(byte[] data) : base(data) {
                m_Parameters = new ParameterStack();
            }

            public Reader.ParameterStack Parameters { get { return m_Parameters; } }

            public void ExecuteLast()
            {
                var function = (PDFArray)Parameters.Pull();
                this.Execute(function, this.m_Parameters, (string name, Reader.ParameterStack parameters) => false);
            }
        }
    }
}
