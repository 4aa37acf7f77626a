// Stand-in for LD6_router.exe, the LD6 router program that Coinstaller (001) runs from the router folder.
// It prints each argument it received and its working folder, one per line, and exits with code 0.
using System;

namespace LD6_router
{
    static class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("LD6_router args: " + args.Length);
            for (int i = 0; i < args.Length; ++i)
                Console.WriteLine("arg[" + i + "]: " + args[i]);
            Console.WriteLine("cwd: " + Environment.CurrentDirectory);
            return 0;
        }
    }
}
