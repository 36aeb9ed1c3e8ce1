// The host's part: what Unity's player does before the first scene runs. It starts the stand-in
// web service, points the app's hosts at it, registers the build's scenes, prefabs and
// addressable content, and loads scene 0.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using WebService;

namespace Example
{
    /// <summary>
    /// Starts the app as a player process would; the console and the tests share it.
    /// </summary>
    public static class Host
    {
        /// <summary>The running stand-in web service.</summary>
        public static WebServer Web { get; private set; }

        static Dictionary<FieldInfo, object> initialStatics;

        /// <summary>
        /// A fresh start of the app on the given persistent data folder: the product's static
        /// state is as in a new process, the web service runs on its database in that folder.
        /// </summary>
        public static WebServer Start(string persistentDataPath)
        {
            Web?.Stop();
            Engine.Reset(persistentDataPath);
            RestoreStatics();
            // The build's streaming assets (the bundled avatar, the ffmpeg the recorder starts).
            Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            Web = WebServer.Start(persistentDataPath);
            Environment.SetEnvironmentVariable("WEB_BASE_URL", Web.BaseUrl);
            Environment.SetEnvironmentVariable("LIVE_STREAMS_DIR", Web.LiveStreamsDir);
            Scenes.Register();
            SceneManager.LoadScene(0);
            Engine.Tick();
            return Web;
        }

        /// <summary>Stops the web service.</summary>
        public static void Stop()
        {
            Web?.Stop();
            Web = null;
        }

        // Static fields keep their values across starts in one process; a new process would begin
        // from the initial values, so the first start records them and later starts put them back.
        static void RestoreStatics()
        {
            var fields = new List<FieldInfo>();
            foreach (var type in typeof(MetaversePack.Runtime.LoginMenu).Assembly.GetTypes())
            {
                if (type.IsGenericTypeDefinition)
                    continue;
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsLiteral && !field.IsInitOnly)
                        fields.Add(field);
                }
            }

            if (initialStatics == null)
            {
                initialStatics = new Dictionary<FieldInfo, object>();
                foreach (var field in fields)
                    initialStatics[field] = Copy(field.GetValue(null));
                return;
            }

            foreach (var field in fields)
                field.SetValue(null, Copy(initialStatics[field]));
        }

        // Collections made by an initializer start again with their initial items.
        static object Copy(object value)
        {
            if (!(value is IList list) || value is Array)
                return value;
            var fresh = (IList)Activator.CreateInstance(value.GetType());
            foreach (object item in list)
                fresh.Add(item);
            return fresh;
        }
    }
}
