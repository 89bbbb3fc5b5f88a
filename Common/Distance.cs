/*
 * Length value kept as a single millimetre count in a Number, with every other unit derived from
 * it when read. The From* factories chain down through the smaller metric units to millimetres,
 * and the Total* properties chain back up. FromString picks a factory by looking for a unit code
 * in the text. Arithmetic, Add and Combine work on the raw millimetre doubles, and ToString
 * chooses kilometres, metres or centimetres by size. A default Distance reads as zero, because an
 * unset Number reads as 0.
 */
using System;
using System.Globalization;

namespace Common
{
    [Serializable]
    public struct Distance : INumeric
    {
        private Number millimetres;

        /// <summary>
        /// Numeric exposes the raw millimetre count, so reading and writing it both work in
        /// millimetres.
        /// </summary>
        public Number Numeric
        {
            get
            {
                return this.TotalMillimetres;
            }

            set { this.millimetres = value; }
        }

        public override string ToString()
        {
            // Picks the largest unit that gives at least 1: 2500 m prints in the km form as 2.5,
            // and 0.5 m prints as 50 cm. Exactly zero prints in metres, not centimetres.
            if (this.TotalKilometres >= 1)
                return this.ToString("km");
            if (this.TotalMetres >= 1 || this.TotalKilometres == 0)
                return this.ToString("m");
            return this.ToString("cm");
        }

        #region statics
        public static Distance FromString(string input)
        {
            // When ToNumeric yields null, the value falls back to 0.
            double value = input.ToNumeric() ?? 0;

            input = input.ToLower();
            // The first unit code found wins, so codes that contain "m" (mm, cm, km, mi) are
            // tested before the bare "m": "3 km" gives FromKilometres(3). Text with none of the
            // codes throws InvalidCastException.
            if (input.Contains("mm")) return FromMillimetres(value);
            if (input.Contains("cm")) return FromCentimetres(value);
            if (input.Contains("km")) return FromKilometres(value);
            if (input.Contains("mi")) return FromMiles(value);
            if (input.Contains("yd")) return FromYards(value);
            if (input.Contains("m")) return FromMetres(value);

            throw new InvalidCastException("Input string cannot convert to 'Distance'");
        }
        #endregion

        #region totals
        /// <summary>
        /// Each total derives from the next smaller one, so every conversion starts from the stored
        /// millimetres: 2,500,000 mm is 250,000 cm, 2,500 m and 2.5 km.
        /// </summary>
        public Number TotalYards
        {
            get
            {
                return TotalMetres * 1.09361;
            }
        }
        public Number TotalMiles
        {
            get
            {
                return TotalKilometres * 0.62137;
            }
        }
        public Number TotalKilometres
        {
            get
            {
                return TotalMetres / 1000d;
            }
        }
        public Number TotalMetres
        {
            get
            {
                return TotalCentimetres / 100d;
            }
        }
        public Number TotalCentimetres
        {
            get
            {
                return millimetres / 10d;
            }
        }

        public Number TotalMillimetres
        {
            get
            {
                return millimetres;
            }
        }
        #endregion

        #region add
        public void Add(Distance input)
        {
            // Added as doubles, so 1.7 mm + 1.7 mm gives 3.4 mm. Being a struct method, it changes
            // only the variable it is called on.
            millimetres = millimetres.Value + input.TotalMillimetres.Value;
        }

        public void AddMillimetres(Number mm)
        {
            // All Add* helpers go through Add, keeping fractional millimetres.
            this.Add(Distance.FromMillimetres(mm));
        }
        public void AddCentimetres(Number cm)
        {
            this.Add(Distance.FromCentimetres(cm));
        }
        public void AddMetres(Number m)
        {
            this.Add(Distance.FromMetres(m));
        }
        public void AddKilometres(Number km)
        {
            this.Add(Distance.FromKilometres(km));
        }
        public void AddMiles(Number Mi)
        {
            this.Add(Distance.FromMiles(Mi));
        }
        public void AddYards(Number yd)
        {
            this.Add(Distance.FromYards(yd));
        }
        #endregion

