// The start: a short host that does the engine's part and no more. It registers the scene builders, loads the
// Menu, and runs frames with the typed commands read from standard input (see README.md).
using System;

internal static class Program
{
    private static void Main()
    {
        Host host = new Host(Console.Out);
        host.Start();
        string line;
        while (!host.Ended && (line = Console.ReadLine()) != null)
        {
            host.Execute(line);
        }
        host.Stop();
    }
}
