using System;
using System.Runtime.InteropServices;

namespace miritia
{
    // The test program's start. Mono 6.8 can abort while it shuts down under the runner's
    // foreground-thread watch, so the program leaves at once with the runner's result.
    public static class Program
    {
        [DllImport("libc")]
        private static extern void _exit(int status);

        public static int Main(string[] args)
        {
            int result = Xunit.Runner.InProc.SystemConsole.ConsoleRunner.Run(args).GetAwaiter().GetResult();
            Console.Out.Flush();
            _exit(result);
            return result;
        }
    }
}
