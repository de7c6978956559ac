using System;
using System.Linq;

namespace Examples
{
    /// <summary>
    /// One short example per part: dvd and key (the core), network (the TCP server), jrmc (the
    /// J. River plug-in), mce (the Media Center add-in).
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "dvd":
                    CoreExample.Dvd(args[1], args.Length > 2 ? args[2] : null);
                    return 0;
                case "key":
                    CoreExample.Key(args[1], args[2]);
                    return 0;
                case "network":
                    NetworkExample.Run(int.Parse(args[1]));
                    return 0;
                case "jrmc":
                    JRMCExample.Run(args.Length > 1 ? args[1] : "J River Media Center 18");
                    return 0;
                case "mce":
                    MediaCenterExample.Run(args.Skip(1).ToArray());
                    return 0;
            }
            Console.WriteLine("usage: Examples.exe dvd CATALOGUE.xml [IMAGE_FOLDER] | key NAME KEY | network PORT | jrmc [PLUGIN NAME] | mce FILE...");
            return 1;
        }
    }
}
