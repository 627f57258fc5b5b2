using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using VisuPress.Serializing;

namespace Helpers
{
    /// <summary>
    /// Diese Klasse wird an Structures übergeben, um die maximale Anzahl an Bits in einem Bitfeld zu kennzeichnen. Dient hauptsächlich der Übersichtlichkeit.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
    public sealed class BitFieldNumberOfBitsAttribute : Attribute
    {
        /// <summary>
        /// Only marks the total bit count of the struct; Create does not read it.
        /// </summary>
        public BitFieldNumberOfBitsAttribute(byte bitCount)
        {
            if (bitCount < 1 || bitCount > 64) { throw new ArgumentOutOfRangeException("bitCount", bitCount, "The number of bits must be between 1 and 64."); }
            BitCount = bitCount;
        }
        public byte BitCount { get; private set; }
    }

    /// <summary>
    /// Hiermit werden Properies in einer BitfeldStructure mit Steuerinfos belegt. Hierzu zählt ein Offset (Bit-Startposition) und die Anzahl der Bits relativ aus gefragt.
    /// Die Länge kann varrieren. Falls die Bitbreite z.B. auf 8 Bit gesetzt wurde, ist auch ein byte für diese Position nutzbar. Dennoch kann auch eine reichere Ganzzahl herangezogen werden (steht immer in Relation)
    /// Man achte jedoch auf den Overflow, denn der Basis-Datentyp übernimmt nur maximal den byte-Bereich.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class BitFieldInfoAttribute : Attribute
    {
        /// <summary>
        /// Offset is the bit position of the field's lowest bit inside the packed value; Length is
        /// its width in bits.
        /// </summary>
        public BitFieldInfoAttribute(byte offset, byte length)
        {
            this.Offset = offset;
            this.Length = length;
        }
        public byte Offset { get; private set; }
        public byte Length { get; private set; }
    }
    /// <summary>
    /// Bitfield-Klasse mit einigen Basis-Funktionalitäten.
    /// </summary>
    public static class BitField
    {
        /// <summary>
        /// Erstellt eine neue Bitfeld-Struct.
        /// Man beachtte Overflows, die z.B. auftreten können, wenn man zuweisungsmäßig ein substantiell größeres Datum zuweist, als das Basis-Type unterstützt.
        /// z.B.
        /// Basis-Type: byte
        /// Bitbreite = 16 Bit
        /// In diesem Falle ist die übernahme der höherwertigen 8 Bits des Byte-Bereichs nicht sichergestellt.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T Create<T>(long value) where T : struct
        {
            // The struct is boxed into an object so that PropertyInfo.SetValue changes this one
            // copy; setting values on an unboxed T would only change temporary copies.
            object bitField = Activator.CreateInstance<T>();
            // Setze die Felder entsprechend des "Offset"- und "Length"-Wertes
            foreach (PropertyInfo p in bitField.GetType().GetProperties())
            {
                // Properties without BitFieldInfoAttribute keep their default value.
                BitFieldInfoAttribute attr = Attribute.GetCustomAttribute(p, typeof(BitFieldInfoAttribute)) as BitFieldInfoAttribute;
                if (attr != null)
                {
                    // Mask of Length low bits, e.g. Length 4 gives 15. The field value is
                    // extracted by shifting the source right by Offset and applying this mask.
                    long x = (long)Math.Pow(2, attr.Length) - 1;
                    long propertyValue = (value >> attr.Offset) & x;
                    Type tP = p.PropertyType;
                    object tmpValue = null;

                    // Only short, int and long properties are treated as signed and get their top
                    // field bit checked. All other property types take the masked value unchanged.
                    if (tP == typeof(short) || tP == typeof(int) || tP == typeof(long))
                    {
                        bool signBitSet = (propertyValue & 1L << (attr.Length - 1)) != 0;
                        if (signBitSet)
                        {
                            int typeSize = Marshal.SizeOf(tP) * 8;
                            for (int i = attr.Length - 1; i < typeSize; i++)
                            {//1en Auffüllen.
                                propertyValue |= (1L << i);
                            }
                            long propertyValueSigned = propertyValue;

                            if (tP == typeof(short))
                            {
                                propertyValueSigned = (short)((UInt16.MaxValue) + (propertyValue) + 1);
                            }
                            else if (tP == typeof(int))
                            {
                                propertyValueSigned = (int)(UInt32.MaxValue + (propertyValue) + 1);
                            } // casten notwendig, da z.B. bei einer 9Bit-Int-Breite das Bit 10 für den short-bereich bereits + (2^15) wäre wäre, was jedoch über den max Bereich von short liegt.
                            else if (tP == typeof(long))
                            {
                                propertyValueSigned = propertyValue;
                            }

                            // Convert.ChangeType throws OverflowException if the value does not
                            // fit the property type.
                            tmpValue = Convert.ChangeType(propertyValueSigned, tP);
                            p.SetValue(bitField, tmpValue);
                            continue;

                        }
                    }
                    // Unsigned path: a masked value wider than the property type makes
                    // Convert.ChangeType throw instead of truncating.
                    tmpValue = Convert.ChangeType(propertyValue, tP);
                    p.SetValue(bitField, tmpValue);


                }
            }
            // Unboxing returns the copy whose properties were set above.
            return (T)bitField;
        }
    }

    /// <summary>
    /// Diese Klasse ist für einen XmlExporter bestimmt, wo eine Farbskala definiert ist auf Basis von 3 Standardfarben Rot, Grün, Blau
    /// </summary>
    [XmlRoot("SpreadBaseColor")]
    [DataContract(Name = "SpreadBaseColor")]
    public class SpreadBaseColor : IXmlSerializable
    {
        /// <summary>
        /// The DataMember names are used by DataContract serialization; XmlSerializer instead goes
        /// through ReadXml and WriteXml, which use different element names.
        /// </summary>
        [DataMember(Name = "BlueShare")]
        protected byte
        m_BlueShare = 0;

