/*
 * Lets dictionaries take part in XmlSerializer output. Both dictionary classes hand their
 * IXmlSerializable calls to XmlDictionaryItems, so they share one XML form. Write emits an item
 * element for each pair, holding a key and a value element that a type-specific XmlSerializer
 * fills. Read expects the reader to be on the dictionary's own element and consumes it through its
 * end tag.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace VisuPress.Serializing
{
    /// <summary>
    /// A Dictionary that XmlSerializer can write and read: one item element a pair, holding a key
    /// and a value element.
    /// </summary>
    public class XmlSerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        /// <summary>
        /// IXmlSerializable implementers are expected to return null here.
        /// </summary>
        public XmlSchema GetSchema() { return null; }
        public void ReadXml(XmlReader reader) { XmlDictionaryItems.Read(this, reader); }
        public void WriteXml(XmlWriter writer) { XmlDictionaryItems.Write(this, writer); }
    }

    /// <summary>
    /// A SortedDictionary that XmlSerializer can write and read, in the same form as
    /// XmlSerializableDictionary.
    /// </summary>
    public class XmlSerializableSortedDictionary<TKey, TValue> : SortedDictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema() { return null; }
        public void ReadXml(XmlReader reader) { XmlDictionaryItems.Read(this, reader); }
        public void WriteXml(XmlWriter writer) { XmlDictionaryItems.Write(this, writer); }
    }

    internal static class XmlDictionaryItems
    {
        /// <summary>
        /// Writes only the items; the caller writes the enclosing element. Each key and value gets
        /// its own root element from XmlSerializer, such as &lt;string&gt; for a string.
        /// </summary>
        public static void Write<TKey, TValue>(IDictionary<TKey, TValue> dictionary, XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            foreach (KeyValuePair<TKey, TValue> pair in dictionary)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, pair.Key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                valueSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        public static void Read<TKey, TValue>(IDictionary<TKey, TValue> dictionary, XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // An empty element such as <Settings /> has no end tag to consume, so it is read past
            // and the dictionary is left as it was.
            bool isEmptyElement = reader.IsEmptyElement;
            reader.Read();
            if (isEmptyElement) return;

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                // Existing entries are not cleared first, and a key read twice keeps its last
                // value.
                dictionary[key] = value;
                // Skips whitespace between items, so the loop test sees either the next item or
                // the closing tag.
                reader.MoveToContent();
            }
            // Consumes the dictionary's end tag, which leaves the reader after the element, as the
            // outer serializer expects.
            reader.ReadEndElement();
        }
    }
}
