using System;
using Diacritics.Extensions;
using System.Text.RegularExpressions;

namespace Ixriren.Api.Common
{
    public static class StringExtentions
    {
        /// <summary>
        /// Generates a slug in C#.net by replacing any extra spaces, high ascii (unicode) characters and non alphanumeric characters to -.
        /// and finally converting the string to Lowercase.This can be used to generate meaningful url’s especially helpful in blogging systems.
        /// </summary>
        /// <param name="phrase"></param>
        /// <returns></returns>
        public static string GenerateSlug(this String phrase)
        {
            // Diacritics are stripped before filtering, so an accented letter keeps its base
            // letter instead of being dropped by the next regex; a null phrase throws here.
            string str = phrase.RemoveDiacritics().ToLower();
            // invalid chars           
            str = Regex.Replace(str, @"[^a-z0-9\s-]", "");
            // convert multiple spaces into one space   
            str = Regex.Replace(str, @"\s+", " ").Trim();
            // cut and trim 
            str = str.Substring(0, str.Length <= 45 ? str.Length : 45).Trim();
            str = Regex.Replace(str, @"\s", "-"); // hyphens   
            // Runs of hyphens from the input or from converted spaces collapse into one; a leading
            // or trailing hyphen from the input can remain.
            str = Regex.Replace(str, @"[-]+", "-").Trim();
            return str;
        }
    }
}
