using System;
using System.IO;
using Example;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the app on a fresh data folder, as the console does, and drives it with console commands.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected readonly StringWriter Output = new StringWriter();
        protected readonly ConsolePlayer Console;
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "metaverse-tests", Guid.NewGuid().ToString("N"));

        protected AppTest()
        {
            Console = new ConsolePlayer(Output);
            Host.Start(DataPath);
        }

        /// <summary>A new start of the app on the same data folder.</summary>
        protected void Restart() => Host.Start(DataPath);

        protected void Do(params string[] commands)
        {
            foreach (var command in commands)
                Console.Execute(command);
        }

        protected static string Text(string path) => ConsolePlayer.Find(path)?.GetComponent<TMP_Text>()?.text;

        protected static bool Until(Func<bool> condition, float seconds = 10) => Engine.RunUntil(condition, seconds);

        /// <summary>What the app printed (log, web and rpc lines) while the action ran.</summary>
        protected static string Printed(Action action)
        {
            var stdout = System.Console.Out;
            var printed = new StringWriter();
            System.Console.SetOut(printed);
            try
            {
                action();
            }
            finally
            {
                System.Console.SetOut(stdout);
            }
            return printed.ToString();
        }

        /// <summary>What the app printed while a body with no network view, as a falling prop, passed through these objects.</summary>
        protected string PropThrough(params string[] places)
        {
            var prop = new GameObject("Prop").AddComponent<CharacterController>();
            return Printed(() =>
            {
                foreach (var place in places)
                {
                    prop.transform.position = ConsolePlayer.Find(place).transform.position;
                    Do("wait 0.1");
                }
            });
        }

        public void Dispose()
        {
            Host.Stop();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
