using System;
using System.Collections.Generic;

namespace Splash
{
    public delegate void DatumFunction(Datum datum);

    /// <summary>
    /// Any object which is stored in a file: it has a unique ID, a type byte which identifies its class in the file, and
    /// can be saved, loaded, copied and compared
    /// </summary>
    public abstract partial class Datum
    {
        /// <summary>
        /// How much of an object is copied by CopyFrom; later values copy more (each includes all that the earlier ones copy)
        /// </summary>
        public enum CopyDepth
        {
            /// <summary>Only the outer object, sharing any contained objects</summary>
            Outer,
            Minor,
            Cache,
            Text,
            Properties,
            User,
            Shapes,
            /// <summary>When the user duplicates an object</summary>
            Duplicate,
            Full,
            /// <summary>Storing and restoring the state of an object for undo</summary>
            Undo,
            ActivityObjects,
            /// <summary>Everything; used by Clone</summary>
            Complete
        }

        public Guid ID = Guid.NewGuid();

        /// <summary>Identifies the class in the data file; see FileMarkers for the values other than shapes</summary>
        public abstract byte TypeByte { get; }

        public virtual void Load(DataReader reader)
        {
            ID = reader.ReadGuid();
        }

        public virtual void Save(DataWriter writer)
        {
            writer.Write(ID);
        }

        /// <summary>
        /// Copies the data from the other object (which must be of the same class).  The ID is copied only when the
        /// mapping is null or is ignored (i.e. when this is a version of the same object, rather than a new copy)
        /// </summary>
        public virtual void CopyFrom(Datum other, CopyDepth depth, Mapping mapID)
        {
            if (mapID == null || mapID.Ignored)
                ID = other.ID;
        }

        /// <summary>
        /// Creates a copy of this with a new ID, recording the new object in mapID against the old ID
        /// </summary>
        public virtual Datum Clone(Mapping mapID)
        {
            Datum copy = CreateInstance();
            copy.CopyFrom(this, CopyDepth.Complete, mapID);
            copy.ID = Guid.NewGuid();
            if (mapID != null && !mapID.Ignored)
                mapID.Add(ID, copy);
            return copy;
        }

        /// <summary>Calls the function for this and for each contained object</summary>
        public virtual void Iterate(DatumFunction fn)
        {
            fn(this);
        }

        /// <summary>Called once the whole document has been loaded, so that IDs read from the file can be turned into object references</summary>
        public virtual void UpdateReferencesObjectsCreated(Document document, DataReader reader)
        { }

        /// <summary>Called after objects have been copied, so that references can be pointed at the new copies listed in the mapping</summary>
        public virtual void UpdateReferencesIDsChanged(Mapping mapID, Document document)
        { }

        /// <summary>True if the other object contains the same data (the ID is not compared)</summary>
        public virtual bool IdenticalTo(Datum other, bool checkStyles = true)
        {
            return other != null && other.GetType() == GetType();
        }

        /// <summary>The lowest data version in which this object can be saved correctly</summary>
        public virtual int GetMinVersionToWrite()
        {
            return DataUtilities.MINIMUMWRITEVERSION;
        }

        /// <summary>Creates an empty object of the same class, into which Clone copies this</summary>
        public virtual Datum CreateInstance()
        {
            return (Datum)Activator.CreateInstance(GetType(), true);
        }
    }

    /// <summary>
    /// A set of objects indexed by ID
    /// </summary>
    public class DatumList : Dictionary<Guid, Datum>
    {
        public void Add(Datum datum)
        {
            Add(datum.ID, datum);
        }

        public void Add(IEnumerable<Datum> list)
        {
            foreach (Datum datum in list)
                Add(datum);
        }
    }
}
