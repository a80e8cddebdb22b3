// Substitut del model de configuració del servei ODB: diccionari de claus de text que XmlSerializer pot desar.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ODB
{
    /// <summary>
    /// Es desa com a elements &lt;Element Clau="..." Valor="..."/&gt;.
    /// </summary>
    public class Diccionari<T> : Dictionary<string, T>, IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Una clau llegida substitueix la que ja hi fos, de manera que no queda repetida.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            bool buit = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (buit)
            {
                return;
            }
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                this[reader.GetAttribute("Clau")] = (T)Convert.ChangeType(reader.GetAttribute("Valor"), typeof(T), CultureInfo.InvariantCulture);
                reader.Skip();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<string, T> parella in this)
            {
                writer.WriteStartElement("Element");
                writer.WriteAttributeString("Clau", parella.Key);
                writer.WriteAttributeString("Valor", Convert.ToString(parella.Value, CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
        }
    }
}
