using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Splash
{
    /// <summary>
    /// An item of the start page which a user sees when choosing what to do: folders (pages of items), activities and files
    /// </summary>
    public abstract partial class StartItem
    {
        /// <summary>How the item is shown</summary>
        public enum Representations : byte
        {
            Default,
            Tile,
            /// <summary>A button which creates a new document from the item</summary>
            Button_New
        }

        /// <summary>The kind of item, as stored; 0 is written for no item</summary>
        public enum Types : byte
        {
            None = 0,
            Root,
            CustomFolder,
            Activity,
            UserFile,
            ResourceFolder,
            Resource
        }

        protected string m_Text = "";
        public Representations Representation;
        public StartPage Parent;

        protected StartItem(Representations representation, StartPage parent)
        {
            Representation = representation;
            Parent = parent;
        }

        protected StartItem(DataReader reader, StartPage parent)
        {
            Parent = parent;
            Representation = (Representations)reader.ReadByte();
        }

        public abstract Types Type { get; }

        public virtual string Text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        /// <summary>True for items which the program adds itself (rather than the user)</summary>
        public virtual bool Auto { get; set; }

        public virtual void Save(DataWriter writer)
        {
            writer.Write((byte)Type);
            writer.Write((byte)Representation);
        }

        /// <summary>Reads an item written by Save (null if none was written)</summary>
        public static StartItem ReadFrom(DataReader reader, StartPage parent)
        {
            Types type = (Types)reader.ReadByte();
            switch (type)
            {
                case Types.None:
                    return null;
                case Types.Root:
                    return new StartRoot(reader, parent);
                case Types.CustomFolder:
                    return new StartCustomFolder(reader, parent);
                case Types.Activity:
                    return new StartActivity(reader, parent);
                case Types.UserFile:
                    return new StartUserFile(reader, parent);
                case Types.ResourceFolder:
                    return new StartResourceFolder(reader, parent);
                case Types.Resource:
                    return new StartResource(reader, parent);
                default:
                    throw new InvalidDataException("Unknown start item type: " + type);
            }
        }

        public override string ToString() => Text;
    }

    public static class StartItemExtensions
    {
        /// <summary>The path of the item within the start page, the names of the pages separated by the directory separator</summary>
        public static string Path(this StartItem item)
        {
            if (item.Parent == null)
                return "";
            string parentPath = item.Parent.Path();
            return parentPath.Length == 0 ? item.Text : parentPath + System.IO.Path.DirectorySeparatorChar + item.Text;
        }
    }

    /// <summary>
    /// A page of the start page: a folder containing other items
    /// </summary>
    public abstract partial class StartPage : StartItem
    {
        public List<StartItem> Items = new List<StartItem>();

        protected StartPage(Representations representation, StartPage parent = null)
            : base(representation, parent)
        { }

        protected StartPage(DataReader reader, StartPage parent)
            : base(reader, parent)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                StartItem item = ReadFrom(reader, this);
                if (item != null)
                    Items.Add(item);
            }
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write(Items.Count);
            foreach (StartItem item in Items)
                item.Save(writer);
        }

        /// <summary>The text shown when this page is open</summary>
        public virtual string OpenText => Text;

        /// <summary>The image shown when this page is open (null if none)</summary>
        public virtual Image GetOpenImage() => null;

        /// <summary>Calls the function for each item within this, at any depth</summary>
        public void Iterate(Action<StartItem> function)
        {
            foreach (StartItem item in Items)
            {
                function(item);
                (item as StartPage)?.Iterate(function);
            }
        }
    }

    /// <summary>
    /// Starts one of the activities (see Activities)
    /// </summary>
    public class StartActivity : StartItem
    {
        public Guid ActivityID;

        public StartActivity(Guid activityID, StartPage parent)
            : base(Representations.Tile, parent)
        {
            ActivityID = activityID;
            Auto = true;
        }

        public StartActivity(DataReader reader, StartPage parent)
            : base(reader, parent)
        {
            ActivityID = reader.ReadGuid();
        }

        public override Types Type => Types.Activity;

        public override string Text
        {
            get { return Activities.GetActivityText(ActivityID); }
            set { }
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write(ActivityID);
        }
    }

    /// <summary>
    /// Opens a document file
    /// </summary>
    public partial class StartUserFile : StartItem
    {
        public string File;

        /// <param name="file">The file; if empty it is the file in the folder of the start page named by the text</param>
        public StartUserFile(string file, StartPage parent, string text)
            : base(Representations.Default, parent)
        {
            File = file;
            m_Text = text ?? System.IO.Path.GetFileNameWithoutExtension(file);
        }

        public StartUserFile(DataReader reader, StartPage parent)
            : base(reader, parent)
        {
            File = reader.ReadString();
            m_Text = reader.ReadString();
        }

        public override Types Type => Types.UserFile;

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write(File ?? "");
            writer.Write(m_Text ?? "");
        }
    }

    /// <summary>
    /// A folder of the resources supplied in packages, for one age (see the licence products)
    /// </summary>
    public partial class StartResourceFolder : StartPage
    {
        public readonly string ResourcePath;
        public readonly bool Editable;
        internal readonly LicenceBlock.Products Age;

        internal StartResourceFolder(string resourcePath, StartPage parent, bool editable, LicenceBlock.Products age)
            : base(Representations.Tile, parent)
        {
            ResourcePath = resourcePath;
            Editable = editable;
            Age = age;
            Auto = true;
        }

        public StartResourceFolder(DataReader reader, StartPage parent)
            : base(reader, parent)
        {
            ResourcePath = reader.ReadString();
            Editable = reader.ReadBoolean();
            Age = (LicenceBlock.Products)reader.ReadInt32();
        }

        public override Types Type => Types.ResourceFolder;

        public override string Text
        {
            get { return string.IsNullOrEmpty(ResourcePath) ? Strings.Item("Start_Resources") : System.IO.Path.GetFileName(ResourcePath); }
            set { }
        }

        public override void Save(DataWriter writer)
        {
            base.Save(writer);
            writer.Write(ResourcePath ?? "");
            writer.Write(Editable);
            writer.Write((int)Age);
        }
    }
}
