// Stand-in for the FairyGUI library: UI packages (this stand-in's own XML format), strings, the object pool, utilities.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using FairyGUI.Utils;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A package file is a &lt;package name id&gt; element whose children are its items (see the design notes).</summary>
    public class UIPackage
    {
        static List<UIPackage> _packages = new List<UIPackage>();
        static Dictionary<string, string> _strings = new Dictionary<string, string>();

        List<XElement> _items = new List<XElement>();

        public string id { get; private set; }
        public string name { get; private set; }

        /// <summary>Parses the TextAsset at path; a package already added by the same name is returned instead.</summary>
        public static UIPackage AddPackage(string path)
        {
            Stage.Ensure();
            TextAsset asset = Resources.Load<TextAsset>(path);
            if (asset == null)
            {
                throw new Exception("UIPackage: no package at " + path);
            }
            XElement root = new XML(asset.text).root;
            UIPackage package = _packages.Find(p => p.name == Attr(root, "name"));
            if (package == null)
            {
                package = new UIPackage { name = Attr(root, "name"), id = Attr(root, "id") };
                package._items.AddRange(root.Elements());
                _packages.Add(package);
            }
            return package;
        }

        public static void RemoveAllPackages()
        {
            // Only forgets the packages; FairyGUI's RemoveAllPackages also disposes each package
            // and unloads its assets.
            _packages.Clear();
        }

        /// <summary>Objects created afterwards take these texts; the source stays set across RemoveAllPackages.</summary>
        public static void SetStringsSource(XML source)
        {
            _strings = new Dictionary<string, string>();
            foreach (XElement element in source.root.Elements("string"))
            {
                _strings[Attr(element, "name")] = element.Value;
            }
        }

        internal static void Reset()
        {
            _packages.Clear();
            _strings = new Dictionary<string, string>();
        }

        public static GObject CreateObject(string pkgName, string resName)
        {
            UIPackage package = _packages.Find(p => p.name == pkgName);
            return package == null ? null : package.Create(package._items.Find(e => Attr(e, "name") == resName));
        }

        /// <summary>url is "ui://" + package id + item id; null when either is missing.</summary>
        public static GObject CreateObjectFromURL(string url)
        {
            foreach (UIPackage package in _packages)
            {
                string prefix = "ui://" + package.id;
                if (url != null && url.StartsWith(prefix, StringComparison.Ordinal))
                {
                    GObject obj = package.Create(package._items.Find(e => prefix + Attr(e, "id") == url));
                    if (obj != null)
                    {
                        return obj;
                    }
                }
            }
            return null;
        }

        GObject Create(XElement item)
        {
            if (item == null)
            {
                return null;
            }
            GObject obj = Build(item, null);
            obj.resourceURL = "ui://" + id + Attr(item, "id");
            return obj;
        }

        // topName: the top-level item's name (null for the item itself), the first part of a strings key.
        GObject Build(XElement element, string topName)
        {
            GObject obj;
            switch (element.Name.LocalName)
            {
                case "component": obj = new GComponent(); break;
                case "button": obj = new GButton(); break;
                case "image": obj = new GImage(); break;
                case "graph": obj = new GGraph(); break;
                case "text": obj = new GTextField(); break;
                case "input": obj = new GTextInput(); break;
                case "loader": obj = new GLoader(); break;
                default: throw new FormatException("UIPackage " + name + ": unknown element <" + element.Name.LocalName + ">");
            }
            obj.name = Attr(element, "name") ?? "";
            string value;
            if ((value = Attr(element, "xy")) != null)
            {
                obj.xy = ParsePair(value);
            }
            if ((value = Attr(element, "size")) != null)
            {
                obj.size = ParsePair(value);
            }
            obj.text = Attr(element, "text");
            obj.icon = Attr(element, "icon");
            obj.visible = Attr(element, "visible") != "false";
            if ((value = Attr(element, "color")) != null && obj is GGraph)
            {
                ((GGraph)obj).color = ToolSet.ConvertFromHtmlColor(value);
            }
            if (topName != null && _strings.TryGetValue(topName + "." + obj.name, out value))
            {
                obj.text = value;
            }
            GComponent com = obj as GComponent;
            foreach (XElement child in com == null ? new XElement[0] : element.Elements())
            {
                string childName = Attr(child, "name");
                if (child.Name.LocalName == "controller")
                {
                    com.Controllers.Add(new Controller(childName, int.Parse(Attr(child, "pages") ?? "0", CultureInfo.InvariantCulture)));
                }
                else if (child.Name.LocalName == "transition")
                {
                    com.transitions.Add(new Transition(com, childName, float.Parse(Attr(child, "duration") ?? "0", CultureInfo.InvariantCulture)));
                }
                else
                {
                    com.AddChild(Build(child, topName ?? obj.name));
                }
            }
            return obj;
        }

        static string Attr(XElement element, string attrName)
        {
            XAttribute attr = element.Attribute(attrName);
            return attr == null ? null : attr.Value;
        }

        static Vector2 ParsePair(string value)
        {
            string[] parts = value.Split(',');
            return new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }

    /// <summary>Keeps returned objects by resourceURL for reuse.</summary>
    public class GObjectPool
    {
        Transform _manager;
        Dictionary<string, Queue<GObject>> _pool = new Dictionary<string, Queue<GObject>>();

        public GObjectPool(Transform manager)
        {
            // The manager is only stored and never used; FairyGUI's pool moves each returned
            // object's display object under this transform.
            _manager = manager;
        }

        public GObject GetObject(string url)
        {
            Queue<GObject> queue;
            return _pool.TryGetValue(url, out queue) && queue.Count > 0 ? queue.Dequeue() : UIPackage.CreateObjectFromURL(url);
        }

        public void ReturnObject(GObject obj)
        {
            Queue<GObject> queue;
            if (!_pool.TryGetValue(obj.resourceURL, out queue))
            {
                _pool[obj.resourceURL] = queue = new Queue<GObject>();
            }
            if (!queue.Contains(obj))
            {
                queue.Enqueue(obj);
            }
        }

        public void Clear()
        {
            foreach (Queue<GObject> queue in _pool.Values)
            {
                foreach (GObject obj in queue)
                {
                    obj.Dispose();
                }
            }
            _pool.Clear();
        }
    }
}

namespace FairyGUI.Utils
{
    public class XML
    {
        public XML(string text)
        {
            root = XDocument.Parse(text).Root;
        }

        public XElement root { get; private set; }
    }

    public static class ToolSet
    {
        /// <summary>"#rrggbb" to a Color with components 0..1.</summary>
        public static Color ConvertFromHtmlColor(string str)
        {
            // Only six hex digits are accepted, and any other length throws; FairyGUI's version
            // also reads the "#aarrggbb" form with alpha and does not throw on malformed input.
            string hex = str.TrimStart('#');
            if (hex.Length != 6)
            {
                throw new FormatException("Bad colour " + str);
            }
            return new Color(Convert.ToInt32(hex.Substring(0, 2), 16) / 255f, Convert.ToInt32(hex.Substring(2, 2), 16) / 255f,
                Convert.ToInt32(hex.Substring(4, 2), 16) / 255f);
        }
    }
}
