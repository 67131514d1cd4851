using System;

namespace Splash.PDF
{
    /// <summary>
    /// From PDF 1.5 Reference V3 - Adobe
    /// Each cross-reference section begins with a line containing the keyword xref. Following this line are one or more subsections, 
    /// which may appear in any order. Each subsection consists of the following parts:
    /// A line identifying the first object number in the subsection.
    /// A line giving the total number of entries in the subsection.
    /// One entry for each object in the subsection, in increasing order of object number.
    /// This includes one that is free (typically object zero).
    /// </summary>
    abstract class XrefEntry
    {
        public readonly int ID;
        public readonly int Generation;

        protected XrefEntry(int ID, int generation)
        {
            this.ID = ID;
            this.Generation = generation;
        }

        public override string ToString()
        {
            return String.Format("{0}: {1},{2}",GetType(), ID, Generation);
        }

        //  For xref streams
        public enum Types
        {
            Free = 0,
            InUse = 1,
            Compressed = 2  // Object at index W1 is stream num, index W2 is the index within the stream object
        }
    }

    class XrefInUse : XrefEntry
    {
        public readonly int Offset;
        public XrefInUse(int ID, int offset, int generation) : 
            base(ID, generation)
        {
            this.Offset=offset;        
        }
    }

    class XrefFree : XrefEntry
    {
        public readonly int NextFree;
        public XrefFree(int ID, int nextFree, int generation) : 
            base(ID, generation)
        {
            this.NextFree=nextFree;
        }
    }

    class XrefCompressed : XrefEntry
    {
        public readonly int ContainingStreamObjectNumber;
        public readonly int IndexWithinStream;
        public XrefCompressed(int ID, int containingStream, int indexWithinStream) : base(ID,0)
        {
            ContainingStreamObjectNumber = containingStream;
            IndexWithinStream = indexWithinStream;
        }
    }
}
