// Stand-in for the game client Main.exe, so the launcher can be run here: it appends the server
// that config.ini points it at to main.log in its working folder, and exits.
using System;
using System.IO;

namespace DravaVia.Game
{
    internal static class Program
    {
        static void Main()
        {
            string section = "", ip = "", port = "";
            foreach (var raw in File.ReadAllLines("config.ini"))
            {
                var line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[")) section = line;
                else if (section == "[CONNECTION SETTINGS]" && eq > 0)
                {
                    var key = line.Substring(0, eq).Trim();
                    if (key == "ServerIP") ip = line.Substring(eq + 1).Trim();
                    if (key == "ServerPort") port = line.Substring(eq + 1).Trim();
                }
            }
            File.AppendAllText("main.log", DateTime.Now.ToString("s") + " ServerIP=" + ip + " ServerPort=" + port + Environment.NewLine);
        }
    }
}
