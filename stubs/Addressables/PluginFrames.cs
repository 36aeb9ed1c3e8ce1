// Stand-in helper shared by the plug-in stand-ins (Addressables, ReadyPlayerMe, Frostweep, WebRTC):
// runs their pending work on the frame loop, from Engine.FrameStart.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIns
{
    /// <summary>Steps called once a frame until they report done; cleared by Engine.Reset.</summary>
    internal static class PluginFrames
    {
        private static readonly List<Func<bool>> steps = new List<Func<bool>>();

        static PluginFrames()
        {
            Engine.FrameStart += Run;
            Engine.ResetHooks += steps.Clear;
        }

        /// <summary>Calls step every frame from the next one on until it returns true.</summary>
        public static void Add(Func<bool> step) => steps.Add(step);

        /// <summary>Runs action once on the next frame.</summary>
        public static void Next(Action action) => Add(() =>
        {
            action();
            return true;
        });

        private static void Run()
        {
            foreach (var step in steps.ToArray())
            {
                bool done = true;
                try
                {
                    done = step();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                if (done)
                {
                    steps.Remove(step);
                }
            }
        }
    }
}
