using System;
using System.IO;

namespace Melmedex.ExternalLoad.Example
{
    /// <summary>The start: runs the commands of a script file, or of standard input, one a line.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            using HostSession session = new HostSession();
            TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                Console.Write(session.Run(line));
            }
            return 0;
        }
    }
}
