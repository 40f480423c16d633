/*
 * Provides a null-or-empty string test and a mapping from the Language enum to locale codes.
 */
using System;

namespace Galvavio.Ultrascale
{
    internal class Util
    {
        public static bool IsNullOrEmpty(string str)
        {
            // A string of only whitespace counts as not empty.
            return str == null || str.Length == 0;
        }
    }

    internal class LanguageUtil
    {
        internal static string getLanguageString(Language lang)
        {
            // Only English, French and German map to a code. Any other value throws.
            switch (lang)
            {
                case Language.English:
                    return "en_US";
                case Language.French:
                    return "fr_FR";
                case Language.German:
                    return "de_DE";
                default:
                    throw new Exception("Invalid language identifier when setting UI Language");
            }
        }
    }
}
