/*
 * Declares interfaces only: fragments of graphics operations that can be run on a Processor or
 * walked with a callback, optional-content visibility, a processor hook called with a PDFFragment,
 * and a container exposing content bytes, resources and a bounding box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Splash.PDF.Graphics;
namespace Splash.PDF
{
    internal interface IFragment
    {
        RectangleF Bounds { get; set; }
        int Count { get; }
        void ExecuteOn(Processor processor);
        /// <summary>
        /// Takes a callback over GfxOperation values, whereas ExecuteOn takes a Processor.
        /// </summary>
        void IterateOn(Action<GfxOperation> function);
        void Diagnostic(StringBuilder output, int indent);
        bool Draws { get; }
        IEnumerable<IFragment> GetOperationContainers();
        int Complexity { get; }
        float UsedArea { get; }
    }

    internal interface IOptionalContent
    {
        bool Visible { get; }
    }

    internal interface ISplashProcessor
    {
        void StartExecuteFragment(PDFFragment fragment);
    }
}
namespace Splash.PDF.Graphics
{
    public interface IGraphicsStreamContainer
    {
        RectangleF BoundingBox { get; }
        ResourceDictionary Resources { get; }
        byte[] GetByteContents();
    }
}
