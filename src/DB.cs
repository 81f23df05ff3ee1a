using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Stokes
{
    /// <summary>
    /// Reads the presets of the properties dialogs from tab-separated files in the DB folder
    /// beside the executable and caches each file by name. The first line names the properties
    /// (the dialogs' text boxes) after the column of preset names; each further line is a preset
    /// with its values in SI units. A missing file gives no presets.
    /// </summary>
    public static class DB
    {
        static Dictionary<string, Dictionary<string, Dictionary<string, double>>> dictionaryCache = new Dictionary<string, Dictionary<string, Dictionary<string, double>>>();

        public static Dictionary<string, Dictionary<string, double>> GetDictionary(string fname)
        {
            if (!dictionaryCache.ContainsKey(fname))
            {
                var dict = new Dictionary<string, Dictionary<string, double>>();
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\DB\" + fname;
                if (File.Exists(path))
                {
                    string[] lines = File.ReadAllLines(path);
                    string[] names = lines[0].Split('\t');
                    for (int i = 1; i < lines.Length; i++)
                    {
                        string[] buf = lines[i].Split('\t');
                        if (buf[0].Trim() == "") { continue; }
                        var preset = new Dictionary<string, double>();
                        for (int k = 1; k < buf.Length && k < names.Length; k++)
                        {
                            // An empty cell leaves the property out of the preset.
                            double d;
                            if (double.TryParse(buf[k].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) { preset[names[k].Trim()] = d; }
                        }
                        dict[buf[0].Trim()] = preset;
                    }
                }
                dictionaryCache.Add(fname, dict);
            }
            return dictionaryCache[fname];
        }
    }
}
