// Stand-in for the game host: only what this project calls.
using System;
using System.Linq;

namespace Launcher
{
    // Starts the host (--homesteads also loads the Homesteads stand-in), then runs one command a
    // line from standard input until quit or the end of input.
    public static class Program
    {
        public static int Main(string[] args)
        {
            Host host = Host.Start(args.Contains("--homesteads"));
            Console.WriteLine("Modules: " + string.Join(", ", host.ModuleFolders.Select(System.IO.Path.GetFileName)) + ". Type help for the commands.");
            Console.WriteLine(host.Execute("where"));
            bool piped = Console.IsInputRedirected;
            while (!host.HasQuit)
            {
                if (!piped)
                {
                    Console.Write("> ");
                }
                string line = Console.ReadLine();
                if (line == null)
                {
                    break;
                }
                if (piped && line.Trim().Length > 0)
                {
                    Console.WriteLine("> " + line.Trim());
                }
                string output = host.Execute(line);
                if (output.Length > 0)
                {
                    Console.WriteLine(output);
                }
            }
            return 0;
        }
    }
}
