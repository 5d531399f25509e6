using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CaltaTo.Utils
{
    /// <summary>
    /// The program's ini file (Documents\CaltaTo\LiveConfig.ini): [section] lines followed by
    /// key=value lines, read and written as UTF-8 text.
    /// </summary>
    public static class IniHelper
    {
        private static readonly object fileLock = new object();

        /// <summary>
        /// The ini file's path.
        /// </summary>
        public static readonly string IniPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify), "CaltaTo", "LiveConfig.ini");

        /// <summary>
        /// The value of key in section, or "" if there is none.
        /// </summary>
        public static string Ini_Read(string section, string key)
        {
            lock (fileLock)
            {
                var lines = ReadLines();
                int index = FindKey(lines, section, key);
                return index < 0 ? "" : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>
        /// Sets key in section to value, adding the section or key where missing.
        /// </summary>
        public static void Ini_Write(string section, string key, string value)
        {
            lock (fileLock)
            {
                var lines = ReadLines();
                int index = FindKey(lines, section, key);
                if (index >= 0)
                {
                    lines[index] = key + "=" + value;
                }
                else
                {
                    int start = FindSection(lines, section);
                    if (start < 0)
                    {
                        lines.Add("[" + section + "]");
                        lines.Add(key + "=" + value);
                    }
                    else
                    {
                        lines.Insert(SectionEnd(lines, start), key + "=" + value);
                    }
                }
                WriteLines(lines);
            }
        }

        /// <summary>
        /// Removes section and all its keys.
        /// </summary>
        public static void Ini_Del_Section(string section)
        {
            lock (fileLock)
            {
                var lines = ReadLines();
                int start = FindSection(lines, section);
                if (start >= 0)
                {
                    lines.RemoveRange(start, SectionEnd(lines, start) - start);
                    WriteLines(lines);
                }
            }
        }

        /// <summary>
        /// Removes key from section.
        /// </summary>
        public static void Ini_Del_Key(string section, string key)
        {
            lock (fileLock)
            {
                var lines = ReadLines();
                int index = FindKey(lines, section, key);
                if (index >= 0)
                {
                    lines.RemoveAt(index);
                    WriteLines(lines);
                }
            }
        }

        /// <summary>
        /// Creates the ini file, and its folder, if it doesn't exist yet.
        /// </summary>
        public static void Ini_Create()
        {
            lock (fileLock)
            {
                if (!File.Exists(IniPath))
                {
                    WriteLines(new List<string>());
                }
            }
        }

        private static List<string> ReadLines()
        {
            return File.Exists(IniPath) ? new List<string>(File.ReadAllLines(IniPath, Encoding.UTF8)) : new List<string>();
        }

        private static void WriteLines(List<string> lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(IniPath));
            File.WriteAllLines(IniPath, lines, new UTF8Encoding(false));
        }

        private static int FindSection(List<string> lines, string section)
        {
            return lines.FindIndex(l => l.Trim() == "[" + section + "]");
        }

        /// <summary>
        /// The index after the last line of the section that starts at start.
        /// </summary>
        private static int SectionEnd(List<string> lines, int start)
        {
            int end = start + 1;
            while (end < lines.Count && !lines[end].TrimStart().StartsWith("["))
            {
                end++;
            }
            return end;
        }

        private static int FindKey(List<string> lines, string section, string key)
        {
            int start = FindSection(lines, section);
            if (start < 0)
            {
                return -1;
            }
            int end = SectionEnd(lines, start);
            for (int i = start + 1; i < end; i++)
            {
                int eq = lines[i].IndexOf('=');
                if (eq > 0 && lines[i].Substring(0, eq).Trim() == key)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
