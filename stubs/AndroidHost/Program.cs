// Stand-in for the phone: the console where the user reads the screen and types commands, one a line.
using System;
using MITEVEX.Droid;

namespace AndroidHost
{
    static class Program
    {
        static void Main()
        {
            using (var host = new Host(() => new MainActivity()))
            {
                Console.WriteLine(host.Start());
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    Console.WriteLine(host.Execute(line));
                }
            }
        }
    }
}
