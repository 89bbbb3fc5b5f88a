using System;

namespace Common
{
    /// <summary>
    /// Define a struct for createing percentages.
    /// </summary>
    public struct Percentage
    {
        /// <summary>
        /// Holds the percentage as a plain number, so 50 means 50%, not 0.5.
        /// </summary>
        private Number Value { get; set; }

        /// <summary>
        /// Round a percentage
        /// </summary>
        /// 
        /// <param name="decimalPlaces">The number of decimal places to round the percentage to.</param>
        /// 
        /// <returns>A newly rounded percentage</returns>
        public Percentage Round(int decimalPlaces)
        {
            return new Percentage(System.Math.Round(Value.Value, decimalPlaces));
        }

        /// <summary>
        /// Return this percentage unchanged
        /// </summary>
        /// 
        /// <returns>This percentage</returns>
        public Percentage Safe()
        {
            return this;
        }

        /// <summary>
        /// The string representing the formatted percentage
        /// </summary>
        /// 
        /// <returns>Formatted in {string}%</returns>
        public override string ToString()
        {
            return string.Format("{0}%", Value);
        }

        public Percentage(Number value)
            : this()
        {
            this.Value = value;
        }

        /// <summary>
        /// Determine the difference between two numbers a percentage
        /// </summary>
        /// 
        /// <param name="first">The first number</param>
        /// <param name="second">The second number</param>
        /// 
        /// <returns>The percentage different between both numbers</returns>
        public static Percentage Difference(Number first, Number second)
        {
            // Difference is measured relative to the smaller value: 50 and 75 give (75-50)/50*100
            // = 50%. A min of 0 divides by zero.
            var min = System.Math.Min(first.Value, second.Value);
            var max = System.Math.Max(first.Value, second.Value);

            return (Percentage)(((max - min) / min) * 100);
        }

        /// <summary>
        /// Determine the percentage of a number
        /// </summary>
        /// 
        /// <param name="main">The main numbet</param>
        /// <param name="second">The number to work out the percentage of</param>
        /// 
        /// <returns>The percentage of the second number</returns>
        public static Percentage Of(Number main, Number second)
        {
            // main as a percentage of second: 25 of 200 gives 12.5%.
            return (Percentage)((main.Value / second.Value) * 100);
        }

        /// <summary>
        /// Find a percentage of a number
        /// </summary>
        /// 
        /// <param name="number">The number to find the percentage of</param>
        /// <param name="percentage">The percentage to be expected.</param>
        /// 
        /// <returns>The number of the percentage within the number provided.</returns>
        public static float Find(Number number, Percentage percentage)
        {
            // Computed in double, since the arithmetic operators truncate to int; 12.5% of 200 is
            // 25.
            return (float)(number.Value * percentage.Value.Value / 100);
        }

        public static implicit operator Percentage(decimal value)
        {
            return new Percentage(value);
        }

        public static implicit operator Percentage(double value)
        {
            return new Percentage(value);
        }

        public static implicit operator Percentage(float value)
        {
            return new Percentage(value);
        }

        public static implicit operator Percentage(int value)
        {
            return new Percentage(value);
        }

        public static implicit operator double(Percentage value)
        {
            return value.Value;
        }

        public static implicit operator float(Percentage value)
        {
            return (float)value.Value;
        }

        /// <summary>
        /// Both operands are truncated to int before the operation, so fractional parts are lost.
        /// </summary>
        public static Percentage operator +(Percentage c1, Percentage c2)
        {
            return (Percentage)((int)c1.Value + (int)c2.Value);
        }

        public static Percentage operator -(Percentage c1, Percentage c2)
        {
            return (Percentage)((int)c1.Value - (int)c2.Value);
        }

        public static Percentage operator *(Percentage c1, Percentage c2)
        {
            return (Percentage)((int)c1.Value * (int)c2.Value);
        }

        /// <summary>
        /// Integer division: dividing by a percentage below 1 truncates to zero and throws.
        /// </summary>
        public static Percentage operator /(Percentage c1, Percentage c2)
        {
            return (Percentage)((int)c1.Value / (int)c2.Value);
        }

        public static bool operator <(Percentage c1, Percentage c2)
        {
            return (int)c1.Value < (int)c2.Value;
        }

        public static bool operator >(Percentage c1, Percentage c2)
        {
            return (int)c1.Value > (int)c2.Value;
        }

        /// <summary>
        /// Equality truncates to int, so 1.2 == 1.8 is true here, while Equals compares the full
        /// values and returns false.
        /// </summary>
        public static bool operator ==(Percentage c1, Percentage c2)
        {
            return (int)c1.Value == (int)c2.Value;
        }

        public static bool operator !=(Percentage c1, Percentage c2)
        {
            return (int)c1.Value != (int)c2.Value;
        }

        public static bool operator <(double c1, Percentage c2)
        {
            return c1 < c2.Value;
        }

        public static bool operator >(double c1, Percentage c2)
        {
            return c1 > c2.Value;
        }

        public static bool operator ==(double c1, Percentage c2)
        {
            return c1 == c2.Value;
        }

        public static bool operator !=(double c1, Percentage c2)
        {
            return c1 != c2.Value;
        }

        /// <summary>
        /// Compares untruncated values, unlike the == operator.
        /// </summary>
        public bool Equals(Percentage other)
        {
            return other.Value.Equals(this.Value);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj.GetType() != typeof(Percentage))
            {
                return false;
            }

            return this.Equals((Percentage)obj);
        }

        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }
    }
}
