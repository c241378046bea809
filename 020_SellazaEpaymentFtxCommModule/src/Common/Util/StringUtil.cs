/*
 * String helpers: one cuts out the text between two ordinal markers, and one groups long codes
 * into blocks of three from the right.
 */
using System;

namespace Sellaza.Epayment.Ftx.CommModule.Common.Util
{
    public static class StringUtil
    {
        public static string ExtractSubString(this string str, string start, string end, int startIndex = 0)
        {
            var msgStartIndex = str.IndexOf(start, startIndex, StringComparison.Ordinal);
            if (msgStartIndex == -1)
            {
                return null;
            }
            // The end search starts at the start marker itself, not after it. With "abc", start
            // "ab" and end "b", the end is found at 1, which is inside the start marker, and the
            // check below returns null.
            var msgEndIndex = str.IndexOf(end, Math.Max(msgStartIndex, startIndex), StringComparison.Ordinal);
            if (msgEndIndex == -1)
            {
                return null;
            }

            msgStartIndex += start.Length;
            if (msgStartIndex > msgEndIndex)
            {
                return null;
            }

            // Example: "x[a]y" with "[" and "]" gives start 1 and end 3. The start then moves to
            // 2, so the result is "a".
            return str.Substring(msgStartIndex, msgEndIndex - msgStartIndex);
        }

        /// <summary>
        /// Codes with more than 5 characters are split into groups of
        /// 3 characters, counted from the end, separated by a blank.
        /// </summary>
        public static string FormatLongChallengeCode(string code)
        {
            if (code.Length > 5)
            {
                char[] codeArray = code.ToCharArray();
                Array.Reverse(codeArray);
                code = new string(codeArray);
                // The step is 4 because each inserted blank shifts the next group by one.
                // "87654321" becomes "876 543 21", and reversing it gives "12 345 678". Codes of 5
                // characters or fewer are returned unchanged.
                for (int i = 3; i < code.Length; i += 4)
                {
                    code = code.Insert(i, " ");
                }
                codeArray = code.ToCharArray();
                Array.Reverse(codeArray);
                code = new string(codeArray);
            }
            return code;
        }
    }
}
