// Runs the host: `dotnet run --project example [config folder]`, then one command a line on standard input.
using System;

namespace Example;

static class Program
{
    static void Main(string[] args)
    {
        using Host host = new Host(args.Length > 0 ? args[0] : null);
        Console.WriteLine(host.State());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0)
            {
                continue;
            }
            // Piped commands are echoed, so the output reads as a session.
            if (Console.IsInputRedirected)
            {
                Console.WriteLine("> " + line);
            }
            Console.WriteLine(host.Execute(line));
            if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase))
            {
                break;
            }
        }
    }
}
