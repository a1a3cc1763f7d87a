/*
 * Sets one key in a section of an INI-style text file by reading every line, editing the list in
 * memory and writing all lines back, with section and key names matched case-insensitively and
 * ignoring surrounding spaces.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Helper
{
    class IniFile
    {
        private readonly string iniPath;

        public IniFile(string IniPath)
        {
            iniPath = new FileInfo(IniPath).FullName;
        }

        public void Write(string Key, string Value, string Section)
        {
            List<string> lines = new List<string>();
            if (File.Exists(iniPath))
            {
                lines.AddRange(File.ReadAllLines(iniPath));
            }

            int sectionIndex = lines.FindIndex(line => line.Trim().Equals("[" + Section + "]", StringComparison.OrdinalIgnoreCase));
            if (sectionIndex < 0)
            {
                lines.Add("[" + Section + "]");
                sectionIndex = lines.Count - 1;
            }

            int keyIndex = sectionIndex + 1;
            // Scans only up to the next line starting with '['. A matching key is removed so the
            // new pair takes its old position; otherwise the pair goes just before the next
            // section header, or at the end of the file.
            while (keyIndex < lines.Count && !lines[keyIndex].Trim().StartsWith("["))
            {
                int equalIndex = lines[keyIndex].IndexOf('=');
                if (equalIndex > 0 && lines[keyIndex].Substring(0, equalIndex).Trim().Equals(Key, StringComparison.OrdinalIgnoreCase))
                {
                    lines.RemoveAt(keyIndex);
                    break;
                }
                keyIndex++;
            }
            lines.Insert(keyIndex, Key + "=" + Value);
            File.WriteAllLines(iniPath, lines);
        }
    }
}
