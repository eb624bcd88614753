/*
 * Maps between three-letter language codes and their descriptions through one static dictionary,
 * with both lookups returning "UNDEF" when nothing matches.
 */
using System.Collections.Generic;

namespace InteractiveTutorial.Utility
{
    public static class LanguageDescriptions
    {
        // Returns language code for given key or description
        public static string GetCode(string keyOrDescription)
        {
            // An input that is already a code is returned unchanged, so "CHS" gives "CHS"; a null
            // input throws here.
            if(languages.ContainsKey(keyOrDescription))
            {
                return keyOrDescription;
            }
            // Linear scan with case-sensitive matching: "English" gives "ENU", but "english" or
            // "Chinese Simplified" give "UNDEF".
            foreach(string key in languages.Keys)
            {
                if(languages[key] == keyOrDescription)
                {
                    return key;
                }
            }
            return "UNDEF";
        }

        // Returns language description for given language code
        public static string GetDescription(string code)
        {
            if(languages.ContainsKey(code))
            {
                return languages[code];
            }
            // Unknown or differently cased codes, such as "enu", fall through to "UNDEF".
            return "UNDEF";
        }

        // Language code to description lookup
        private static Dictionary<string, string> languages =
            new Dictionary<string, string>()
            {
                { "ENU", "English" },
                { "PTB", "Portuguese" },
                { "CSY", "Czech" },
                { "FRA", "French" },
                { "DEU", "German" },
                { "ITA", "Italian" },
                { "JPN", "Japanese" },
                { "KOR", "Korean" },
                { "PLK", "Polish" },
                { "RUS", "Russian" },
                { "CHS", "chinese simplified" },
                { "CHT", "chinese traditional" },
                { "ESP", "Spanish" }
            };
    }

}
