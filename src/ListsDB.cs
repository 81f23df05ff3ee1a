/*
 * Loads named lists of numbers from tab-separated files in the DB folder next to the executable,
 * caching the result per file name. In each line the first column is the name and the second holds
 * numbers split by spaces, semicolons, slashes, hyphens or literal \n. The numbers are parsed,
 * zeros and unparsable tokens are dropped, and the rest are sorted ascending.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;

namespace Stokes
{
    class ListsDB
    {
        /// <summary>
        /// Keyed by file name. A file that failed to load is still cached, empty or partial, and is
        /// not read again.
        /// </summary>
        protected static Dictionary<string, Dictionary<string, List<double>>> dictionaryCache = new Dictionary<string, Dictionary<string, List<double>>> { };

        public static Dictionary<string, List<double>> GetDictionary(string fname)
        {
            if (!dictionaryCache.ContainsKey(fname)) {
                var dict = new Dictionary<string, List<double>>();

                try {
                    //Read dictionary from file
                    using StreamReader reader = new StreamReader(File.Open(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\DB\" + fname, FileMode.Open));
                    string line;
                    string[] buf;

                    while (!reader.EndOfStream)
                    {
                        line = reader.ReadLine();
                        buf = line.Split('\t');
                        if (buf.Length >= 2 && !buf[0].StartsWith("#")) {
                            // Hyphens act as separators, so a range like "10-20" gives 10 and 20,
                            // and a negative value such as "-5" is read as 5.
                            buf[1] = buf[1].Replace("\\n", " ").Replace(";", " ").Replace("-", " ").Replace("/", " ");
                            string[] parameters = buf[1].Split(' ');
                            var list = new List<double>();
                            foreach (var p in parameters) {
                                double d = 0d;
                                // Decimal commas become points before parsing with the invariant
                                // culture, so "2,5" gives 2.5. A failed parse leaves d at 0.
                                double.TryParse(p.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                                // Zero marks a failed parse, so empty tokens from repeated
                                // separators and real zero values are both skipped.
                                if (d != 0d) {
                                    list.Add(d);
                                }
                            }
                            // Names left with no numbers are omitted. A repeated name makes Add
                            // throw, which ends the read and keeps the lines read so far.
                            if (list.Count > 0) {
                                list.Sort();
                                dict.Add(buf[0].Trim(), list);
                            }
                        }
                    }
                    reader.Close();
                }
                catch (Exception ex) {
                    // Load errors are shown to the user in a message box and are not rethrown.
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
                dictionaryCache.Add(fname, dict);

            }
            return dictionaryCache[fname];
        }
    }
}
