using System.Linq;
using System.Text;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace FTP.Shared.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Decomposes the string, drops combining marks, then passes each remaining character
        /// through customFolding. For example, "é" becomes "e".
        /// </summary>
        public static string RemoveDiacritics(this string str, bool compatNorm, Func<char, char> customFolding)
        {
            var sb = new StringBuilder();
            foreach (var c in RemoveDiacriticsEnum(str, compatNorm, customFolding))
            {
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// With identity folding, only the marks are removed.
        /// </summary>
        public static string RemoveDiacritics(this string str, bool compatNorm)
        {
            return str.RemoveDiacritics(compatNorm, c => c);
        }

        static IEnumerable<char> RemoveDiacriticsEnum(string str, bool compatNorm, Func<char, char> customFolding)
        {
            // FormKD also folds compatibility characters, so the "ﬁ" ligature becomes "f" and "i".
            // FormD keeps them as they are.
            var normStr = str.Normalize(compatNorm ? NormalizationForm.FormKD : NormalizationForm.FormD);
            foreach (var c in normStr)
            {                
                var uc = CharUnicodeInfo.GetUnicodeCategory(c);
                // Decomposition moves accents into these mark categories, so skipping them leaves
                // only the base letters.
                if (uc == UnicodeCategory.NonSpacingMark || uc == UnicodeCategory.SpacingCombiningMark || uc == UnicodeCategory.EnclosingMark)
                {
                    continue;
                }
                yield return customFolding(c);
            }
        }

        private static IEnumerable<char> RemoveDiacriticsEnum(string str, bool compatNorm)
        {
            return str.RemoveDiacritics(compatNorm, c => c);
        }

        /// <summary>
        /// Returns the left part of the string.
        /// </summary>
        public static string Left(this string value, int maxLength)
        {
            // Check if the value is valid
            if (string.IsNullOrEmpty(value)) return value;

            // Set the maxLength to a non negative value. 
            maxLength = Math.Abs(maxLength);

            // Return the substring.
            return (value.Length <= maxLength
                ? value
                : value.Substring(0, maxLength)
                );
        }

        /// <summary>
        /// Returns the right part of the string.
        /// </summary>
        public static string Right(this string sValue, int iMaxLength)
        {
            //Check if the value is valid
            if (string.IsNullOrEmpty(sValue))
            {
                //Set valid empty string as string could be null
                sValue = string.Empty;
            }
            else if (sValue.Length > iMaxLength)
            {
                //Make the start index at the end of the string minus the maximum length defined
                int startIndex = sValue.Length - iMaxLength;

                //Return the substring from the defined startIndex
                sValue = sValue.Substring(startIndex, iMaxLength);
            }

            // Null comes back as an empty string here, while Left returns null unchanged. For
            // example, Right("report.txt", 3) gives "txt".
            return sValue;
        }
    }
}
