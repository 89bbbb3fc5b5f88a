/*
 * Numeric wrapper that keeps whatever numeric value it was built from, boxed, and reads it back as
 * a double through Value on every use. Construction and implicit conversion from the common
 * integer and floating types keep the original type, which only the parameterless ToString shows.
 * Equality, ordering, hashing, formatting and XML all work on the double. The As* methods and the
 * conversions out go through Convert, so integer results are rounded and can overflow. Writing
 * through Numeric or ReadXml replaces the stored value with a double.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Common
{
    [Serializable]
    public struct Number : INumeric, IXmlSerializable, IFormattable, IComparable, IComparable<Number>, IEquatable<Number>
    {
        private Object _Value;

        #region overrides
        public int CompareTo(Number other)
        {
            return this.Value.CompareTo(other.Value);
        }
        public bool Equals(Number other)
        {
            // Compared as doubles, so an Int32 2 and a Double 2.0 are equal.
            return (this.Value) == other.Value;
        }
        public override string ToString()
        {
            // Uses the stored type's own formatting. On a default Number _Value is null, which
            // prints as 0, as Value reads.
            return (this._Value ?? 0).ToString();
        }
        public int CompareTo(object obj)
        {
            // Anything that cannot be cast to Number compares as 0, the same result as an equal
            // value.
            if (obj.IsCastableTo<Number>())
                return this.Value.CompareTo(obj.CastTo<Number>().Value);
            return 0;
        }
        public override bool Equals(object obj)
        {
            if (obj.IsCastableTo<Number>())
                return Object.Equals(this.Value, obj.CastTo<Number>().Value);
            return false;
        }
        public override int GetHashCode()
        {
            // Hashes the double, matching Equals, which also compares doubles.
            return this.Value.GetHashCode();
        }

        public string ToString(IFormatProvider provider)
        {
            // Formatting goes through the double, not the stored type, unlike the parameterless
            // ToString.
            return this.Value.ToString(provider);
        }
        public string ToString(string format)
        {
            return this.Value.ToString(format);
        }
        public string ToString(string format, IFormatProvider provider)
        {
            return this.Value.ToString(format, provider);
        }
        #endregion

        #region value
        public double Value
        {
            // Converted on every read. The private setter stores a boxed double.
            get { return Convert.ToDouble(_Value); }
            private set { _Value = value; }
        }

        /// <summary>
        /// AsInt16, AsInt32 and AsInt64 round to the nearest integer with ties to even, so 2.5
        /// gives 2 and 3.5 gives 4. Values outside the target range throw OverflowException.
        /// </summary>
        public Int16 AsInt16()
        {
            return Convert.ToInt16(this.Value);
        }
        public Int32 AsInt32()
        {
            return Convert.ToInt32(this.Value);
        }
        public Int64 AsInt64()
        {
            return Convert.ToInt64(this.Value);
        }
        public double AsDouble()
        {
            return Convert.ToDouble(this.Value);
        }
        public Single AsSingle()
        {
            return Convert.ToSingle(this.Value);
        }
        public Decimal AsDecimal()
        {
            return Convert.ToDecimal(this.Value);
        }

        #endregion

        #region implicit casting
        public Number(Int16 value)
        {
            _Value = value;
        }
        public Number(Int64 value)
        {
            _Value = value;
        }
        public Number(Single value)
        {
            _Value = value;
        }
        public Number(Double value)
        {
            _Value = value;
        }
        public Number(Int32 value)
        {
            _Value = value;
        }
        public Number(Decimal value)
        {
            _Value = value;
        }

        public static implicit operator Number(Int16 value)
        {
            return new Number(value);
        }
        public static implicit operator Number(Int64 value)
        {
            return new Number(value);
        }
        public static implicit operator Number(Decimal value)
        {
            return new Number(value);
        }
        public static implicit operator Number(Double value)
        {
            return new Number(value);
        }
        public static implicit operator Number(Single value)
        {
            return new Number(value);
        }
        public static implicit operator Number(Int32 value)
        {
            return new Number(value);
        }

        /// <summary>
        /// Conversions out are implicit even for integer targets, which round the same way the As*
        /// methods do.
        /// </summary>
        public static implicit operator Double(Number value)
        {
            return value.AsDouble();
        }
        public static implicit operator Single(Number value)
        {
            return value.AsSingle();
        }
        public static implicit operator Decimal(Number value)
        {
            return value.AsDecimal();
        }
        public static implicit operator Int64(Number value)
        {
            return Convert.ToInt64(value.Value);
        }
        public static implicit operator Int16(Number value)
        {
            return Convert.ToInt16(value.Value);
        }
        public static implicit operator Int32(Number value)
        {
            return Convert.ToInt32(value.Value);
        }
        #endregion

        #region INumeric
        public Number Numeric
        {
            get
            {
                // Returns a new Number holding the double, not this instance's original stored
                // type.
                return (Number)this.Value;
            }

            set
            {
                this.Value = (double)value;
            }
        }
        #endregion

        #region XmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // The empty flag must be read before ReadStartElement, because that call moves past
            // the wrapper element.
            reader.MoveToContent();
            var isEmptyElement = reader.IsEmptyElement;

            // read the value
            reader.ReadStartElement();

            // An empty wrapper element has no Value child and no end tag, so the number is left as
            // it was, which is zero for a fresh instance.
            if (!isEmptyElement)
            {
                //<Value>2.0</Value>
                this.Value = double.Parse(reader.ReadElementContentAsString("Value", reader.NamespaceURI), CultureInfo.InvariantCulture);

                // read the end element
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Writes the double in invariant culture, so 2.5 becomes &lt;Value&gt;2.5&lt;/Value&gt;,
        /// matching the invariant parse in ReadXml.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            //<Value>2.0</Value>
            writer.WriteElementString("Value", this.Value.ToString(CultureInfo.InvariantCulture));
        }
        #endregion
    }
}
