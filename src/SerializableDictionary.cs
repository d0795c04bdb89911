/*
 * A Dictionary that XmlSerializer writes as one item element per pair, each holding a key element
 * and a value element, and reads back the same way. For example, a decimal-to-string map holding 1
 * → "one" is written as item(key 1, value one) inside the element XmlSerializer opens for the
 * dictionary. The base Dictionary supplies the binary serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SerializationTools
{
    /// <summary>
    /// A Dictionary that XmlSerializer can write and read, each pair as an item element
    /// holding a key and a value element, and that BinaryFormatter can copy.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        /// <summary>
        /// The serializers are shared by every instance with the same TKey and TValue. The root
        /// names fix the element names that ReadXml expects to find.
        /// </summary>
        private static readonly XmlSerializer mKeySerializer = new XmlSerializer(typeof(TKey), new XmlRootAttribute("key"));
        private static readonly XmlSerializer mValueSerializer = new XmlSerializer(typeof(TValue), new XmlRootAttribute("value"));

        public SerializableDictionary()
        {
        }

        /// <summary>
        /// BinaryFormatter rebuilds the dictionary through this constructor. Without it,
        /// deserializing would fail, because the type is marked Serializable.
        /// </summary>
        protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // An empty wrapper element such as <map /> is consumed whole by ReadStartElement and
            // has no end tag. Reading on would run into the elements that follow it.
            bool bEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (bEmpty)
            {
                return;
            }

            // Reading stops at the wrapper's end tag, because that is where MoveToContent no
            // longer lands on an element.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                reader.ReadStartElement("item");
                TKey key = (TKey)mKeySerializer.Deserialize(reader);
                TValue value = (TValue)mValueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                // Dictionary.Add throws on a key that appears twice in the XML.
                Add(key, value);
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Only the items are written here. XmlSerializer has already opened the wrapper element
        /// and closes it afterwards.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                writer.WriteStartElement("item");
                mKeySerializer.Serialize(writer, pair.Key);
                mValueSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
            }
        }
    }
}
