using System;
using System.Text.RegularExpressions;

namespace Mobile.Validation
{
    /// <summary>
    /// The ISO 6346 container number check: a three-letter owner code, the category letter U, J or
    /// Z, a six-digit serial number and a check digit. Item1 tells whether the number is valid and
    /// Item2 says why not.
    /// </summary>
    public static class ISO6346
    {
        private static readonly Regex Shape = new Regex("^[A-Z]{3}[UJZ][0-9]{7}$");

        public static Tuple<bool, string> Validate(string containerNumber)
        {
            if (containerNumber == null || !Shape.IsMatch(containerNumber))
            {
                return Tuple.Create(false, "A container number is 3 capital letters, U, J or Z, and 7 digits");
            }

            var sum = 0;
            for (var i = 0; i < 10; i++)
            {
                sum += CharacterValue(containerNumber[i]) << i;
            }

            var checkDigit = sum % 11 % 10;
            return checkDigit == containerNumber[10] - '0'
                ? Tuple.Create(true, (string)null)
                : Tuple.Create(false, $"The check digit should be {checkDigit}");
        }

        /// <summary>
        /// Digits count as themselves; letters count from 10 for A upwards, skipping the multiples
        /// of 11.
        /// </summary>
        private static int CharacterValue(char c)
        {
            if (char.IsDigit(c))
            {
                return c - '0';
            }

            var value = 10 + (c - 'A');
            return value + (value - 1) / 10;
        }
    }
}
