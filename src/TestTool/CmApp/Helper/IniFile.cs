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

            int insertIndex = sectionIndex + 1;
            for (int i = sectionIndex + 1; i < lines.Count && !lines[i].Trim().StartsWith("["); i++)
            {
                int equalIndex = lines[i].IndexOf('=');
                if (equalIndex > 0 && lines[i].Substring(0, equalIndex).Trim().Equals(Key, StringComparison.OrdinalIgnoreCase))
                {
                    lines.RemoveAt(i);
                    insertIndex = i;
                    break;
                }
                if (lines[i].Trim().Length > 0)
                {
                    insertIndex = i + 1;
                }
            }
            lines.Insert(insertIndex, Key + "=" + Value);
            File.WriteAllLines(iniPath, lines);
        }
    }
}
