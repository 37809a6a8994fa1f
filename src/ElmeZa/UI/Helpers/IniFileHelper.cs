/*
 * Every call works on the file on disk: ReadString and Write each reparse it through Load into
 * section and key dictionaries, and Write then rewrites the whole file from those dictionaries.
 * The lock belongs to the instance, so it serializes only calls made through the same helper.
 * Comment lines, blank lines and lines before the first header are not kept across a Write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElmeZa.UI.Helpers
{
    /// <summary>
    /// Reads and writes one INI file of [section] headers and key=value lines; every Write saves
    /// the whole file at once.
    /// </summary>
    public class IniFileHelper
    {
        private readonly string filePath;
        private readonly object fileLock = new object();

        public IniFileHelper(string filePath)
        {
            this.filePath = filePath;
        }

        /// <summary>
        /// Gives defaultValue when the file, the section or the key is missing.
        /// </summary>
        public string ReadString(string key, string defaultValue, string section)
        {
            lock (fileLock)
            {
                // A null section means the section with an empty name, which Load fills only from
                // a "[]" header.
                return Load().TryGetValue(section ?? string.Empty, out var keys) && keys.TryGetValue(key, out string value) ? value : defaultValue;
            }
        }

        public void Write(string key, string value, string section)
        {
            lock (fileLock)
            {
                var sections = Load();
                if (!sections.TryGetValue(section ?? string.Empty, out var keys))
                {
                    keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    sections[section ?? string.Empty] = keys;
                }
                keys[key] = value;

                // The folder is created first so that the first Write also works when the folder
                // does not exist yet.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
                File.WriteAllLines(filePath, sections.SelectMany(s => new[] { $"[{s.Key}]" }.Concat(s.Value.Select(k => $"{k.Key}={k.Value}"))));
            }
        }

        /// <summary>
        /// Section and key names are matched ignoring case, as Windows INI files are.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> Load()
        {
            var sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(filePath))
            {
                return sections;
            }

            Dictionary<string, string> keys = null;
            foreach (string raw in File.ReadAllLines(filePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // "[ Settings ]" opens "Settings"; a repeated header reopens the same
                    // dictionary, so the keys of both parts merge and later values win.
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!sections.TryGetValue(name, out keys))
                    {
                        keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        sections[name] = keys;
                    }
                }
                else if (keys != null && line.IndexOf('=') > 0 && !line.StartsWith(";"))
                {
                    // Splits at the first '=', so "a=b=c" gives key "a" and value "b=c"; the check
                    // above skips lines with an empty key such as "=x".
                    int equal = line.IndexOf('=');
                    keys[line.Substring(0, equal).Trim()] = line.Substring(equal + 1).Trim();
                }
            }
            return sections;
        }
    }
}
