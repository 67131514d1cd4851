using System;
using System.Collections.Generic;
using System.Linq;
using Splash.PDF.Graphics;

namespace Splash.PDF
{
    /// <summary>
    /// Explicit representation of a PDF Catalog object
    /// </summary>
    public class Catalog : PDFDictionary
    {
        /// <summary>
        /// Construct from source info
        /// </summary>
        public Catalog(Reader source, Dictionary<string, Element> contents) : base(source, contents) { }

        /// <summary>
        /// Pages contained in this PDF file
        /// </summary>
        public PageNode Pages { get; private set; }

        /// <summary>
        /// Pages contained in this PDF file, in left to right order
        /// </summary>
        public List<Page> LinearPages;

        /// <summary>
        /// Numbering of pages
        /// </summary>
        public NumberTreeNode PageNumbering;

        /// <summary>
        /// Named name-lists
        /// </summary>
        public Dictionary<string, NameTree> NameTrees;

        /// <summary>
        /// Optional layers
        /// </summary>
        private OptionalContentConfiguration OCC;

        /// <summary>
        /// An object that should be initialised AFTER document level Optional Content initialisation is complete
        /// </summary>
        public override void Initialise()
        {
            Pages = (PageNode)Contents["Pages"].Actualise();
            Pages.Initialise();
            LinearPages = new List<Page>();
            Pages.AddToList(LinearPages);

            // Document level name list
            if (ContainsKey("Names"))
            {
                NameTrees = new Dictionary<string, NameTree>();
                foreach (var n in ((PDFDictionary)Contents["Names"].Actualise()).Contents)
                    NameTrees.Add(n.Key, new NameTree((PDFDictionary)n.Value.Actualise()));
            }

            //Document-level Page Numbering
            if (ContainsKey("PageLabels"))
                PageNumbering = Contents["PageLabels"].Actualise<NumberTreeNode>("NumberTreeNode");

            //Document level OCCs
            if (ContainsKey("OCProperties"))
            {
                var props = (PDFDictionary)Contents["OCProperties"].Actualise();
                if (props.ContainsKey("OCGs") && props.ContainsKey("D"))
                {
                    var ocgs = props.GetArray("OCGs").Select(ocg => ocg.Actualise() as OptionalContentGroup).ToArray();
                    OCC = props.ActualiseField<OptionalContentConfiguration>("D", "OptionalContentConfiguration");
                    OCC.ApplyState(ocgs);
                }
            }
        }

        /// <summary>
        /// Gets the page number for the given index (zero-based) from the page labels
        /// </summary>
        public string GetPageNumber(int index0)
        {
            try
            {
                if (PageNumbering != null)
                    return PageNumbering.GetPageNumber(index0);
            }
            catch (Exception ex)
            {
                PlatformUtilities.LogSubError(ex, false, false, false);
            }
            return (index0 + 1).ToString();
        }
    }

    /// <summary>
    /// A node in a number tree
    /// </summary>
    public class NumberTreeNode : PDFDictionary
    {
        /// <summary>
        /// Child nodes
        /// </summary>
        public readonly NumberTreeNode[] Kids;

        /// <summary>
        /// Keys of child fragments
        /// </summary>
        public readonly int[] NumsKeys;

        /// <summary>
        /// Constituent fragments
        /// </summary>
        public readonly PageLabel[] NumsValue;

        /// <summary>
        /// Lowest key included in this node
        /// </summary>
        public readonly int LimitLow;

        /// <summary>
        /// Highest key included in this node
        /// </summary>
        public readonly int LimitHigh;

        /// <summary>
        /// Construct from source info
        /// </summary>
        public NumberTreeNode(Reader source, Dictionary<string, Element> contents) : base(source, contents)
        {
            if (ContainsKey("Kids"))
                Kids = GetArray("Kids").Cast<Element>().Select(child => child.Actualise<NumberTreeNode>("NumberTreeNode")).ToArray();
            if (ContainsKey("Nums"))
            {
                var values = GetArray("Nums");
                var nums = values.Length / 2;
                NumsKeys = new int[nums];
                NumsValue = new PageLabel[nums];
                for (var i = 0; i < nums; i++)
                {
                    NumsKeys[i] = (int)(PDFInteger)values[i * 2].Actualise();
                    NumsValue[i] = values[i * 2 + 1].Actualise<PageLabel>("PageLabel");
                }
            }
            if (ContainsKey("Limits"))
            {
                var limits = GetArray("Limits");
                LimitLow = ((PDFInteger)limits[0]).Content;
                LimitHigh = ((PDFInteger)limits[1]).Content;
            }
        }

