// Stand-in for Google's GData .NET client library (namespace Google.GData.Client), which no
// registry serves; the GData calendar service it spoke to is gone. Only the members that
// 004_CalGoogleTordeNex calls are here. Entries are kept as Atom entry files in a local store
// (see CalendarService), one file per entry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Google.GData.Client
{
    /// <summary>
    /// An extension element of an entry (gd:where, gd:when, gd:extendedProperty ...).
    /// </summary>
    public interface IExtensionElementFactory
    {
        /// <summary>The element as it is stored in the entry file.</summary>
        XElement ToXml();
    }

    /// <summary>atom:title</summary>
    public class AtomTextConstruct
    {
        public string Text { get; set; } = string.Empty;
    }

    /// <summary>atom:content</summary>
    public class AtomContent
    {
        public string Content { get; set; } = string.Empty;
    }

    /// <summary>
    /// An Atom entry; once inserted or read back by a query it knows its file in the store, and
    /// Update and Delete act on that file.
    /// </summary>
    public class AtomEntry
    {
        internal static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        internal static readonly XNamespace GData = "http://schemas.google.com/g/2005";

        internal string StoreFile;
        internal string Id = Guid.NewGuid().ToString("N");
        internal DateTime Published = DateTime.UtcNow;

        public AtomTextConstruct Title { get; } = new AtomTextConstruct();

        public AtomContent Content { get; } = new AtomContent();

        public List<IExtensionElementFactory> ExtensionElements { get; } = new List<IExtensionElementFactory>();

        /// <summary>Rewrites the stored entry with the entry's current values.</summary>
        public void Update()
        {
            if (StoreFile == null || !File.Exists(StoreFile))
            {
                throw new InvalidOperationException("The entry is not in the calendar: insert it first.");
            }
            Save(StoreFile);
        }

        /// <summary>Removes the entry from the store.</summary>
        public void Delete()
        {
            if (StoreFile == null || !File.Exists(StoreFile))
            {
                throw new InvalidOperationException("The entry is not in the calendar.");
            }
            File.Delete(StoreFile);
            StoreFile = null;
        }

        internal void Save(string file)
        {
            var entry = new XElement(Atom + "entry",
                new XAttribute(XNamespace.Xmlns + "gd", GData.NamespaceName),
                new XElement(Atom + "id", Id),
                new XElement(Atom + "published", Published.ToString("o")),
                new XElement(Atom + "updated", DateTime.UtcNow.ToString("o")),
                new XElement(Atom + "title", new XAttribute("type", "text"), Title.Text),
                new XElement(Atom + "content", new XAttribute("type", "text"), Content.Content));
            foreach (IExtensionElementFactory element in Elements())
            {
                entry.Add(element.ToXml());
            }
            new XDocument(entry).Save(file);
            StoreFile = file;
        }

        internal virtual IEnumerable<IExtensionElementFactory> Elements()
        {
            return ExtensionElements;
        }

        internal virtual void Read(XElement entry, string file)
        {
            StoreFile = file;
            Id = (string)entry.Element(Atom + "id") ?? Path.GetFileNameWithoutExtension(file);
            Published = (DateTime?)entry.Element(Atom + "published") ?? File.GetCreationTimeUtc(file);
            Title.Text = (string)entry.Element(Atom + "title") ?? string.Empty;
            Content.Content = (string)entry.Element(Atom + "content") ?? string.Empty;
        }
    }
}
