// Stand-in for the game launcher: leaves a mark (lance.txt) beside itself, and says that it was started.
using System;
using System.IO;

namespace Lanceur
{
    static class Program
    {
        static void Main()
        {
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lance.txt"), DateTime.Now.ToString("o"));
            Console.WriteLine("Lanceur (stand-in) started from " + AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}
