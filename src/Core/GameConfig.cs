/*
 * Reads and writes an INI file as a plain list of lines, so a change rewrites only the line it
 * touches and the rest of the file stays as it was. Load looks for config.ini in the client folder
 * and, if only config.ini.template is there, copies the template to config.ini first. Get, GetInt
 * and Set then work on the in-memory lines through FindSection and FindKey. Nothing reaches disk
 * until Save is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DravaVia.Launcher.Core
{
    /// <summary>
    /// The client's config.ini, edited in place so the rest of the file survives untouched.
    /// </summary>
    public sealed class GameConfig
    {
        private readonly string path;
        private readonly List<string> lines;
        /// <summary>
        /// Files are written without a byte order mark.
        /// </summary>
        private static readonly Encoding Utf8NoBom = new UTF8Encoding(false);

        private GameConfig(string path, List<string> lines)
        {
            this.path = path;
            this.lines = lines;
        }

        public static GameConfig Load(string clientDirectory)
        {
            string path = Path.Combine(clientDirectory, "config.ini");
            if (!File.Exists(path))
            {
                string template = Path.Combine(clientDirectory, "config.ini.template");
                if (File.Exists(template)) File.Copy(template, path);
            }
            // With neither file present the config starts empty, and Save creates the file.
            var lines = File.Exists(path) ? File.ReadAllLines(path, Utf8NoBom).ToList() : new List<string>();
            return new GameConfig(path, lines);
        }

        public string Get(string section, string key, string fallback = "")
        {
            int at = FindKey(section, key);
            if (at < 0) return fallback;
            string line = lines[at];
            // The value is everything after the first '=', trimmed, so "Width = 1280" gives
            // "1280".
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        public int GetInt(string section, string key, int fallback)
        {
            int value;
            // A missing key and a non-numeric value both give the fallback.
            return int.TryParse(Get(section, key, ""), out value) ? value : fallback;
        }

        public void Set(string section, string key, string value)
        {
            int at = FindKey(section, key);
            if (at >= 0)
            {
                // Replaces the whole line, written with the caller's key casing and no spaces
                // around '='.
                lines[at] = key + "=" + value;
                return;
            }
            int sec = FindSection(section);
            if (sec < 0)
            {
                // An unknown section is appended to the end of the file together with its key.
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
                return;
            }
            int insert = sec + 1;
            while (insert < lines.Count && !lines[insert].TrimStart().StartsWith("[")) insert++;
            lines.Insert(insert, key + "=" + value);
        }

        public void Save()
        {
            File.WriteAllLines(path, lines, Utf8NoBom);
        }

        private int FindSection(string section)
        {
            // Case-insensitive and ignores surrounding whitespace; the first matching header wins.
            return lines.FindIndex(l => string.Equals(l.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
        }

        private int FindKey(string section, string key)
        {
            int sec = FindSection(section);
            if (sec < 0) return -1;
            // The scan stops at the next line starting with '['.
            for (int i = sec + 1; i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
            {
                int eq = lines[i].IndexOf('=');
                // Skips lines that have no '=' or that start with one.
                if (eq <= 0) continue;
                // If a key repeats in a section, the first occurrence is the one read and
                // replaced.
                if (string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }
    }
}
