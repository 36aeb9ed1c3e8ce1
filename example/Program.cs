// The console player: the host's part standing in for Unity's window and input.
using System;
using System.IO;

namespace Example
{
    /// <summary>
    /// Entry point: `dotnet run --project example`.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Starts the app on the persistent data folder (PERSISTENT_DATA_PATH, default ./persistent)
        /// and plays the commands read from standard input.
        /// </summary>
        public static int Main(string[] args)
        {
            string dataPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
            if (string.IsNullOrEmpty(dataPath))
                dataPath = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
            Host.Start(Path.GetFullPath(dataPath));
            new ConsolePlayer(Console.Out, realTime: true).Run(Console.In);
            Host.Stop();
            return 0;
        }
    }
}
