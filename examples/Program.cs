// Short example of the libraries of this repository, run the way their callers run them.
//   Example taldeto <gateway URL>   the TaldeTo gateway client against the gateway stand-in (stubs/Gateway)
//   Example augusta                 the Augusta reader modules, hosted as the SDK hosts them (stubs/IDTechSDK)
//   Example norlaza                 NorlaZa's converters on NorlaZa's own types
using System;

namespace Example
{
    static class Program
    {
        static int Main(string[] args)
        {
            string part = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            if (part == "taldeto" && args.Length > 1)
                TaldeToExample.Run(args[1]);
            else if (part == "augusta")
                AugustaExample.Run();
            else if (part == "norlaza")
                NorlaZaExample.Run();
            else
            {
                Console.WriteLine("usage: Example taldeto <gateway URL> | augusta | norlaza");
                return 1;
            }
            return 0;
        }
    }
}
