/*
 * Looks up a named resource in two steps: the lookup type picks a category sub-dictionary, which
 * is then indexed by the resource name.
 */
using System.Collections.Generic;

namespace Splash.PDF
{
    public class ResourceDictionary : PDFDictionary
    {
        public enum LookupTypes
        {
            ExtGState,
            ColorSpace,
            Pattern,
            Shading,
            XObject,
            Font,
            Properties,
        }
        public ResourceDictionary(Reader source, Dictionary<string, Element> contents)
            : base(source, contents)
        {

        }

        public Element LookUpResourceName(LookupTypes type, string resourceName)
        {
            // The enum member's name is the key, so LookupTypes.XObject reads "XObject" and
            // renaming a member changes the key it finds.
            string keyName = type.ToString();
            // A missing category gives null rather than an exception.
            if (!ContainsKey(keyName))
                return null;

            PDFDictionary res = (PDFDictionary)Contents[keyName].Actualise();
            return res[resourceName];
        }

    }
}
