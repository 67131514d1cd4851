using System.Collections.Generic;

namespace Splash
{
    public abstract partial class Shape
    {
        /// <summary>The shapes with all of those contained within them (see AddToFlatList)</summary>
        public static List<Shape> FlattenList(List<Shape> shapes, FlatListPurpose purpose)
        {
            List<Shape> list = new List<Shape>();
            foreach (Shape shape in shapes)
                shape.AddToFlatList(list, purpose);
            return list;
        }
    }
}
