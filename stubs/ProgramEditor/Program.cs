// Program editor stand-in: prints the path it was given and the number of bytes in that file.
using System;
using System.IO;

namespace ProgramEditor
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: ProgramEditor <file>");
                return 1;
            }

            var path = args[0];
            if (!File.Exists(path))
            {
                Console.WriteLine("File not found: " + path);
                return 1;
            }

            Console.WriteLine(path);
            Console.WriteLine(new FileInfo(path).Length + " bytes");
            return 0;
        }
    }
}
