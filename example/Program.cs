// The start: builds the game's scene, loads the plug-in and runs the commands read from standard
// input, one a line (see Host).
using System;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
                Host host = new Host(Console.Out);
                host.Load();
                string line;
                while ((line = Console.ReadLine()) != null) host.Run(line);
        }
    }
}