        #region to string
        /// <summary>
        /// Returns a string representation of the 
        /// Distance in a given length unit: 
        /// millimeters (mm), centimeters (cm),
        /// meters (m), or kilometers (km), or
        /// in English measurments: miles(mi), or
        /// yards(yd).
        /// Example:
        /// ToString("km", "N3")
        /// </summary>
        /// <param name="unit">"mi" - miles,
        ///                    "yd" - yards,
        ///                    "mm" - milimeters,
        ///                    "cm" - centimeters,
        ///                     "m" - meters,
        ///                    "km" - kilometers</param>
        public String ToString(String unit, String format, IFormatProvider provider)
        {
            // Units match case-insensitively, and an unrecognised unit falls back to kilometres.
            switch (unit.ToLower())
            {
                case "mi":
                    return TotalMiles.ToString(format, provider) + " mi";
                case "yd":
                    return TotalYards.ToString(format, provider) + " yd";
                case "km":
                    return TotalKilometres.ToString(format, provider) + " km";
                case "m":
                    return TotalMetres.ToString(format, provider) + " m";
                case "cm":
                    return TotalCentimetres.ToString(format, provider) + " cm";
                case "mm":
                    return TotalMillimetres.ToString(format, provider) + " mm";
                default:
                    return TotalKilometres.ToString(format, provider) + " km";
            }
        }

        public string ToString(String unit, String format)
        {
            // Uses the current culture, so the decimal separator follows the running thread's
            // culture.
            return this.ToString(unit, format, CultureInfo.CurrentCulture);
        }

        public String ToString(String unit)
        {
            // The default format "0.##" keeps at most two decimals and drops trailing zeros: 1.5
            // prints as "1.5" and 2 as "2".
            return ToString(unit, "0.##");
        }
        #endregion

        #region constructors
        /// <summary>
        /// Private, so values are built only through the static factories, Combine and the
        /// operators.
        /// </summary>
        private Distance(Number millimetres)
        {
            this.millimetres = millimetres;
        }
        #endregion

        #region statics
        public static Distance FromMillimetres(Number mm)
        {
            return new Distance(mm);
        }
        public static Distance FromCentimetres(Number cm)
        {
            // Each factory scales to the next smaller unit: FromKilometres(2) passes 2000 m, then
            // 200,000 cm, and finally 2,000,000 mm to the constructor.
            return new Distance(cm * 10d);
        }
        public static Distance FromMetres(Number m)
        {
            return FromCentimetres(m * 100d);
        }
        public static Distance FromKilometres(Number km)
        {
            return FromMetres(km * 1000d);
        }
        public static Distance FromMiles(Number Mi)
        {
            // Miles go through kilometres and yards through metres, dividing by the per-unit
            // factor rather than multiplying.
            return FromKilometres(Mi / 0.621371);
        }
        public static Distance FromYards(Number yd)
        {
            return FromMetres(yd / 1.09361);
        }

        public static Distance Combine(params Distance[] toCombine)
        {
            // Starts from zero, so an empty array gives zero. Like Add, this keeps fractional
            // millimetres.
            var retVal = new Distance(0);

            foreach (Distance d in toCombine)
            {
                retVal = new Distance(d.TotalMillimetres.Value + retVal.TotalMillimetres.Value);
            }

            return retVal;
        }
        #endregion

        #region operators
        public static Distance operator +(Distance c1, Distance c2)
        {
            return Distance.FromMillimetres(c1.TotalMillimetres.Value + c2.TotalMillimetres.Value);
        }
        public static Distance operator -(Distance c1, Distance c2)
        {
            return Distance.FromMillimetres(c1.TotalMillimetres.Value - c2.TotalMillimetres.Value);
        }
        public static Distance operator /(Distance c1, Distance c2)
        {
            // Division and multiplication combine the raw millimetre counts and label the result
            // as millimetres: 6 mm / 3 mm gives 2 mm. A zero divisor follows double rules and
            // gives infinity or NaN instead of throwing.
            return Distance.FromMillimetres(c1.TotalMillimetres.Value / c2.TotalMillimetres.Value);
        }
        public static Distance operator *(Distance c1, Distance c2)
        {
            return Distance.FromMillimetres(c1.TotalMillimetres.Value * c2.TotalMillimetres.Value);
        }

        public static bool operator <(Distance c1, Distance c2)
        {
            return c1.TotalMillimetres < c2.TotalMillimetres;
        }
        public static bool operator >(Distance c1, Distance c2)
        {
            return c1.TotalMillimetres > c2.TotalMillimetres;
        }
        public static bool operator ==(Distance c1, Distance c2)
        {
            return c1.TotalMillimetres == c2.TotalMillimetres;
        }
        public static bool operator !=(Distance c1, Distance c2)
        {
            return !(c1.TotalMillimetres == c2.TotalMillimetres);
        }
        #endregion
    }
}
