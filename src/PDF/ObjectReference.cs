using Splash.PDF.Fonts;

namespace Splash.PDF
{
    /// <summary>
    /// An indirect reference to an object, "ID Generation R", resolved through the reader's xref table
    /// </summary>
    public class ObjectReference : Element
    {
        public int ID;
        public int Generation;

        internal readonly PDFReader Reader;

        public ObjectReference(PDFReader reader)
        {
            Reader = reader;
        }

        public ObjectReference(int id, int generation, PDFReader reader)
        {
            ID = id;
            Generation = generation;
            Reader = reader;
        }

        public override Element Actualise()
        {
            if (Reader == null)
                return new PDFNull();
            return Reader.Dereference(this).Actualise();
        }

        public override float ReadNumber()
        {
            return Actualise().ReadNumber();
        }

        /// <summary>
        /// The stream this refers to as a CMap, replacing the stream with a CMap if it was read as a plain stream
        /// </summary>
        public CMap ForceToCMap()
        {
            Element target = Actualise();
            if (target is CMap map)
                return map;
            var stream = (PDFStream)target;
            var created = new CMap(stream, stream.FileData, stream.Source);
            Reader.ReplaceReferenceTarget(this, created);
            return created;
        }

        public override string ToString()
        {
            return ID + " " + Generation + " R";
        }
    }
}
