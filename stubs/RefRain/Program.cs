// Stand-in for the game RefRain.exe: logs its version and arguments to game.log beside itself,
// then runs until a line or the end of its standard input, as a game runs until the player quits.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

static class Program
{
    static void Main(string[] args)
    {
        string exe = Assembly.GetEntryAssembly().Location;
        File.AppendAllText(Path.Combine(Path.GetDirectoryName(exe), "game.log"),
            FileVersionInfo.GetVersionInfo(exe).ProductVersion + " " + string.Join(" ", args) + "\n");
        Console.ReadLine();
    }
}
