/*
 * Reads and writes ini-style files by loading all lines, finding a [section] header and a
 * key=value line under it, and, for a write, rewriting the whole file. Every public call that
 * touches the file holds one static lock, so reads and writes inside this process do not
 * interleave. The typed getters build on the string getter, and FindKey builds on FindSection,
 * ending its search at the next header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace iDetector
{
    /// <summary>
    /// The profile (ini file) calls, in managed code: sections and keys are matched without case,
    /// a missing file, section or key gives the default, writing creates what is missing.
    /// </summary>
    public static class IniParser
    {
        /// <summary>
        /// Shared by all file paths, so calls on different files also wait for each other.
        /// </summary>
        private static readonly object Locker = new object();

        public static string GetPrivateProfileString(string section, string key, string defaultValue, string filePath)
        {
            lock (Locker)
            {
                List<string> lines = ReadLines(filePath);
                int index = FindKey(lines, section, key);
                if (index < 0)
                {
                    // As in the Win32 call, a null default gives "".
                    return defaultValue ?? "";
                }
                string line = lines[index];
                // Everything after the first '=' is the value, so the value may contain '='; e.g.
                // "a = x=1 " gives "x=1".
                string value = line.Substring(line.IndexOf('=') + 1).Trim();
                // As in the Win32 call, one pair of enclosing quotes is dropped.
                if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                {
                    // Reached only when both ends hold the same quote kind: "abc" gives abc, while
                    // "abc' is kept as read.
                    value = value.Substring(1, value.Length - 2);
                }
                return value;
            }
        }

        /// <summary>The StringBuilder form: fills retVal (at most size - 1 characters) and returns its length.</summary>
        public static int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder retVal, int size, string filePath)
        {
            string value = GetPrivateProfileString(section, key, defaultValue, filePath) ?? "";
            // size leaves room for a terminator: size 5 keeps 4 characters, and size 0 or less
            // gives "" through the Math.Max guard.
            if (value.Length > size - 1)
            {
                value = value.Substring(0, Math.Max(0, size - 1));
            }
            retVal.Clear();
            retVal.Append(value);
            return value.Length;
        }

        /// <summary>The leading integer of the value (0 when it has none), or the default when the key is missing or empty.</summary>
        public static uint GetPrivateProfileInt(string section, string key, int defaultValue, string filePath)
        {
            // With a null default, a missing key comes back as "", which the next check turns into
            // defaultValue.
            string value = GetPrivateProfileString(section, key, null, filePath);
            if (string.IsNullOrEmpty(value))
            {
                return (uint)defaultValue;
            }
            int end = 0;
            // Takes a leading '-' and the digits after it: "12abc" gives 12, "-7" gives -7 cast to
            // uint (4294967289), and "abc", "-" or a digit run too long for int give 0.
            while (end < value.Length && (char.IsDigit(value[end]) || (end == 0 && value[end] == '-')))
            {
                end++;
            }
            int result;
            return int.TryParse(value.Substring(0, end), out result) ? (uint)result : 0;
        }

        public static double GetPrivateProfileDouble(string section, string key, double defaultValue, string filePath)
        {
            double result;
            // The invariant culture makes '.' the decimal point whatever the locale; a missing key
            // gives "", which fails to parse and returns the default.
            string value = GetPrivateProfileString(section, key, null, filePath);
            return double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>Writes key=value in section; a null value removes the key.</summary>
        public static bool WritePrivateProfileString(string section, string key, string value, string filePath)
        {
            lock (Locker)
            {
                try
                {
                    List<string> lines = ReadLines(filePath);
                    int index = FindKey(lines, section, key);
                    if (index >= 0)
                    {
                        if (value == null)
                        {
                            lines.RemoveAt(index);
                        }
                        else
                        {
                            // The key keeps its place in the file; only its line is replaced, with
                            // the key as passed in.
                            lines[index] = key + "=" + value;
                        }
                    }
                    else if (value != null)
                    {
                        int sectionIndex = FindSection(lines, section);
                        if (sectionIndex < 0)
                        {
                            lines.Add("[" + section + "]");
                            lines.Add(key + "=" + value);
                        }
                        else
                        {
                            // The new key goes after the section's last line before the next
                            // header, stepping back over trailing blank lines so a blank separator
                            // stays below the key.
                            int insert = sectionIndex + 1;
                            while (insert < lines.Count && !lines[insert].TrimStart().StartsWith("["))
                            {
                                insert++;
                            }
                            while (insert > sectionIndex + 1 && lines[insert - 1].Trim().Length == 0)
                            {
                                insert--;
                            }
                            lines.Insert(insert, key + "=" + value);
                        }
                    }
                    // The file is rewritten even when nothing changed (a null value for a missing
                    // key), which creates an empty file if none existed.
                    File.WriteAllLines(filePath, lines.ToArray(), Encoding.Default);
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Instance().Write("WritePrivateProfileString {0} failed: {1}", filePath, ex.Message);
                    return false;
                }
            }
        }

        public static bool IsSectionExisted(string section, string filePath)
        {
            lock (Locker)
            {
                return FindSection(ReadLines(filePath), section) >= 0;
            }
        }

        private static List<string> ReadLines(string filePath)
        {
            // A missing file reads as no lines, so each lookup falls back to its default and a
            // write creates the file.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return new List<string>();
            }
            return new List<string>(File.ReadAllLines(filePath, Encoding.Default));
        }

        private static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                // The name inside the brackets is trimmed and compared without case, so "[ Main ]"
                // matches "main".
                if (line.StartsWith("[") && line.EndsWith("]") &&
                    string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        private static int FindKey(List<string> lines, string section, string key)
        {
            int start = FindSection(lines, section);
            if (start < 0 || key == null)
            {
                return -1;
            }
            for (int i = start + 1; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("["))
                {
                    break;
                }
                int eq = line.IndexOf('=');
                // eq > 0 skips lines that begin with '=', and lines starting with ';' count as
                // comments even when they contain '='.
                if (eq > 0 && !line.StartsWith(";") && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
