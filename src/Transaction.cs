using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Splash
{
    /// <summary>
    /// Records the changes made by one action of the user so that they can be undone (and redone).  Before changing any
    /// object, the code calls Edit (which stores a copy of its state); new objects are recorded by Create and removed ones
    /// by Delete.  Undo swaps the stored and current states, so calling it again redoes the changes
    /// </summary>
    public partial class Transaction
    {
        /// <summary>The objects changed, and the copies of their states (before the change; after Undo, after it)</summary>
        private readonly Dictionary<Datum, Datum> m_Edited = new Dictionary<Datum, Datum>();
        private readonly List<Datum> m_Created = new List<Datum>();
        private readonly List<Datum> m_Deleted = new List<Datum>();

        /// <summary>Whether the current document had been changed when this transaction started</summary>
        public readonly bool ChangedAtStart;
        /// <summary>True if the changes are not changes to the document (so it is not marked as changed)</summary>
        public bool DocumentNotChanged;
        /// <summary>True if this changes the size of the page</summary>
        public bool IsPageSizeChange;
        /// <summary>True for a transaction which counts as a screen of changes for the F10 undo</summary>
        public bool F10Screen;
        public bool Cancelled { get; private set; }

        public Transaction()
        {
            ChangedAtStart = Globals.Root?.CurrentDocument?.Changed ?? false;
        }

        public bool Empty => m_Edited.Count == 0 && m_Created.Count == 0 && m_Deleted.Count == 0;

        public IEnumerable<Datum> Edited => m_Edited.Keys;
        public IEnumerable<Datum> Created => m_Created;
        public IEnumerable<Datum> Deleted => m_Deleted;

        public bool Contains(Datum datum) => m_Edited.ContainsKey(datum) || m_Created.Contains(datum);

        /// <summary>Records the current state of the object, which is about to be changed (only the first call for each object counts)</summary>
        public void Edit(Datum datum)
        {
            if (datum == null || m_Edited.ContainsKey(datum) || m_Created.Contains(datum))
                return;
            m_Edited.Add(datum, CopyState(datum));
        }

        /// <summary>Records a new object</summary>
        public void Create(Datum datum)
        {
            if (datum != null && !m_Created.Contains(datum))
                m_Created.Add(datum);
        }

        /// <summary>Records an object which has been removed</summary>
        public void Delete(Datum datum)
        {
            if (datum == null)
                return;
            if (m_Created.Remove(datum))
                return;
            if (!m_Deleted.Contains(datum))
                m_Deleted.Add(datum);
        }

        /// <summary>True when objects may be created and removed again within this transaction (as when a PDF fragment is split)</summary>
        public bool ExpectObjectCreatedAndDestroyed;

        private static Datum CopyState(Datum datum)
        {
            Datum copy = datum.CreateInstance();
            copy.CopyFrom(datum, Datum.CopyDepth.Undo, null);
            return copy;
        }

        /// <summary>Swaps the states of the changed objects with the stored ones: the first call undoes the changes, the next redoes them</summary>
        public void Undo()
        {
            foreach (Datum datum in m_Edited.Keys.ToList())
            {
                Datum current = CopyState(datum);
                datum.CopyFrom(m_Edited[datum], Datum.CopyDepth.Undo, null);
                m_Edited[datum] = current;
                (datum as Shape)?.EditorModified();
            }
            foreach (Datum datum in m_Created)
                if (datum is Shape shape)
                    shape.Status = shape.Status == Shape.StatusValues.Deleted ? Shape.StatusValues.Complete : Shape.StatusValues.Deleted;
            foreach (Datum datum in m_Deleted)
                if (datum is Shape shape)
                    shape.Status = shape.Status == Shape.StatusValues.Deleted ? Shape.StatusValues.Complete : Shape.StatusValues.Deleted;
        }

        /// <summary>Abandons the changes, restoring the objects to their states at the start</summary>
        public void Cancel()
        {
            if (Cancelled)
                return;
            Undo();
            Cancelled = true;
        }

        /// <summary>The area to redraw to show the changes (covering the shapes before and after)</summary>
        public RectangleF RefreshBounds()
        {
            RectangleF result = RectangleF.Empty;
            void Include(RectangleF area)
            {
                if (!area.IsEmpty)
                    result = result.IsEmpty ? area : RectangleF.Union(result, area);
            }
            foreach (KeyValuePair<Datum, Datum> pair in m_Edited)
                if (pair.Key is Shape shape)
                {
                    Include(shape.RefreshBounds());
                    Include(((Shape)pair.Value).RefreshBounds());
                }
            foreach (Shape shape in m_Created.Concat(m_Deleted).OfType<Shape>())
                Include(shape.RefreshBounds());
            return result;
        }
    }
}
