using System;

namespace Common
{
    /// <summary>
    /// Represents a computer data size
    /// </summary>
    [Serializable]
    public struct DataSize : INumeric
    {
        /// <summary>
        /// Represents the size in bits
        /// </summary>
        private Number bits;

        /// <summary>
        /// Gets/Sets the bits value
        /// </summary>
        public Number Numeric
        {
            get
            {
                return TotalBits;
            }
            set
            {
                bits = value;
            }
        }

        /// <summary>
        /// Returns a string representation of the size with most significant data size (GB, MB, KB, TB or bytes).
        /// </summary>
        /// <returns>
        /// The <see cref="string"/> representation of this instance.
        /// </returns>
        public override string ToString()
        {
            // The largest unit holding at least one whole unit; for example, 512 MB prints as
            // "512 MB" and 0 as "0 bytes".
            return TotalTerabytes.Value >= 1 ? ToString("tb") : TotalGigabytes.Value >= 1 ? ToString("gb") : TotalMegaBytes.Value >= 1 ? ToString("mb") : TotalKilobytes.Value >= 1 ? ToString("kb") : ToString("b");
        }

        /// <summary>
        /// Creates a size from a string, i.e. 32 MB, or 1 GB. Returns 0 if value cannot be parsed, throws an <exception cref="InvalidCastException"></exception> if the input value cannot be converted..
        /// </summary>
        public static DataSize FromString(string input)
        {
            // The number is taken from the raw input, and input with no number becomes 0 of the
            // matched unit.
            var number = input.ToNumeric() ?? 0;

            // Units are matched as lowercase substrings, so "MB", "Mb" and "mb" are treated alike.
            input = input.ToLower();

            // "bytes" is checked first and the units follow in a fixed order; the first unit found
            // wins. For example, "32 MB" gives 32 * 1024 * 1024 * 8 = 268,435,456 bits.
            if (input.Contains("bytes"))
            {
                return FromBytes(number);
            }

            if (input.Contains("kb"))
            {
                return FromKilobytes(number);
            }

            if (input.Contains("mb"))
            {
                return FromMegabytes(number);
            }

            if (input.Contains("gb"))
            {
                return FromGigabytes(number);
            }

            if (input.Contains("tb"))
            {
                return FromTerabytes(number);
            }

            // Input containing none of the unit names throws, even when it holds a valid number.
            throw new InvalidCastException("Input string cannot convert to 'Size'");
        }

        /// <summary>
        /// Gets the total amount of terabytes contained in this instance
        /// </summary>
        public Number TotalTerabytes
        {
            get
            {
                // The divisor is 8 * 1024^4 bits per terabyte, so the units are binary (1 TB =
                // 1024 GB).
                return bits / (8d * 1024 * 1024 * 1024 * 1024);
            }
        }

        /// <summary>
        /// Gets the total amount of gigabytes contained in this instance
        /// </summary>
        public Number TotalGigabytes
        {
            get
            {
                return bits / (8d * 1024 * 1024 * 1024);
            }
        }

        /// <summary>
        /// Gets the total amount megabytes contained in this instance
        /// </summary>
        public Number TotalMegaBytes
        {
            get
            {
                return bits / (8d * 1024 * 1024);
            }
        }

        /// <summary>
        /// Gets the total amount kilobytes contained in this instance
        /// </summary>
        public Number TotalKilobytes
        {
            get
            {
                return bits / (8d * 1024);
            }
        }

        /// <summary>
        /// Gets the total amount of bytes contained in this instance
        /// </summary>
        public Number TotalBytes
        {
            get
            {
                return bits / 8d;
            }
        }

        /// <summary>
        /// Gets the total amount of bits contained in this instance
        /// </summary>
        public Number TotalBits
        {
            get
            {
                return bits;
            }
        }

        /// <summary>
        /// Adds the specified input size to the size of this instance
        /// </summary>
        public void Add(DataSize input)
        {
            // This mutates the struct, so calling it on a copy, such as a value read from a
            // property, leaves the original unchanged.
            bits = bits + input.TotalBits;
        }

        /// <summary>
        /// Adds the sepcified amount of bits to the size of this instance
        /// </summary>
        public void AddBits(Number bits)
        {
            Add(FromBits(bits));
        }

        /// <summary>
        /// Adds the specified amount of bytes to the size of this instance
        /// </summary>
        public void AddBytes(Number bytes)
        {
            Add(FromBytes(bytes));
        }

        /// <summary>
        /// Adds the specified amount of kilobytes to the size of this instance
        /// </summary>
        public void AddKilobytes(Number kilobytes)
        {
            Add(FromKilobytes(kilobytes));
        }

        /// <summary>
        /// Adds the specified amount of megabytes to the size of this instance
        /// </summary>
        public void AddMegabytes(Number mb)
        {
            Add(FromMegabytes(mb));
        }

        /// <summary>
        /// Adds the specified amount of gigabytes to the size of this instance
        /// </summary>
        public void AddGigabytes(Number gb)
        {
            Add(FromGigabytes(gb));
        }

