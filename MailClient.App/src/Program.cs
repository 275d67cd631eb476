/*
 * Applies environment and thread-pool settings from the command line, then runs
 * MailClient.Program.Main and ends the process through libc exit with its return code.
 */
using MacApi;
using System;
using System.Threading;

namespace MailClient.App
{
    public class Program
    {
        public static void Main(string[] args)
        {
            for (var i = 0; i < args.Length - 1; i++)
            {
                if (args.GetOptArray("-delenv", ref i, 1, out var value)) Environment.SetEnvironmentVariable(value[0], null);
            }

            // Runs after the deletions, so a variable named by both -delenv and -setenv ends up
            // set.
            for (var i = 0; i < args.Length - 2; i++)
            {
                if (args.GetOptArray("-setenv", ref i, 2, out var value)) Environment.SetEnvironmentVariable(value[0], value[1]);
            }

            if (args.GetOptIntArray("-threads", 4, out var threads))
            {
                var cpuCount = Environment.ProcessorCount;
                // Counts scale with processor count: "-threads 1 2 4 8" on 8 CPUs gives minimums 8
                // and 16 and maximums 32 and 64.
                ThreadPool.SetMinThreads(threads[0] * cpuCount, threads[1] * cpuCount);
                ThreadPool.SetMaxThreads(threads[2] * cpuCount, threads[3] * cpuCount);
            }

            Posix.LibC.exit(MailClient.Program.Main(args));
        }
    }
}
