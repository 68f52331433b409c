// Stand-in for the maker's updater, which the player starts as Updater.exe beside itself when an
// update is accepted. The real one can't be had: this one prints the update it was asked for
// (its -Update argument) and exits.
using System;

namespace Updater
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var at = Array.IndexOf(args, "-Update");
            Console.WriteLine(at >= 0 && at + 1 < args.Length ? $"Update asked for: {args[at + 1]}" : "No update asked for (-Update PATH).");
        }
    }
}
