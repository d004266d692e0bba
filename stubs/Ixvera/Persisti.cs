// Stands in for the controller's persistence service (Ixvera.IFace.Persisti): a resource tree kept
// in an XML file, RR_PERSIST_FILE when set, else persist.xml beside the program (seeded from
// stubs/persist.xml). Changes to persistent resources are written back to the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Ixvera.IFace.Persisti
{
    public enum BackupType
    {
        Persistent,
        Volatile
    }

    public enum AccessType
    {
        ReadOnly,
        ReadWrite
    }

    public class ResourceProperties
    {
        public BackupType Backup { get; set; }
        public bool Temporary { get; set; }
        public AccessType Access { get; set; }
    }

    public class AttributeItem
    {
        public int Id { get; set; }
        public object Value { get; set; }
    }

    public interface IResource
    {
        int GetIntAttribute(int id);
        string GetStringAttribute(int id);
        List<IResource> GetAllChildResources();
        void RemoveAllChildResources();
        IResource CreateChildResource(int type, ResourceProperties properties, ref bool success);
        void CreateAttribute(AttributeItem item);
        void AddChildResource(IResource child);
    }

    public interface IServerSession
    {
        IResource GetResourceByPath(string path, out bool success);
        void UnregisterClient();
    }

    public interface IPersist
    {
        IServerSession RegisterClient(string clientName);
    }

    public static class PersistConnector
    {
        public static IPersist Connect() => new Store(Environment.GetEnvironmentVariable("RR_PERSIST_FILE")
            ?? Path.Combine(AppContext.BaseDirectory, "persist.xml"));

        private class Store : IPersist, IServerSession
        {
            private readonly string _file;
            private readonly XElement _root;

            public Store(string file)
            {
                _file = file;
                _root = XDocument.Load(file).Root;
            }

            public IServerSession RegisterClient(string clientName) => this;

            public void UnregisterClient()
            {
            }

            public IResource GetResourceByPath(string path, out bool success)
            {
                var element = _root;
                foreach (var name in path.Split('/'))
                {
                    element = element?.Elements("resource").FirstOrDefault(e => (string)e.Attribute("name") == name);
                }
                success = element != null;
                return element == null ? null : new Resource(this, element);
            }

            public void Save()
            {
                lock (this)
                {
                    _root.Document.Save(_file);
                }
            }
        }

        private class Resource : IResource
        {
            private readonly Store _store;

            public Resource(Store store, XElement element)
            {
                _store = store;
                Element = element;
            }

            public XElement Element { get; }

            private bool Persistent => (string)Element.Attribute("backup") == BackupType.Persistent.ToString() && Element.Document != null;

            private string Attribute(int id) => Element.Elements("attribute").FirstOrDefault(a => (int)a.Attribute("id") == id)?.Value;

            public int GetIntAttribute(int id) => int.Parse(Attribute(id));

            public string GetStringAttribute(int id) => Attribute(id);

            public List<IResource> GetAllChildResources() => Element.Elements("resource").Select(e => (IResource)new Resource(_store, e)).ToList();

            public void RemoveAllChildResources()
            {
                Element.Elements("resource").Remove();
                Changed();
            }

            public IResource CreateChildResource(int type, ResourceProperties properties, ref bool success)
            {
                success = true;
                return new Resource(_store, new XElement("resource", new XAttribute("type", type),
                    new XAttribute("backup", properties.Backup), new XAttribute("access", properties.Access)));
            }

            public void CreateAttribute(AttributeItem item)
            {
                Element.Add(new XElement("attribute", new XAttribute("id", item.Id), Convert.ToString(item.Value)));
                Changed();
            }

            public void AddChildResource(IResource child)
            {
                Element.Add(((Resource)child).Element);
                Changed();
            }

            private void Changed()
            {
                if (Persistent)
                {
                    _store.Save();
                }
            }
        }
    }
}
