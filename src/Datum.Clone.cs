using System.Collections.Generic;

namespace Splash
{
    public abstract partial class Datum
    {
        /// <summary>Clones the objects together, so that references between them point to the new copies</summary>
        /// <returns>The copies, in the same order</returns>
        public static DatumList CloneList(IEnumerable<Datum> list, Document document)
        {
            Mapping mapID = new Mapping();
            DatumList copies = new DatumList();
            foreach (Datum datum in list)
                copies.Add(datum.Clone(mapID));
            foreach (Datum copy in copies.Values)
                copy.UpdateReferencesIDsChanged(mapID, document);
            return copies;
        }
    }
}