        /// <summary>
        /// Gets the name for a given page index
        /// </summary>
        public string GetPageNumber(int index0)
        {
            if (Kids != null)
            {
                var node = Kids.Where(K => K.LimitLow <= index0 && K.LimitHigh >= index0).FirstOrDefault();
                if (node == null)
                {
                    Globals.NonFatalOperationalError($"No node in PageLabels found for {index0}", true);
                    return (index0 + 1).ToString();
                }
                else return node.GetPageNumber(index0);
            }
            else
            {
                var i = NumsKeys.Length - 1;    //We're going to find the last fragment (they're sorted by key) with a key <= our index
                while (i > 0 && NumsKeys[i] > index0)
                    i--;
                return NumsValue[i].GetPageNumber(index0 - NumsKeys[i]);
            }
        }
    }

    /// <summary>
    /// A list can consist of name entries
    /// </summary>
    public class PageLabel : PDFDictionary
    {
        private readonly char Style;
        private readonly string Prefix;
        private readonly int StartValue;
        /// <summary>
        /// Construct from source info
        /// </summary>
        public PageLabel(Reader source, Dictionary<string, Element> contents) : base(source, contents)
        {
            Style = (GetSafeString("S") ?? "\0")[0];
            Prefix = GetSafeString("P") ?? "";
            StartValue = GetInteger("St", 1);
        }

        /// <summary>
        /// Gets the number for this index
        /// </summary>
        public string GetPageNumber(int index0)
        {
            var val = index0 + StartValue;
            switch (Style)
            {
                case 'D':
                    return Prefix + val.ToString();
                case 'R':
                    return Prefix + RomanNumerals.Convert.ToRomanNumerals(val);
                case 'r':
                    return Prefix + RomanNumerals.Convert.ToRomanNumerals(val).ToLowerInvariant();
                case 'A':
                    return Prefix + Utilities.GetAANumber(val);
                case 'a':
                    return Prefix + Utilities.GetAANumber(val).ToLowerInvariant();
                case '\0':
                    return Prefix;
                default:
                    Globals.NonFatalOperationalError($"Unexpected PDF page style: {Style}", false);
                    return val.ToString();
            }
        }
    }

    /// <summary>
    /// A node in the page table that doesn't himself contain pages
    /// </summary>
    public class PageNode : PDFDictionary
    {
        /// <summary>
        /// Child nodes
        /// </summary>
        public PageNode[] Children;

        /// <summary>
        /// Set while this node's subtree is being initialised
        /// </summary>
        private bool m_Initialising;

        /// <summary>
        /// Construct from source info
        /// </summary>
        public PageNode(Reader source, Dictionary<string, Element> contents) : base(source, contents) { }

        /// <summary>
        /// An object that should be initialised AFTER document level Optional Content initialisation is complete
        /// </summary>
        public override void Initialise()
        {
            if (m_Initialising)
                throw new FormatException("Page tree refers back to one of its own ancestors");
            m_Initialising = true;
            try
            {
                Children = ((PDFArray)Contents["Kids"]).Contents.Cast<Element>().Select(child => child.Actualise() as PageNode).ToArray();
                if (ContainsKey("Parent"))
                    Parent = (PageNode)Contents["Parent"].Actualise();
                foreach (var child in Children)
                    child.Initialise();
            }
            finally
            {
                m_Initialising = false;
            }
        }

        /// <summary>
        /// The parent of this node (or null)
        /// </summary>
        public PageNode Parent;

        /// <summary>
        /// Adds all linear (unnestedd) pages contained under this node to a list, left to right
        /// </summary>
        /// <param name="list">The list to add to</param>
        public virtual void AddToList(List<Page> list)
        {
            foreach (var child in Children)
                child.AddToList(list);
        }

        /// <summary>
        /// Gets a field, recursively getting that field from parents if this node doesn't name it
        /// </summary>
        public Element GetInheritedField(string key)
        {
            var field = Contents.TryGetValueEx(key);
            if (field == null)
                field = Parent?.GetInheritedField(key);
            return field;
        }

        /// <summary>
        /// Gets a field, recursively getting that field from parents if this node doesn't name it
        /// </summary>
        public T ActualiseInheritedField<T>(string key, string pdfTypeCode) where T : PDFDictionary
        {
            if (!Contents.ContainsKey(key))
                return Parent?.ActualiseInheritedField<T>(key, pdfTypeCode);
            return ActualiseField<T>(key, pdfTypeCode);
        }
    }

    /// <summary>
    /// Named list, arranged alphabetically
    /// </summary>
    public class NameTree
    {
        /// <summary>
        /// The root dictionary of the name tree
        /// </summary>
        public readonly PDFDictionary Root;

        /// <summary>
        /// Construct from source info
        /// </summary>
        public NameTree(PDFDictionary root) { Root = root; }
    }
}