        /// <summary>
        /// Allows format specific string repretenstation through a format given.
        /// </summary>
        public string ToString(string format)
        {
            // The format is case-insensitive; "b" gives bytes, and any unrecognised format falls
            // back to GB.
            switch (format.ToLower())
            {
                case "tb":
                    // "0.##" keeps at most two decimals and drops trailing zeros; for example, 1.5
                    // TB prints as "1.5 TB".
                    return $"{TotalTerabytes.ToString("0.##")} TB";
                case "mb":
                    return $"{TotalMegaBytes.ToString("0.##")} MB";
                case "kb":
                    return $"{TotalKilobytes.ToString("0.##")} KB";
                case "b":
                    return $"{TotalBytes.ToString("0.##")} bytes";
                default:
                    return $"{TotalGigabytes.ToString("0.##")} GB";
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSize"/> struct.
        /// </summary>
        DataSize(Number bits)
        {
            // The constructor is private, so every instance is built through the From* factories,
            // which convert to bits.
            this.bits = bits;
        }

        /// <summary>
        /// Creates a size from the specified amount of bits
        /// </summary>
        public static DataSize FromBits(Number bits)
        {
            return new DataSize(bits);
        }

        /// <summary>
        /// Creates a size from the specified amount of bytes
        /// </summary>
        public static DataSize FromBytes(Number bytes)
        {
            return new DataSize(bytes * 8d);
        }

        /// <summary>
        /// Creates a size from the specified amount of megabytes
        /// </summary>
        public static DataSize FromMegabytes(Number mb)
        {
            return new DataSize(mb * (1024d * 1024 * 8));
        }

        /// <summary>
        /// Creates a size from the specified amount of kilobytes
        /// </summary>
        public static DataSize FromKilobytes(Number kb)
        {
            return new DataSize(kb * (1024d * 8));
        }

        /// <summary>
        /// Creates a size from the specified amount of gigabytes
        /// </summary>
        public static DataSize FromGigabytes(Number gb)
        {
            return new DataSize(gb * (1024d * 1024 * 1024 * 8));
        }

        /// <summary>
        /// Creates a size from the specified amount of terabytes
        /// </summary>
        public static DataSize FromTerabytes(Number tb)
        {
            return new DataSize(tb * (1024d * 1024 * 1024 * 1024 * 8));
        }

        /// <summary>
        /// Creates a combined data size from all the specified sizes.
        /// </summary>
        public static DataSize Combine(params DataSize[] toCombine)
        {
            // An empty argument list gives a zero size.
            var combined = new DataSize(0);
            foreach (var size in toCombine)
            {
                combined = new DataSize(size.TotalBits + combined.TotalBits);
            }
            return combined;
        }

        /// <summary>
        /// Returns the result of adding the two specific sizes
        /// </summary>
        public static DataSize operator +(DataSize c1, DataSize c2)
        {
            var bits = c1.TotalBits + c2.TotalBits;
            return DataSize.FromBits(bits);
        }

        /// <summary>
        /// Returns the result of subtracting the two specific sizes
        /// </summary>
        public static DataSize operator -(DataSize c1, DataSize c2)
        {
            var bits = c1.TotalBits - c2.TotalBits;
            return DataSize.FromBits(bits);
        }

        /// <summary>
        /// Returns the result of dividing the two specific sizes
        /// </summary>
        public static DataSize operator /(DataSize c1, DataSize c2)
        {
            // The result is the raw quotient of the two bit counts, stored as bits.
            var bits = c1.TotalBits/c2.TotalBits;
            return DataSize.FromBits(bits);
        }

        /// <summary>
        /// Returns the result of multiplying the two specific sizes
        /// </summary>
        public static DataSize operator *(DataSize c1, DataSize c2)
        {
            var bits = c1.TotalBits*c2.TotalBits;
            return DataSize.FromBits(bits);
        }

        /// <summary>
        /// Returns a value indicatng whether the first specified <see cref="DataSize"/> instance is
        /// smaller than the second <see cref="DataSize"/>.
        /// </summary>
        public static bool operator <(DataSize c1, DataSize c2)
        {
            // All comparisons use the total bit count, so the unit a size was created with makes
            // no difference.
            return c1.TotalBits < c2.TotalBits;
        }

        /// <summary>
        /// Returns a value indicatng whether the first specified <see cref="DataSize"/> instance is
        /// larger than the second <see cref="DataSize"/>.
        /// </summary>
        public static bool operator >(DataSize c1, DataSize c2)
        {
            return c1.TotalBits > c2.TotalBits;
        }

        /// <summary>
        /// Returns a value indicatng whether the first specified <see cref="DataSize"/> instance is
        /// equal to the second <see cref="DataSize"/>.
        /// </summary>
        public static bool operator ==(DataSize c1, DataSize c2)
        {
            return c1.TotalBits == c2.TotalBits;
        }

        /// <summary>
        /// Returns a value indicatng whether the first specified <see cref="DataSize"/> instance is
        /// not equal to the second <see cref="DataSize"/>.
        /// </summary>
        public static bool operator !=(DataSize c1, DataSize c2)
        {
            return c1.TotalBits != c2.TotalBits;
        }

    }
}
