using System.Text;

namespace Utils
{
    public static class StringUtil
    {
        private static readonly int[] s_romanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
        private static readonly string[] s_romanDigits = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

        /// <summary>
        /// Pads s with '0' on the left to the given width ("5", 2 gives "05").
        /// </summary>
        public static string WrapZeroFront(string s, int width)
        {
            return (s ?? string.Empty).PadLeft(width, '0');
        }

        /// <summary>
        /// The Roman numeral of a positive number (4 gives "IV"); other numbers as digits.
        /// </summary>
        public static string ToRoman(int number)
        {
            if (number <= 0)
            {
                return number.ToString();
            }
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < s_romanValues.Length; i++)
            {
                while (number >= s_romanValues[i])
                {
                    result.Append(s_romanDigits[i]);
                    number -= s_romanValues[i];
                }
            }
            return result.ToString();
        }
    }
}
