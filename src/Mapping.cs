/*
 * Records, while items are copied, which new object each original GUID should now point to, so
 * copied items can redirect their references. Entries are added through Add or AddUnchangedObject
 * and read through the indexer. The shared Ignore instance discards every addition, so its lookups
 * always find nothing.
 */
using System;
using System.Collections.Generic;
namespace Splash
{
	/// <summary>
	/// Provides mappings between shapes, objects, markers, pages, etc. that are being
	/// copied. For example, shapes and markers stored within a copied template may
	/// need to refer to the new copy of that template, and similarly for pages
	/// and expressions.
	///
	/// Mappings are stored as Guid (Old from which something is being copied)
	/// to object (New object to which things should refer). A newly created
	/// mapping may have a null for New.
	/// </summary>
	public class Mapping
	{
		/// <summary>
		/// Create a new mapping
		/// </summary>
		public Mapping()
		{
		}

		private readonly Dictionary<Guid,Datum> List = new Dictionary<Guid,Datum>();
		public bool Ignored { get; private set; } = false;
		public static Mapping Ignore = new Mapping() { Ignored = true };

		/// <summary>
		/// Add a new mapping
		/// </summary>
		/// <param name="old">GUID of original object</param>
		/// <param name="add">New object to which things should refer. Null means that the objec is new</param>
		public void Add(Guid old, Datum add)
		{
			if (Ignored)
				return;
			// Dictionary.Add throws on a GUID already present, unlike AddUnchangedObject.
			List.Add(old, add);
		}

		/// <summary>
		/// Add a mapping from a non-moved object to itself.
		/// </summary>
		/// <param name="obj"></param>
		public void AddUnchangedObject(Datum obj)
		{
			if (Ignored)
				return;
			// An existing entry for this ID, such as one pointing to a copy, is kept rather than
			// replaced.
			if (!List.ContainsKey(obj.ID))
				List.Add(obj.ID, obj);
		}

		public bool ContainsKey(Guid ID)
		{
			return List.ContainsKey(ID);
		}

		public Datum this[Guid old]
		{
			get
			{
				// An unknown GUID gives null, the same as an entry added with a null New;
				// ContainsKey tells the two apart.
				if (!List.ContainsKey(old))
					return null;
				return List[old];
			}
		}
	}

} // namespace Splash
