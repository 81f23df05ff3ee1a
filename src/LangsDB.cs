/*
 * Loads a language's key-to-text table from a tab-separated file in the Lang folder next to the
 * executable. Tables are cached per language name, so each file is read at most once per process;
 * keys are normalised and lowercased before being stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Stokes
{
    class LangsDB
    {
        /// <summary>
        /// Keyed by language name. An entry is added even when loading failed, so a missing or
        /// broken file gives an empty or partial table that is never retried.
        /// </summary>
        protected static Dictionary<string, Dictionary<string, string>> dictionaryCache = new Dictionary<string, Dictionary<string, string>> { };

        public static Dictionary<string, string> GetDictionary(string Lang)
        {
            if (!dictionaryCache.ContainsKey(Lang)) {
                var dict = new Dictionary<string, string>();

                try {
                    //Create dictionary from file
                    StreamReader reader = new StreamReader(File.Open(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Lang\" + Lang + ".tsv", FileMode.Open));
                    string line;
                    string[] buf;

                    while (!reader.EndOfStream)
                    {
                        line = reader.ReadLine().Trim();
                        buf = line.Split('\t');
                        // Spaces and the listed punctuation become underscores before lowercasing.
                        // For example, "Flow rate, m/s" becomes "flow_rate__m_s", so lookups must
                        // use the same form.
                        buf[0] = buf[0].Replace(" ", "_").Replace("/", "_").Replace(",", "_").Replace(".", "_").Replace("|", "_").Replace("-", "_").Replace("+", "_");
                        // Needs a second column and skips empty keys and lines starting with #.
                        // The empty-key test must come before Substring, which would throw on "".
                        // A later duplicate key is skipped, so the first occurrence wins.
                        if (buf.Length >= 2 && dict.ContainsKey(buf[0].ToLower()) == false && buf[0] != "" && buf[0].Substring(0, 1) != "#")
                        {
                            // Literal backslash-n sequences in the text become real line breaks.
                            buf[1] = buf[1].Replace("\\n", "\n");
                            dict.Add(buf[0].ToLower(), buf[1]);
                        }
                    }
                    reader.Close();
                }
                catch (Exception e) {
                    // Errors are only logged. Entries read before the failure stay in the table
                    // that gets cached.
                    App.Log.AddLn(e.Message);
                }
                dictionaryCache.Add(Lang, dict);

            }
            return dictionaryCache[Lang];
        }
    }

}
