using System.Collections.Generic;
using System.Linq;

namespace Splash
{
    public partial class Page
    {
        /// <summary>True if the pupil answers on this page of a worksheet by typing (set by the worksheet wizard)</summary>
        public bool TypedAnswers;

        private List<Shape> m_UserTextShapes;

        /// <summary>
        /// The shapes into which the user can type, in page order: those suitable for typed answers whose text is not protected
        /// </summary>
        public List<Shape> UserTextShapes
        {
            get
            {
                if (m_UserTextShapes == null)
                {
                    List<Shape> all = new List<Shape>();
                    foreach (Shape shape in m_Shapes)
                        shape.AddToFlatList(all, Shape.FlatListPurpose.ExposedShapes);
                    m_UserTextShapes = all.Where(shape => shape.SuitableForTypedAnswer && (shape.Protect & Shape.ProtectOptions.Text) == 0).ToList();
                }
                return m_UserTextShapes;
            }
        }

        /// <summary>Forgets the list of shapes into which the user can type (after the shapes or their protection change)</summary>
        public void DecacheUserTextShapes()
        {
            m_UserTextShapes = null;
        }
    }
}
