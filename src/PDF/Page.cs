/*
 * Models optional content and pages. Each OptionalContentGroup holds a Visible flag, which
 * OptionalContentConfiguration.ApplyState sets from BaseState, the ON and OFF lists, and View
 * auto-state usage. OptionalContentMembershipDictionary computes its own visibility from its
 * groups' flags using the policy in P. Page lazily caches its crop or media box, the rotated box,
 * the concatenated content bytes and its inherited resources.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Splash.PDF
{
    class OptionalContentGroup : PDFDictionary, IOptionalContent
    {
        public string Name { get; }

        /// <summary>
        /// Starts visible, and only ApplyState and ApplyUsage change it.
        /// </summary>
        public bool Visible { get; set; } = true;

        public OptionalContentGroup(Reader source, Dictionary<string, Element> contents) : base(source, contents)
        {
            Name = contents["Name"].ToString();
        }

        /// <summary>
        /// Acts only when categories include View and the group's Usage has a View entry whose
        /// ViewState is OFF. It can hide a group but never shows one.
        /// </summary>
        public void ApplyUsage(string[] categories)
        {
            if (!ContainsKey("Usage"))
                return;
            if (!categories.Contains("View"))
                return;

            PDFDictionary usageDictionary = (PDFDictionary)this["Usage"];
            if (usageDictionary.ContainsKey("View"))
            {
                PDFDictionary d = (PDFDictionary)usageDictionary["View"];
                if (d.GetSafeString("ViewState") == "OFF")
                    this.Visible = false;
            }
        }

        string[] m_Intents;
        public string[] Intents
        {
            get
            {
                // Computed on first read and cached; without an Intent entry the group counts as
                // View only.
                if (m_Intents == null)
                {
                    if (this.Contents.ContainsKey("Intent"))
                        m_Intents = this.Contents["Intent"].Actualise().IterateAsArray().Select((Element I) => { return I.Actualise().ToString(); }).ToArray();
                    else m_Intents = new[] { "View" };
                }
                return m_Intents;
            }
        }
    }

    class OptionalContentMembershipDictionary : PDFDictionary, IOptionalContent
    {
        public OptionalContentMembershipDictionary(Reader source, Dictionary<string, Element> contents) : base(source, contents)
        {
            if (ContainsKey("VE"))
                Globals.NonFatalOperationalError("OptionalContentMembershipDictionary - visibility expression not supported", true);
        }

        OptionalContentGroup[] m_Groups;
        string m_Mode;

        /// <summary>
        /// Runs on the first Visible read. Null entries are dropped, and each remaining dictionary
        /// is cast to OptionalContentGroup, which throws for any other type. P defaults to AnyOn.
        /// </summary>
        private void SetFields()
        {
            if (ContainsKey("OCGs"))
                m_Groups = Contents["OCGs"].IterateAsArrayActualise().Cast<PDFDictionary>().Where((PDFDictionary ocg) => { return ocg != null; }).Select((PDFDictionary ocg) => { return (OptionalContentGroup)ocg; }).ToArray();
            else
                m_Groups = new OptionalContentGroup[0];
            m_Mode = Contents.TryGetValueEx("P")?.ToString() ?? "AnyOn";
            // With no groups, AllOff is evaluated over an empty set, so All returns true and the
            // membership counts as visible.
            if (!m_Groups.Any())
                m_Mode = "AllOff";
        }

        public bool Visible
        {
            get
            {
                if (m_Groups == null)
                    SetFields();
                switch (m_Mode)
                {
                    case "AnyOn":
                        return m_Groups.Any((OptionalContentGroup g) => { return g.Visible; });
                    case "AnyOff":
                        return m_Groups.Any((OptionalContentGroup g) => { return !g.Visible; });
                    case "AllOn":
                        return m_Groups.All((OptionalContentGroup g) => { return g.Visible; });
                    case "AllOff":
                        return m_Groups.All((OptionalContentGroup g) => { return !g.Visible; });
                    default:
                        // Any other policy name is treated like AllOn.
                        return m_Groups.All((OptionalContentGroup g) => { return g.Visible; });
                }
            }
        }
    }

    class OptionalContentConfiguration : PDFDictionary
    {
        public OptionalContentConfiguration(Reader source, Dictionary<string, Element> contents) : base(source, contents)
        { }

        /// <summary>
        /// Steps run in order: BaseState, ON, OFF, then View auto states, so a group listed in both
        /// ON and OFF ends hidden. An unrecognised BaseState leaves the flags as they were.
        /// </summary>
        public void ApplyState(OptionalContentGroup[] ocgs)
        {
            if (ContainsKey("BaseState"))
            {
                string baseStateName = ((PDFName)this["BaseState"]).Content;
                switch (baseStateName)
                {
                    case "Unchanged":
                        break;
                    case "ON":
                        foreach (var ocg in ocgs)
                            ocg.Visible = true;
                        break;
                    case "OFF":
                        foreach (var ocg in ocgs)
                            ocg.Visible = false;
                        break;
                }
            }

            if (ContainsKey("ON"))
                foreach (OptionalContentGroup ocg in this["ON"].IterateAsArrayActualise())
                    ocg.Visible = true;
            if (ContainsKey("OFF"))
                foreach (OptionalContentGroup ocg in this["OFF"].IterateAsArrayActualise())
                    ocg.Visible = false;
            if (ContainsKey("AS")) // Auto states
            {
                // Any exception while applying auto states is swallowed; a warning is reported
                // only in debug mode.
                try
                {
                    foreach (PDFDictionary category in this["AS"].IterateAsArrayActualise())
                    {
                        // Only entries whose Event is View are applied; others are skipped.
                        if (category.GetSafeString("Event") != "View")
                            continue;
                        string[] parametersForAction = category.GetArray("Category").Select(e => e.ToString()).ToArray();
                        foreach (OptionalContentGroup ocg in category["OCGs"].IterateAsArrayActualise())
                            ocg.ApplyUsage(parametersForAction);
                    }
                }
                catch (System.Exception)
                {
                    if (Globals.Root.IsDebug)
                        Globals.NonFatalOperationalError("OptionalContentConfiguration - AS not supported", true);
                }
            }
        }
    }

    public class Page : PageNode, Graphics.IGraphicsStreamContainer
    {
        byte[] m_Bytes;
        ResourceDictionary m_ResourceDictionary;
        RectangleF m_BoundingBox;
        RectangleF m_BoundingWithRotate;

        public Page(Reader source, Dictionary<string, Element> contents) : base(source, contents)
        { }

        public override void Initialise()
        { }

        public override void AddToList(List<Page> list)
        {
            list.Add(this);
        }

        public RectangleF BoundingBox
        {
            [DebuggerStepThrough]
            get
            {
                // An empty rectangle means not computed yet, so a box that really is empty is
                // recomputed on every read. CropBox is preferred over MediaBox, and either may be
                // inherited.
                if (m_BoundingBox.IsEmpty)
                {
                    PDFArray box = (PDFArray)(GetInheritedField("CropBox") ?? GetInheritedField("MediaBox"));
                    m_BoundingBox = box.ToRectangle();
                }
                return m_BoundingBox;
            }
        }

        public RectangleF BoundingBoxWithRotate
        {
            [DebuggerStepThrough]
            get
            {
                if (m_BoundingWithRotate.IsEmpty)
                {
                    // Rotations of 90 and 270 swap width and height, 180 keeps the size, and both
                    // move the origin to 0,0. Any other value leaves BoundingBox unchanged.
                    m_BoundingWithRotate = BoundingBox;
                    if (ContainsKey("Rotate"))
                    {
                        switch (GetInteger("Rotate", int.MinValue))
                        {
                            case 90:
                            case 270:
                                m_BoundingWithRotate = new RectangleF(0, 0, m_BoundingWithRotate.Height, m_BoundingWithRotate.Width);
                                break;
                            case 180:
                                m_BoundingWithRotate = new RectangleF(0, 0, m_BoundingWithRotate.Width, m_BoundingWithRotate.Height);
                                break;
                        }
                    }
                }
                return m_BoundingWithRotate;
            }
        }

        /// <summary>
        /// Builds a rotation plus the shift that moves the rotated page back into positive
        /// coordinates. useInverse swaps 90 and 270, since 180 is its own inverse. Values other
        /// than 90, 180 and 270 return the identity matrix.
        /// </summary>
        public Matrix GetRotationMatrix(bool useInverse = false)
        {
            Matrix matrix = new Matrix();
            if (!ContainsKey("Rotate"))
                return matrix;
            int rotate = GetInteger("Rotate", int.MinValue);
            if (useInverse && (rotate == 90 || rotate == 270))
                rotate = 360 - rotate;
            switch (rotate)
            {
                case 90:
                    matrix.Rotate(90);
                    matrix.Translate(-BoundingBox.Height, 0);
                    break;
                case 180:
                    matrix.Rotate(180);
                    matrix.Translate(-BoundingBox.Width, -BoundingBox.Height);
                    break;
                case 270:
                    matrix.Rotate(270);
                    matrix.Translate(0, -BoundingBox.Width);
                    break;
            }
            return matrix;
        }

        public byte[] GetByteContents()
        {
            if (m_Bytes == null)
            {
                // A single stream is used directly; otherwise Contents is treated as an array of
                // streams.
                if (Contents["Contents"].Actualise() is PDFStream single)
                    m_Bytes = single.GetByteContents();
                else
                {
                    List<byte[]> parts = new List<byte[]>();
                    foreach (PDFStream stream in GetArray("Contents").Select((Element s) => s.Actualise()))
                        parts.Add(stream.GetByteContents());
                    // Each part is followed by CR LF, so parts of 100 and 50 bytes give 154 bytes
                    // in all.
                    m_Bytes = new byte[parts.Sum((byte[] p) => p.Length) + 2 * parts.Count];
                    int position = 0;
                    foreach (byte[] part in parts)
                    {
                        part.CopyTo(m_Bytes, position);
                        position += part.Length;
                        // Separate the streams with CR LF
                        m_Bytes[position] = 13;
                        m_Bytes[position + 1] = 10;
                        position += 2;
                    }
                }
            }
            return m_Bytes;
        }

        public ResourceDictionary Resources
        {
            // Resolved through inherited page-tree fields on first access and cached afterwards.
            [DebuggerStepThrough]
            get { return m_ResourceDictionary ?? (m_ResourceDictionary = this.ActualiseInheritedField<ResourceDictionary>("Resources", "ResourceDictionary")); }
        }
    }
}
