using System;
using System.Collections.Generic;
using System.Linq;

namespace Splash
{
    public partial class AppliedConfig
    {
        #region Palette shapes
        /// <summary>
        /// The shapes stored in the palettes by the settings (each once, the first config's version).  The tool which creates
        /// one is its index here combined with Shape.Shapes._PaletteShape
        /// </summary>
        public List<Config.PaletteShape> PaletteShapes()
        {
            List<Config.PaletteShape> list = new List<Config.PaletteShape>();
            foreach (Config config in m_Configs)
                foreach (Config.PaletteShape shape in config.PaletteShapes)
                    if (list.All(existing => !existing.ID.Equals(shape.ID)))
                        list.Add(shape);
            return list;
        }

        /// <summary>The palette shape with the ID; null if none</summary>
        public Config.PaletteShape FindPaletteShape(Guid id) => PaletteShapes().FirstOrDefault(shape => shape.ID.Equals(id));

        /// <summary>The index of the palette shape with the ID in PaletteShapes() (-1 if none)</summary>
        public Shape.Shapes PaletteShapeIndex(Guid id) => (Shape.Shapes)PaletteShapes().FindIndex(shape => shape.ID.Equals(id));

        /// <summary>The palette shape which the tool creates; null if the tool is not a palette shape</summary>
        public Config.PaletteShape GetPaletteShape(Shape.Shapes tool)
        {
            List<Config.PaletteShape> list = PaletteShapes();
            int index = tool - Shape.Shapes._PaletteShape;
            return index >= 0 && index < list.Count ? list[index] : null;
        }
        #endregion

        #region Palettes and folders
        /// <summary>The palettes which can be shown for the purpose</summary>
        public IEnumerable<Palette> AvailablePalettesForPurpose(PalettePurpose purpose) => Palette.List.Values.Where(palette => palette.PalettePurpose.Equals(purpose));

        /// <summary>
        /// The enabled tools (including palette shapes) which the settings put in the folder.  Guid.Empty is the general
        /// folder, which has every tool not in one of the folders given
        /// </summary>
        public List<Shape.Shapes> ToolsInFolder(Guid folderID, List<Config.ShapeFolder> folders)
        {
            bool InFolder(string key)
            {
                Guid.TryParse(ReadString(key) ?? "", out Guid id);
                if (folderID.Equals(Guid.Empty))
                    return folders.All(folder => !folder.ID.Equals(id));
                return id.Equals(folderID);
            }

            List<Shape.Shapes> tools = Shape.AvailableTools.Where(shape => ShapeEnabled(shape) && InFolder(Config.ShapeFolderKey(shape))).ToList();
            List<Config.PaletteShape> paletteShapes = PaletteShapes();
            for (int index = 0; index < paletteShapes.Count; index++)
                if (ReadBoolean(Config.PaletteShapeEnableKey(paletteShapes[index]), true) && InFolder(Config.PaletteShapeFolderKey(paletteShapes[index])))
                    tools.Add((Shape.Shapes)index | Shape.Shapes._PaletteShape);
            return tools;
        }
        #endregion
    }
}
