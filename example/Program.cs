/*
 * Runs a command-line tool over a game folder given as the first argument: "list" prints every
 * packed file name, "show" copies one file's bytes to standard output, and "resave" runs the
 * mission resaver on one file. Each branch sets SystemSetup.BasePath before touching FileProvider
 * or MissionResaver, since both work from paths under it.
 */
using ROFTools.Common.Integration;
using System;
using System.IO;

namespace ROFTools.Example
{
    /// <summary>
    /// Lists the packed files of a game folder, shows one file or resaves a mission.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                // Argument count and verb must both match; "show" with two arguments falls to
                // usage.
                if (args.Length == 2 && args[1] == "list")
                {
                    SystemSetup.BasePath = args[0];
                    foreach (string name in FileProvider.EnumeratePackagedFiles())
                    {
                        Console.WriteLine(name);
                    }
                }
                else if (args.Length == 3 && args[1] == "show")
                {
                    SystemSetup.BasePath = args[0];
                    using (Stream file = FileProvider.Load(args[2]))
                    {
                        using (Stream output = Console.OpenStandardOutput())
                        {
                            // Copies raw bytes, so binary files reach standard output without text
                            // decoding.
                            file.CopyTo(output);
                        }
                    }
                }
                else if (args.Length == 3 && args[1] == "resave")
                {
                    SystemSetup.BasePath = args[0];
                    new MissionResaver().Resave(args[2]);
                    Console.WriteLine("Resaved " + args[2]);
                }
                else
                {
                    Console.Error.WriteLine("usage: <game folder> list | show <file> | resave <mission file>");
                    // Bad arguments and caught failures both exit with 1, so only success returns
                    // 0.
                    return 1;
                }
            }
            catch (Exception e)
            {
                // Only the message is printed; the stack trace is dropped.
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            return 0;
        }
    }
}
