/*
 * Reads and writes XML documents with LINQ to XML. Static loaders take a file or a string, check
 * the root element's local name, and pass the root to an IQuickXML object or a QuickXMLReader
 * delegate. Static savers build a document with a given root, let an IQuickXML object or a
 * QuickXMLWriter delegate fill it, and write it to a file or a string. Instances made through
 * Reader or Writer supply per-field helpers that callbacks use to find child elements and
 * attributes and convert their text to and from numbers, booleans, GUIDs, dates, enums and
 * IEditable values. The only instance state is an optional default namespace used by name-only
 * lookups.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Runtime.Remoting.Messaging;

namespace IXMETRA
{
    /// <summary>
    /// Static members handle whole documents. Instance members are per-field helpers whose
    /// behaviour depends only on the default namespace chosen at construction.
    /// </summary>
    public class QuickXML
    {
        /// <summary>
        /// The root name goes to XName.Get as given. The returned document has no declaration or
        /// other content yet.
        /// </summary>
        public static XDocument CreateDocument(string rootName)
        {
            return new XDocument(new XElement(XName.Get(rootName)));
        }

        /// <summary>
        /// XDocument.Parse throws on malformed text. The overloads below catch that in their own
        /// try block and return false.
        /// </summary>
        public static XDocument LoadFromText(string text)
        {
            return XDocument.Parse(text);
        }
        /// <summary>
        /// Returns null both when the file does not exist and when opening or parsing fails, so
        /// callers cannot tell these cases apart. FileShare.ReadWrite lets a file that another
        /// process holds open for writing still be read.
        /// </summary>
        public static XDocument Load(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return null; // not found.
            }
            try
            {
                XDocument doc = new XDocument();
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    XmlTextReader reader = new XmlTextReader(fs);
                    // With no resolver, references to external DTDs or entities are not fetched
                    // while reading.
                    reader.XmlResolver = null;
                    doc = XDocument.Load(reader);
                    fs.Close();
                }
                return doc;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Parses the text and requires the root's local name to match rootName, where
        /// Utility.CompareNoCase returning nonzero means a mismatch; the namespace is not compared.
        /// It then lets xml read from the root. A mismatch, a false from ReadContentFrom, or any
        /// exception from parsing or reading all give false.
        /// </summary>
        public static bool LoadFromText(string text, string rootName, IQuickXML xml)
        {
            try
            {
                XDocument doc = LoadFromText(text);
                XElement root = doc.Root;

                if (Utility.CompareNoCase(root.Name.LocalName, rootName) != 0)
                {
                    return false;
                }
                if (!xml.ReadContentFrom(root, false))
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Follows the same sequence as the IQuickXML overload, with the delegate called as
        /// reader(root, false).
        /// </summary>
        public static bool LoadFromText(string text, string rootName, QuickXMLReader reader)
        {
            try
            {
                XDocument doc = LoadFromText(text);
                XElement root = doc.Root;

                if (Utility.CompareNoCase(root.Name.LocalName, rootName) != 0)
                {
                    return false;
                }
                if (!reader(root, false))
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// File version of the text loader. Load(path) returning null covers both a missing file
        /// and a parse failure.
        /// </summary>
        public static bool Load(string path, string rootName, IQuickXML xml)
        {
            try
            {
                XDocument doc = Load(path);
                if (doc == null)
                {
                    return false;
                }
                XElement root = doc.Root;

                if (Utility.CompareNoCase(root.Name.LocalName, rootName) != 0)
                {
                    return false;
                }
                if (!xml.ReadContentFrom(root, false))
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// For value types, assigning t to IQuickXML boxes a copy. ReadContentFrom fills that boxed
        /// copy, and the unboxing cast copies it back into t. Without the copy-back, the values
        /// read would be lost. On any failure t keeps its previous contents, because it is assigned
        /// only after success.
        /// </summary>
        public static bool LoadStruct<T>(string path, string rootName, ref T t) where T : struct, IQuickXML
        {
            try
            {
                XDocument doc = Load(path);
                if (doc == null)
                {
                    return false;
                }
                XElement root = doc.Root;

                if (Utility.CompareNoCase(root.Name.LocalName, rootName) != 0)
                {
                    return false;
                }
                IQuickXML xml = t;
                if (!xml.ReadContentFrom(root, false))
                {
                    return false;
                }
                t = (T)xml;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool Load(string path, string rootName, QuickXMLReader reader)
        {
            try
            {
                XDocument doc = Load(path);
                if (doc == null)
                {
                    return false;
                }
                XElement root = doc.Root;

                if (Utility.CompareNoCase(root.Name.LocalName, rootName) != 0)
                {
                    return false;
                }
                if (!reader(root, false))
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a fresh document whose root is rootName, lets xml write child content into it,
        /// then writes the file. Exceptions from WriteContentTo are not caught here.
        /// </summary>
        public static bool Save(string path, string rootName, IQuickXML xml)
        {
            XDocument doc = CreateDocument(rootName);
            XElement root = doc.Root;
            xml.WriteContentTo(root);

            return Save(path, doc);
        }
        public static bool Save(string path, string rootName, QuickXMLWriter writer)
        {
            XDocument doc = CreateDocument(rootName);
            XElement root = doc.Root;
            writer(root);

            return Save(path, doc);
        }

        /// <summary>
        /// Creates the target directory when the path names one that does not exist; a bare file
        /// name gives an empty directory and skips this step. Directory creation sits outside the
        /// try, so its exceptions reach the caller, while a failing doc.Save returns false.
        /// SaveOptions.None writes indented output.
        /// </summary>
        public static bool Save(string path, XDocument doc)
        {
            XElement root = doc.Root;

            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            try
            {
                doc.Save(path, SaveOptions.None);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the document the same way as the delegate-based Save, but returns it as text
        /// instead of writing a file.
        /// </summary>
        public static string SaveToString(string rootName, QuickXMLWriter writer)
        {
            XDocument doc = CreateDocument(rootName);
            XElement root = doc.Root;
            writer(root);

            return SaveToString(doc);
        }
        /// <summary>
        /// XDocument.ToString returns indented XML without the XML declaration that Save writes.
        /// </summary>
        public static string SaveToString(XDocument doc)
        {
            return doc.ToString();
        }

        /// <summary>
        /// Default namespace for the name-only FindSingle and FindAll overloads; null means names
        /// are matched with no namespace. Every name-only getter goes through those overloads, so
        /// this field affects all of them.
        /// </summary>
        XNamespace defNS;

        /// <summary>
        /// Stores ns as the default namespace, so name-only lookups search in it.
        /// </summary>
        public QuickXML(XElement node, XNamespace ns, bool forRead)
        {
            defNS = ns;
        }
        /// <summary>
        /// Leaves the default namespace null, so lookups match names without a namespace.
        /// </summary>
        public QuickXML(XElement node, bool forRead)
        {
            defNS = null;
        }

        public static QuickXML Reader(XElement node)
        {
            return new QuickXML(node, true);
        }
        public static QuickXML Reader(XElement node, XNamespace ns)
        {
            return new QuickXML(node, ns, true);
        }
        /// <summary>
        /// Writers get no default namespace. The Add methods create names without a namespace in
        /// any case.
        /// </summary>
        public static QuickXML Writer(XElement node)
        {
            return new QuickXML(node, false);
        }

        #region Attribute
        /// <summary>
        /// Looks up the attribute by name without a namespace. When it is missing, value is empty
        /// and the result is false, or an exception is thrown if throwIfNotFound is true. An
        /// attribute that is present with an empty value returns true.
        /// </summary>
        public bool GetAttribute(XElement node, string name, bool throwIfNotFound, out string value)
        {
            value = string.Empty;
            XAttribute attr = node.Attribute(XName.Get(name));
            if (throwIfNotFound && (attr == null))
            {
                throw new Exception(string.Format("Unable to find Attribute {0} int node {1}", name, node.Name));
            }
            if (attr == null)
            {
                return false;
            }
            value = attr.Value;
            return true;
        }

        /// <summary>
        /// Worked case: a missing attribute leaves value at -1, but a present attribute "abc"
        /// leaves 0, because int.TryParse writes 0 on failure. A parse failure returns false
        /// without throwing, even when throwIfNotFound is true.
        /// </summary>
        public bool GetAttributeInt(XElement node, string name, bool throwIfNotFound, out int value)
        {
            value = -1;
            string s;
            if (!GetAttribute(node, name, throwIfNotFound, out s))
            {
                return false;
            }
            if (!int.TryParse(s, out value))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// double.TryParse uses the current culture, so the decimal separator expected depends on
        /// the locale. A failure leaves 0 and returns false.
        /// </summary>
        public bool GetAttributeReal(XElement node, string name, bool throwIfNotFound, out double value)
        {
            value = 0.0;
            string s;
            if (!GetAttribute(node, name, throwIfNotFound, out s))
            {
                return false;
            }
            if (!double.TryParse(s, out value))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any case, but not "1" or "0".
        /// </summary>
        public bool GetAttributeBool(XElement node, string name, bool throwIfNotFound, out bool value)
        {
            value = false;
            string s;
            if (!GetAttribute(node, name, throwIfNotFound, out s))
            {
                return false;
            }
            if (!bool.TryParse(s, out value))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Unlike the other attribute getters, throwIfNotFound here also turns a malformed GUID
        /// into an exception, with the format error kept as the inner exception.
        /// </summary>
        public bool GetAttributeGuid(XElement parent, string name, bool throwIfNotFound, out Guid value)
        {
            value = new Guid();
            string s = string.Empty;
            if (!GetAttribute(parent, name, throwIfNotFound, out s))
            {
                return false;
            }
            try
            {
                value = new Guid(s);
                return true;
            }
            catch (Exception ex)
            {
                if (throwIfNotFound)
                {
                    throw new Exception("Unable to decode GUID in <" + name + "> attribute.", ex);
                }
                return false;
            }
        }

        /// <summary>
        /// XElement.Add throws if the element already has an attribute with this name, so each name
        /// can be added only once per element.
        /// </summary>
        public void AddAttribute(XElement node, string name, string value)
        {
            XAttribute attr = new XAttribute(XName.Get(name), value);
            node.Add(attr);
        }
        public void AddAttributeInt(XElement node, string name, int value)
        {
            string s = value.ToString();
            AddAttribute(node, name, s);
        }
        /// <summary>
        /// bool.ToString gives "True" or "False"; lowering it gives "true" or "false", which
        /// bool.TryParse reads back.
        /// </summary>
        public void AddAttributeBool(XElement node, string name, bool value)
        {
            string s = value.ToString().ToLower();
            AddAttribute(node, name, s);
        }
        public void AddAttributeGuid(XElement node, string name, Guid value)
        {
            string s = value.ToString();
            AddAttribute(node, name, s);
        }
        #endregion

        #region Tag
        /// <summary>
        /// The string ns is passed to XName.Get, so an empty string means no namespace. This
        /// overload ignores the default namespace.
        /// </summary>
        public bool GetStringValue(XElement parent, string ns, string name, bool throwIfNotFound, out string value)
        {
            XElement tag = FindSingle(parent, ns, name, throwIfNotFound);
            return GetStringBody(tag, throwIfNotFound, out value);
        }

        /// <summary>
        /// defValue is applied only when the tag is missing and throwIfNotFound is false. An empty
        /// tag gives an empty string and true.
        /// </summary>
        public bool GetStringValue(XElement parent, string name, bool throwIfNotFound, out string value, string defValue)
        {
            XElement tag = FindSingle(parent, name, throwIfNotFound);
            if (!GetStringBody(tag, throwIfNotFound, out value))
            {
                value = defValue;
                return false;
            }
            return true;
        }
        public bool GetStringValue(XElement parent, string name, bool throwIfNotFound, out string value)
        {
            XElement tag = FindSingle(parent, name, throwIfNotFound);
            return GetStringBody(tag, throwIfNotFound, out value);
        }

        /// <summary>
        /// Flattens the element's content into one string. Text and CDATA nodes are appended as
        /// they are, a BR child in any case becomes "\r\n", and TAB becomes a tab. Any other child
        /// element adds its own flattened text recursively, and comments are skipped. Example:
        /// &lt;Note&gt;a&lt;BR/&gt;b&lt;i&gt;c&lt;/i&gt;&lt;/Note&gt; gives "a\r\nbc". This
        /// reverses the BR splitting done by AddStringTag.
        /// </summary>
        public bool GetStringBody(XElement node, bool throwIfNotFound, out string value)
        {
            value = null;
            // A null node gives false only when throwIfNotFound is false. Callers in this class
            // get the node from FindSingle, which has already thrown for a missing tag when the
            // flag is set.
            if (!throwIfNotFound && (node == null))
            {
                return false;
            }

            // A self-closing element such as <Name/> reads as an empty string. AddStringTag stores
            // null or empty values this way.
            if (node.IsEmpty)
            {
                value = string.Empty;
                return true;
            }

            value = string.Empty;
            foreach (XNode n in node.Nodes())
            {
                XText text = n as XText;
                if (text != null)
                {
                    value += text.Value;
                }
                else
                {
                    XElement element = n as XElement;
                    if (element != null)
                    {
                        if (Utility.CompareNoCase(element.Name.LocalName, "BR") == 0)
                        {
                            value += "\r\n";
                        }
                        else if (Utility.CompareNoCase(element.Name.LocalName, "TAB") == 0)
                        {
                            value += '\t';
                        }
                        else
                        {
                            string text2;
                            // Nested calls pass false; for a non-null element they always return
                            // true.
                            if (GetStringBody(element, false, out text2))
                            {
                                value += text2;
                            }
                        }
                    }
                }
            }
            return true;
        }

        public bool GetIntValue(XElement parent, string name, bool throwIfNotFound, out int value)
        {
            return GetIntValue(parent, name, throwIfNotFound, out value, 0);
        }
        /// <summary>
        /// int.TryParse writes 0 on failure, so value is reset to defValue afterwards. Example:
        /// with defValue 5, a missing tag gives 5 and false, and a tag holding "x" also gives 5 and
        /// false, or throws when throwIfNotFound is true.
        /// </summary>
        public bool GetIntValue(XElement parent, string name, bool throwIfNotFound, out int value, int defValue)
        {
            value = defValue;
            string s;
            if (!GetStringValue(parent, name, throwIfNotFound, out s))
            {
                return false;
            }
            if (int.TryParse(s, out value))
            {
                return true;
            }
            value = defValue;
            if (throwIfNotFound)
            {
                throw new Exception("Unable to decode integer in <" + name + "> tag.");
            }
            return false;
        }
        /// <summary>
        /// Unlike GetIntValue, there is no default: a failed parse leaves 0. Out-of-range text such
        /// as "40000" fails for short.
        /// </summary>
        public bool GetShortValue(XElement parent, string name, bool throwIfNotFound, out short value)
        {
            value = 0;
            string s;
            if (!GetStringValue(parent, name, throwIfNotFound, out s))
            {
                return false;
            }
            if (short.TryParse(s, out value))
            {
                return true;
            }
            if (throwIfNotFound)
            {
                throw new Exception("Unable to decode short in <" + name + "> tag.");
            }
            return false;
        }
        public bool GetLongValue(XElement parent, string name, bool throwIfNotFound, out long value)
        {
            value = 0;
            string s;
            if (!GetStringValue(parent, name, throwIfNotFound, out s))
            {
                return false;
            }
            if (long.TryParse(s, out value))
            {
                return true;
            }
            if (throwIfNotFound)
            {
                throw new Exception("Unable to decode long in <" + name + "> tag.");
            }
            return false;
        }
        /// <summary>
        /// byte accepts only 0 to 255, so "-1" or "256" fail and leave 0.
        /// </summary>
        public bool GetByteValue(XElement parent, string name, bool throwIfNotFound, out byte value)
        {
            value = 0;
            string s;
            if (!GetStringValue(parent, name, throwIfNotFound, out s))
            {
                return false;
            }
            if (byte.TryParse(s, out value))
            {
                return true;
            }
            if (throwIfNotFound)
            {
                throw new Exception("Unable to decode byte in <" + name + "> tag.");
            }
            return false;
        }
        /// <summary>
        /// Namespace-qualified variant: the string ns goes to the matching GetStringValue overload
        /// and bypasses the default namespace.
        /// </summary>
        public bool GetBoolValue(XElement parent, string ns, string name, bool throwIfNotFound, out bool value)
        {
            value = false;
            string s;
            if (!GetStringValue(parent, ns, name, throwIfNotFound, out s))
            {
                return false;
            }
            if (bool.TryParse(s, out value))
            {
                return true;
            }
            if (throwIfNotFound)
            {
                throw new Exception("Unable to decode bool in <" + name + "> tag.");
            }
            return false;
        }
        public bool GetBoolValue(XElement parent, string name, bool throwIfNotFound, out bool value)
        {
            return GetBoolValue(parent, name, throwIfNotFound, out value, false);
        }
        /// <summary>
        /// Resets value to defValue after a failed parse, because bool.TryParse writes false.
        /// </summary>
        public bool GetBoolValue(XElement parent, string name, bool throwIfNotFound, out bool value, bool defValue)
        {
            value = defValue;
            string s;
            if (!GetStringValue(parent, name, throwIfNotFound, out s))
            {
                return false;
            }
            if (bool.TryParse(s, out value))
            {
                return true;
            }
            value = defValue;
            if (throwIfNotFound)
            {
                throw new Exception("Unable to decode bool in <" + name + "> tag.");
            }
            return false;
        }
        public bool GetIntBoolValue(XElement parent, string name, bool throwIfNotFound, out bool value)
        {
            return GetIntBoolValue(parent, name, throwIfNotFound, out value, false);
        }
        /// <summary>
        /// Reads the tag as an integer and treats any nonzero value as true: "0" gives false, while
        /// "1" or "-3" give true. Text such as "true" is not an integer, so GetIntValue fails on
        /// it.
        /// </summary>
        public bool GetIntBoolValue(XElement parent, string name, bool throwIfNotFound, out bool value, bool defValue)
        {
            value = defValue;
            int n;
            if (!GetIntValue(parent, name, throwIfNotFound, out n))
            {
                value = defValue;
                return false;
            }
            value = (n != 0);
            return true;
        }
        /// <summary>
        /// decimal.TryParse follows the current culture for separators, matching the ToString used
        /// by AddDecimalTag.
        /// </summary>
        public bool GetDecimalValue(XElement parent, string name, bool throwIfNotFound, out decimal value)
        {
            value = 0;
            string s;
            if (!GetStringValue(parent, name, throwIfNotFound, out s))
            {
                return false;
            }
            if (decimal.TryParse(s, out value))
            {
                return true;
            }
            if (throwIfNotFound)
            {
                throw new Exception("Unable to decode decimal in <" + name + "> tag.");
            }
            return false;
        }
        public bool GetRealValue(XElement parent, string name, bool throwIfNotFound, out double value)
        {
            value = 0.0;
            string s;
            if (!GetStringValue(parent, name, throwIfNotFound, out s))
            {
                return false;
            }
            if (double.TryParse(s, out value))
            {
                return true;
            }
            if (throwIfNotFound)
            {
                throw new Exception("Unable to decode real in <" + name + "> tag.");
            }
            return false;
        }
        /// <summary>
        /// Wraps GetRealValue and substitutes defValue when the tag is missing or cannot be parsed,
        /// unless the inner call has already thrown.
        /// </summary>
        public bool GetRealValue(XElement parent, string name, bool throwIfNotFound, out double value, double defValue)
        {
            value = defValue;
            double v;
            if (!GetRealValue(parent, name, throwIfNotFound, out v))
            {
                value = defValue;
                return false;
            }
            value = v;
            return true;
        }
        public bool GetFloatValue(XElement parent, string name, bool throwIfNotFound, out float value)
        {
            value = 0.0f;
            string s;
            if (!GetStringValue(parent, name, throwIfNotFound, out s))
            {
                return false;
            }
            if (float.TryParse(s, out value))
            {
                return true;
            }
            if (throwIfNotFound)
            {
                throw new Exception("Unable to decode float in <" + name + "> tag.");
            }
            return false;
        }
        /// <summary>
        /// DateTime.TryParse uses the current culture and accepts many layouts. AddDateTimeTag
        /// writes with a caller-chosen format, so a round trip works only when TryParse understands
        /// that format.
        /// </summary>
        public bool GetDateTimeValue(XElement parent, string name, bool throwIfNotFound, out DateTime value)
        {
            value = new DateTime();
            string s;
            if (!GetStringValue(parent, name, throwIfNotFound, out s))
            {
                return false;
            }
            if (DateTime.TryParse(s, out value))
            {
                return true;
            }
            if (throwIfNotFound)
            {
                throw new Exception("Unable to decode DateTime in <" + name + "> tag.");
            }
            return false;
        }
        /// <summary>
        /// As with GetAttributeGuid, throwIfNotFound also makes a malformed GUID throw, with the
        /// format error kept as the inner exception.
        /// </summary>
        public bool GetGuidValue(XElement parent, string name, bool throwIfNotFound, out Guid value)
        {
            value = new Guid();
            string s = string.Empty;
            if (!GetStringValue(parent, name, throwIfNotFound, out s))
            {
                return false;
            }
            try
            {
                value = new Guid(s);
                return true;
            }
            catch (Exception ex)
            {
                if (throwIfNotFound)
                {
                    throw new Exception("Unable to decode GUID in <" + name + "> tag.", ex);
                }
                return false;
            }
        }

        public bool GetEditValue(XElement parent, string name, bool throwIfNotFound, IEditable editor)
        {
            return GetEditValue(parent, name, throwIfNotFound, editor, string.Empty);
        }
        /// <summary>
        /// editor.Parse receives the format and the tag text, and a null result is treated as a
        /// parse failure. The exception text names the editor through its ToString. The shorter
        /// overload passes an empty format.
        /// </summary>
        public bool GetEditValue(XElement parent, string name, bool throwIfNotFound, IEditable editor, string format)
        {
            string s = string.Empty;
            if (!GetStringValue(parent, name, throwIfNotFound, out s))
            {
                return false;
            }
            if (editor.Parse(format, s) == null)
            {
                if (throwIfNotFound)
                {
                    throw new Exception(string.Format("Unable to decode {0} in {1} tag", editor, name));
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// For a struct T, the cast boxes a copy, Parse fills the box, and the cast back copies the
        /// result into editor, so on failure a struct editor keeps its old value. For a reference
        /// type, both casts keep the same object.
        /// </summary>
        public bool GetEditValue<T>(XElement parent, string name, bool throwIfNotFound, ref T editor) where T : IEditable
        {
            IEditable _editor = (IEditable)editor;
            if (!GetEditValue(parent, name, throwIfNotFound, _editor))
            {
                return false;
            }
            editor = (T)_editor;
            return true;
        }
        public bool GetEditValue<T>(XElement parent, string name, bool throwIfNotFound, ref T editor, string format) where T : IEditable
        {
            IEditable _editor = (IEditable)editor;
            if (!GetEditValue(parent, name, throwIfNotFound, _editor, format))
            {
                return false;
            }
            editor = (T)_editor;
            return true;
        }

        /// <summary>
        /// Converts the stored integer with Enum.ToObject, which also accepts values that are not
        /// defined members of T. So "7" succeeds even for an enum without a member equal to 7.
        /// </summary>
        public bool GetIntEnumValue<T>(XElement parent, string name, bool throwIfNotFound, out T value)
        {
            value = default(T);
            int v;
            if (!GetIntValue(parent, name, throwIfNotFound, out v))
            {
                return false;
            }
            value = (T)Enum.ToObject(typeof(T), v);
            return true;
        }
        /// <summary>
        /// When throwIfNotFound is true, a failure inside the inner call throws before defValue is
        /// applied.
        /// </summary>
        public bool GetEnumValue<T>(XElement parent, string name, bool throwIfNotFound, out T value, T defValue)
        {
            if (GetEnumValue(parent, name, throwIfNotFound, out value))
            {
                return true;
            }
            value = defValue;
            return false;
        }
        /// <summary>
        /// Matches the tag text, ignoring case, against the names Selection.GetEnumSource supplies
        /// for T, and converts the matching entry's GetIdent value to T. If GetEnumSource returns
        /// null, the result is false even when throwIfNotFound is true. An unmatched name throws
        /// only when the flag is set.
        /// </summary>
        public bool GetEnumValue<T>(XElement parent, string name, bool throwIfNotFound, out T value)
        {
            value = default(T);
            string s = string.Empty;
            if (!GetStringValue(parent, name, throwIfNotFound, out s))
            {
                return false;
            }
            Selection.ISource src = Selection.GetEnumSource(typeof(T));
            if (src == null)
            {
                return false;
            }
            int n = src.NmrItem;
            for (int i = 0; i < n; i++)
            {
                if (Utility.CompareNoCase(src.GetName(i), s) == 0)
                {
                    int id = src.GetIdent(i);
                    value = (T)Enum.ToObject(typeof(T), id);
                    return true;
                }
            }
            if (throwIfNotFound)
            {
                // In the message, {2} is the tag name, {0} the text found and {1} the type name.
                throw new Exception(string.Format("Element <{2}>: {0} is not a valid {1}", s, typeof(T).Name, name));
            }
            return false;
        }
        public XElement CreateTag(string name)
        {
            return new XElement(XName.Get(name));
        }
        /// <summary>
        /// AddEmptyTag and AddTag do the same thing: each appends a new child with no namespace and
        /// returns it for further content.
        /// </summary>
        public XElement AddEmptyTag(XElement parent, string name)
        {
            XElement tag = CreateTag(name);
            parent.Add(tag);
            return tag;
        }
        public XElement AddTag(XElement parent, string name)
        {
            XElement tag = CreateTag(name);
            parent.Add(tag);
            return tag;
        }
        public void AddStringTag(XElement parent, string name, string value)
        {
            AddStringTag(parent, name, value, -1);
        }
        /// <summary>
        /// A negative maxLen keeps the whole value and encodes line breaks as BR elements. Zero or
        /// more truncates to maxLen characters and stores line breaks as raw text. Null or empty
        /// values become an empty element, which GetStringBody reads back as an empty string, so
        /// null does not survive a round trip.
        /// </summary>
        public void AddStringTag(XElement parent, string name, string value, int maxLen)
        {
            if (string.IsNullOrEmpty(value))
            {
                AddEmptyTag(parent, name);
                return;
            }
            XElement tag = AddTag(parent, name);
            if (maxLen < 0)
            {
                // XML tags can not contain control code, so we break the text and insert <BR> for new line.
                int _begPos = 0;
                // Each '\n' ends a segment, and a '\r' just before it is dropped, so "\r\n" and
                // "\n" both become one BR. Example: "ab\r\ncd" gives text "ab", then <BR/>, then
                // text "cd". A lone '\r' not followed by '\n' stays in the text.
                int pos = value.IndexOf('\n');
                while (pos >= 0)
                {
                    int n = pos - _begPos;
                    // The n > 0 check keeps the '\r' test inside the current segment, so it never
                    // looks at a character already consumed. For "\n\n" this yields two BR
                    // elements and no text.
                    if (n > 0)
                    {
                        if (value[pos - 1] == '\r')
                        {
                            n--;
                        }
                    }
                    if (n > 0)
                    {
                        tag.Add(new XText(value.Substring(_begPos, n)));
                    }
                    AddEmptyTag(tag, "BR");

                    _begPos = pos + 1;
                    pos = value.IndexOf('\n', _begPos);
                }
                // Adds the text after the last newline; a value ending in '\n' adds nothing here.
                if (_begPos < value.Length)
                {
                    tag.Add(new XText(value.Substring(_begPos)));
                }
            }
            else
            {
                // Example: "abcdef" with maxLen 4 stores "abcd", and a value of exactly maxLen
                // characters is kept whole. A maxLen of 0 adds an empty text node.
                if (value.Length < maxLen)
                {
                    tag.Add(new XText(value));
                }
                else
                {
                    tag.Add(new XText(value.Substring(0, maxLen)));
                }
            }
        }
        /// <summary>
        /// Numbers are written with ToString in the current culture, matching the culture-dependent
        /// TryParse used by the getters.
        /// </summary>
        public void AddIntTag(XElement parent, string name, int value)
        {
            XElement tag = AddTag(parent, name);
            tag.Add(new XText(value.ToString()));
        }
        public void AddShortTag(XElement parent, string name, short value)
        {
            XElement tag = AddTag(parent, name);
            tag.Add(new XText(value.ToString()));
        }
        public void AddLongTag(XElement parent, string name, long value)
        {
            XElement tag = AddTag(parent, name);
            tag.Add(new XText(value.ToString()));
        }
        public void AddByteTag(XElement parent, string name, byte value)
        {
            XElement tag = AddTag(parent, name);
            tag.Add(new XText(value.ToString()));
        }
        /// <summary>
        /// Writes lowercase "true" or "false", as AddAttributeBool does.
        /// </summary>
        public void AddBoolTag(XElement parent, string name, bool value)
        {
            XElement tag = AddTag(parent, name);
            tag.Add(new XText(value.ToString().ToLower()));
        }
        public void AddDecimalTag(XElement parent, string name, decimal value)
        {
            XElement tag = AddTag(parent, name);
            tag.Add(new XText(value.ToString()));
        }
        public void AddRealTag(XElement parent, string name, double value)
        {
            XElement tag = AddTag(parent, name);
            tag.Add(new XText(value.ToString()));
        }
        public void AddFloatTag(XElement parent, string name, float value)
        {
            XElement tag = AddTag(parent, name);
            tag.Add(new XText(value.ToString()));
        }
        /// <summary>
        /// format goes to DateTime.ToString; null or empty gives the current culture's general
        /// format.
        /// </summary>
        public void AddDateTimeTag(XElement parent, string name, DateTime value, string format)
        {
            XElement tag = AddTag(parent, name);
            tag.Add(new XText(value.ToString(format)));
        }
        public void AddGuidTag(XElement parent, string name, Guid value)
        {
            XElement tag = AddTag(parent, name);
            tag.Add(new XText(value.ToString()));
        }
        /// <summary>
        /// value.ToString() is called directly, so value must not be null.
        /// </summary>
        public void AddObjectTag(XElement parent, string name, object value)
        {
            XElement tag = AddTag(parent, name);
            tag.Add(new XText(value.ToString()));
        }
        /// <summary>
        /// Writes the editor's Format output with an empty format, the same format GetEditValue
        /// uses by default.
        /// </summary>
        public void AddEditTag(XElement parent, string name, IEditable editor)
        {
            XElement tag = AddTag(parent, name);
            tag.Add(new XText(editor.Format(string.Empty)));
        }
        public void AddEditTag(XElement parent, string name, IEditable editor, string format)
        {
            XElement tag = AddTag(parent, name);
            tag.Add(new XText(editor.Format(format)));
        }
        /// <summary>
        /// Writes the name whose GetIdent matches the value's integer form, so GetEnumValue can
        /// read it back by name. If T has no Selection source, or no entry matches,
        /// value.ToString() is written instead. The value is converted through IConvertible, so T
        /// must implement it.
        /// </summary>
        public void AddEnumTag<T>(XElement parent, string name, T value)
        {
            XElement tag = AddTag(parent, name);
            Selection.ISource src = Selection.GetEnumSource(typeof(T));
            if (src == null)
            {
                tag.Add(new XText(value.ToString()));
                return;
            }
            IConvertible v = (IConvertible)value;
            int n = v.ToInt32(null);
            int count = src.NmrItem;
            for (int i = 0; i < count; i++)
            {
                if (n == src.GetIdent(i))
                {
                    tag.Add(new XText(src.GetName(i)));
                    return;
                }
            }
            tag.Add(new XText(value.ToString()));
        }

        /// <summary>
        /// XName.Get(name, ns) with an empty ns matches names without a namespace, and Element
        /// returns only the first matching child. When throwing, the message lists every child
        /// element name of parent, separated by two spaces, to show what was there.
        /// </summary>
        public XElement FindSingle(XElement parent, string ns, string name, bool throwIfNotFound)
        {
            XElement node = parent.Element(XName.Get(name, ns));
            if (throwIfNotFound && (node == null))
            {
                string s = "XML Tag <" + ns + ":" + name + "> not found in <" + parent.Name + ">.";
                string t = "\r\nAvailable: ";
                foreach (var e in parent.Elements())
                {
                    t += e.Name.ToString() + "  ";
                }
                s += t;
                throw new Exception(s);
            }
            return node;
        }
        /// <summary>
        /// Same as the string-namespace overload but takes an XNamespace; ns + name builds the
        /// qualified name.
        /// </summary>
        public XElement FindSingle(XElement parent, XNamespace ns, string name, bool throwIfNotFound)
        {
            XElement node = parent.Element(ns + name);
            if (throwIfNotFound && (node == null))
            {
                string s = "XML Tag <" + ns + ":" + name + "> not found in <" + parent.Name + ">.";
                string t = "\r\nAvailable: ";
                foreach (var e in parent.Elements())
                {
                    t += e.Name.ToString() + "  ";
                }
                s += t;
                throw new Exception(s);
            }
            return node;
        }
        /// <summary>
        /// Searches the default namespace when one was set at construction, otherwise names without
        /// a namespace. Every name-only getter above finds its tag through this method.
        /// </summary>
        public XElement FindSingle(XElement parent, string name, bool throwIfNotFound)
        {
            if (defNS != null)
            {
                return FindSingle(parent, defNS, name, throwIfNotFound);
            }

            XElement node = parent.Element(XName.Get(name));
            if (throwIfNotFound && (node == null))
            {
                string s = string.Format("XML Tag <{0}> not found in <{1}>.", name, parent.Name);
                string t = "\r\nAvailable: ";
                foreach (var e in parent.Elements())
                {
                    t += e.Name.ToString() + "  ";
                }
                s += t;
                throw new Exception(s);
            }
            return node;
        }
        /// <summary>
        /// Elements returns a deferred sequence in document order, evaluated each time it is
        /// enumerated, and empty when nothing matches.
        /// </summary>
        public IEnumerable<XElement> FindAll(XElement parent, string ns, string name)
        {
            return parent.Elements(XName.Get(name, ns));
        }
        public IEnumerable<XElement> FindAll(XElement parent, XNamespace ns, string name)
        {
            return parent.Elements(ns + name);
        }
        /// <summary>
        /// Uses the default namespace in the same way as the name-only FindSingle.
        /// </summary>
        public IEnumerable<XElement> FindAll(XElement parent, string name)
        {
            if (defNS != null)
            {
                return FindAll(parent, defNS, name);
            }
            return parent.Elements(XName.Get(name));
        }
        #endregion
    }
}
