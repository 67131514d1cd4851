/*
 * Replaces colours by colour, matching only on the RGB bits and keeping the alpha of whatever
 * colour is looked up. Entries are stored as 24-bit RGB integers in both key and value, so alpha
 * never takes part in a match. A child map can be merged with a parent map, with the child's own
 * entries taking priority.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Splash.PDF.Graphics;

// ReSharper disable once CheckNamespace
namespace Splash.PDF
{
    public class ColourMap
    {
        private readonly Dictionary<int, int> Map;
        private const int RGBBITS = 0xffffff;

        public ColourMap()
        {
            Map = new Dictionary<int, int>();
        }

        /// <summary>
        /// Copies the given dictionary, so later changes to either map don't affect the other.
        /// </summary>
        public ColourMap(Dictionary<int, int> copyDictionary)
        {
            Map = new Dictionary<int, int>(copyDictionary);
        }

        public Color this[Color source]
        {
            get
            {
                // A source with no entry is returned unchanged, alpha included.
                int args = source.ToArgb() & RGBBITS;
                if (!Map.ContainsKey(args))
                    return source;

                args = Map[args];
                // The mapped RGB is unpacked byte by byte and the source alpha is kept: source
                // (128, 255, 0, 0) mapped to blue 0x0000FF gives (128, 0, 0, 255).
                return Color.FromArgb(source.A, (args >> 16) & 0xff, (args >> 8) & 0xff, args & 0xff);
            }
            set
            {
                // Same behaviour as Set: any alpha in either colour is dropped before storing.
                Map[source.ToArgb() & RGBBITS] = value.ToArgb() & RGBBITS;
            }
        }

        public bool IsEmpty => !Map.Any();

        public bool HasMappingFor(Color source)
        {
            return Map.ContainsKey(source.ToArgb() & RGBBITS);
        }

        public void Set(Color source, Color output)
        {
            Map[source.ToArgb() & RGBBITS] = output.ToArgb() & RGBBITS;
        }

        public void RemoveMapping(Color source)
        {
            int args = source.ToArgb() & RGBBITS;
            if (Map.ContainsKey(args))
                Map.Remove(args);
        }

        public ColourMap Clone()
        {
            return new ColourMap(Map);
        }

        /// <summary>
        /// Changes childMap in place and returns it. Parent entries are added only where the child
        /// has no entry for that colour. If the parent is null or empty, the child is returned as
        /// is, even if it is null. If only the child is null, a copy of the parent is returned, so
        /// the parent is never shared.
        /// </summary>
        public static ColourMap MergeParentMap(ColourMap childMap, ColourMap parentMap)
        {
            if (parentMap?.IsEmpty ?? true)
                return childMap ?? parentMap;
            if (childMap == null)
                return parentMap.Clone();
            foreach (KeyValuePair<int, int> kvp in parentMap.Map)
            {
                if (!childMap.Map.ContainsKey(kvp.Key))
                    childMap.Map.Add(kvp.Key, kvp.Value);
            }
            return childMap;
        }
    }
}
