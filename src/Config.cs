using System;
using System.Collections.Generic;
using System.IO;

namespace DataTrek
{
    /// <summary>
    /// The settings of config.txt, in the program's folder: "key = value" lines, with blank lines
    /// and lines starting with '#' skipped.
    /// </summary>
    public static class Config
    {
        static Dictionary<string, string> values = new Dictionary<string, string>();

        public static void Init()
        {
            values.Clear();
            string path = Path.Combine(AppContext.BaseDirectory, "config.txt");
            foreach (string line in File.ReadAllLines(path))
            {
                string trimmed = line.Trim();
                int equals = trimmed.IndexOf('=');
                if (trimmed.Length == 0 || trimmed.StartsWith("#") || equals < 0)
                    continue;
                values[trimmed.Substring(0, equals).Trim()] = trimmed.Substring(equals + 1).Trim();
            }
        }

        /// <summary>
        /// The value of the key, or null when config.txt does not have it.
        /// </summary>
        public static string Get(string key)
        {
            return Get(key, null);
        }

        public static string Get(string key, string defaultValue)
        {
            return values.TryGetValue(key, out string value) ? value : defaultValue;
        }

        /// <summary>
        /// The file's booleans are yes/no: only "yes" is true.
        /// </summary>
        public static bool GetBool(string key)
        {
            return Get(key) == "yes";
        }

        public static int GetInt(string key)
        {
            return int.Parse(Get(key));
        }
    }
}