        [DataMember(Name = "GreenShare")]
        protected byte m_GreenShare = 0;

        [DataMember(Name = "RedShare")]
        protected byte m_RedShare = 0;

        public SpreadBaseColor()
        { }
        public SpreadBaseColor(byte red, byte green, byte blue)
        {
            this.m_RedShare = red;
            this.m_GreenShare = green;
            this.m_BlueShare = blue;
        }

        public byte BlueShare
        {
            get { return this.m_BlueShare; }
        }

        /// <summary>
        /// Channel scaled to the range 0 to 1, e.g. 128 gives about 0.502.
        /// </summary>
        public double BlueShareDouble
        {
            get { return ((double)(m_BlueShare / 255.0)); }
        }

        public byte GreenShare
        {
            get { return this.m_GreenShare; }
        }

        public double GreenShareDouble
        {
            get { return ((double)(m_GreenShare / 255.0)); }
        }

        public byte RedShare
        {
            get { return this.m_RedShare; }
        }

        public double RedShareDouble
        {
            get { return ((double)(m_RedShare / 255.0)); }
        }
        public XmlSchema GetSchema()
        {
            return null;
        }
        /// <summary>
        /// Elements are read in a fixed order with case-sensitive names: blueshare, greenshare,
        /// redShare. They must match WriteXml exactly, or ReadElementString throws.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            // Read before ReadStartElement, because an empty element has no children and no end
            // tag to consume; the shares then keep their values.
            Boolean isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!isEmptyElement)
            {
                m_BlueShare = Convert.ToByte(reader.ReadElementString("blueshare"));
                m_GreenShare = Convert.ToByte(reader.ReadElementString("greenshare"));
                m_RedShare = Convert.ToByte(reader.ReadElementString("redShare"));
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("blueshare", this.m_BlueShare.ToString());
            writer.WriteElementString("greenshare", this.m_GreenShare.ToString());
            writer.WriteElementString("redShare", this.m_RedShare.ToString());
        }
    }

    /// <summary>
    /// Farbskala aus Stützpunkten (Position -> Grundfarbe). Die Positionen werden bezogen auf die größte Position auf den Bereich 0 bis 1 abgebildet.
    /// </summary>
    [XmlRoot("ColorScaleSetting")]
    [DataContract(Name = "ColorScaleSetting")]
    [KnownType(typeof(SpreadBaseColor))]
    public class ColorScaleSetting : IXmlSerializable
    {
        [DataMember(Name = "ColorSpreadDictionary")]
        protected XmlSerializableSortedDictionary<double, SpreadBaseColor>
        m_dictColorSpread = new XmlSerializableSortedDictionary<double, SpreadBaseColor>();

        [DataMember(Name = "description")]
        public string Description = "";


        public ColorScaleSetting()
        {
        }

        /// <summary>
        /// Stützpunkte des Farbverlaufs (Position -> Farbe).
        /// </summary>
        public XmlSerializableSortedDictionary<double, SpreadBaseColor> ColorSpreadDictionary
        {
            get { return this.m_dictColorSpread; }
        }

        /// <summary>
        /// An existing point at the same position is replaced. False is returned only if the
        /// dictionary throws.
        /// </summary>
        public bool InsertSpreadBasePoint(double spreadPosition, SpreadBaseColor spreadBaseColor)
        {
            try
            {
                if (m_dictColorSpread.ContainsKey(spreadPosition))
                    m_dictColorSpread.Remove(spreadPosition);
                m_dictColorSpread.Add(spreadPosition, spreadBaseColor);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public List<ColorPoint> GetColorPointList()
        {
            // The keys are sorted, so the last one is the largest position. An empty scale makes
            // the index -1 and throws.
            double maxCount =m_dictColorSpread.Keys.ToList()[m_dictColorSpread.Count - 1];
            List<ColorPoint> retCollection = new List<ColorPoint>();
            foreach (double key in m_dictColorSpread.Keys)
            {
                SpreadBaseColor color = m_dictColorSpread[key];
                // Positions are normalised to the largest one, e.g. keys 0, 50 and 200 give 0,
                // 0.25 and 1.
                double colorPos = key/maxCount;
                ColorPoint point = new ColorPoint(color.RedShareDouble, color.GreenShareDouble, color.BlueShareDouble, colorPos);
                retCollection.Add(point);
            }
            return retCollection;
        }

        public double MaxSpreadBaseColorPosition
        {
            // Last() throws on an empty scale.
            get{return this.ColorSpreadDictionary.Keys.ToList().Last();}
        }

        public XmlSchema GetSchema()
        {
            return null;
        }
        public void ReadXml(XmlReader reader)
        {
            XmlSerializer xmlSer = new XmlSerializer(typeof(XmlSerializableSortedDictionary<double, SpreadBaseColor>));
            // Checked before ReadStartElement; an empty element leaves the current dictionary as
            // it was.
            Boolean isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!isEmptyElement)
            {
                // The deserialised dictionary replaces the existing one instead of being merged
                // into it, and Description is not read back.
                m_dictColorSpread = (XmlSerializableSortedDictionary<double, SpreadBaseColor>)xmlSer.Deserialize(reader);
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer xmlSer = new XmlSerializer(typeof(XmlSerializableSortedDictionary<double, SpreadBaseColor>));
            // Only the dictionary is written; Description is not part of the XML output.
            xmlSer.Serialize(writer, m_dictColorSpread);
        }
    }
}
