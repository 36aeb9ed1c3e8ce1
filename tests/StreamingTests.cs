/*
 * Tests desktop streaming from a classroom: the coach creates a class and starts recording, and
 * the app launches ffmpeg, publishes the stream and locks the students' microphones by RPC. The
 * ffmpeg process is followed in real time through its logged start lines and its process id, using
 * Soon. Photon state is checked through the room property and the sent RPCs. Environment variables
 * set in the constructor and cleared on dispose steer the ffmpeg runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Example;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class StreamingTests : AppTest, IDisposable
    {
        // The stand-in ffmpeg writes "ffmpeg[<pid>]: <arguments>" here, one line a start.
        string Args => Path.Combine(DataPath, "ffmpeg.txt");
        /// <summary>
        /// Empty until ffmpeg has started at least once.
        /// </summary>
        string[] Starts => File.Exists(Args) ? File.ReadAllLines(Args) : new string[0];
        static object Streaming => PhotonNetwork.CurrentRoom.CustomProperties["MetaclassStreamingActive"];

        /// <summary>
        /// xUnit builds a new instance for each test, so every test points ffmpeg at this class's
        /// file before it starts.
        /// </summary>
        public StreamingTests() => Environment.SetEnvironmentVariable("FFMPEG_ARGS_FILE", Args);

        void IDisposable.Dispose()
        {
            Environment.SetEnvironmentVariable("FFMPEG_ARGS_FILE", null);
            Environment.SetEnvironmentVariable("FFMPEG_FAIL", null);
            // Inside this class, Dispose() resolves to the inherited method, not to this explicit
            // implementation.
            Dispose();
        }

        /// <summary>
        /// Logs in, creates a class from the hub menu and returns the room name, which becomes the
        /// stream key.
        /// </summary>
        string CoachInClassroom()
        {
            bool In(string scene) => SceneManager.GetActiveScene().name == scene && GameObject.Find("MainPlayer") != null;
            void Enter(string scene)
            {
                Assert.True(Until(() => ConsolePlayer.Find("StartDownload")?.activeInHierarchy == true || In(scene)));
                Do("click StartDownload");
                Assert.True(Until(() => In(scene)));
            }
            Do("type Email mario.rossi@scuola.it", "type Nickname Mario", "click Continue");
            Enter("HubWorld");
            Do("key escape", "click OpenClassroom", "click OpenCreation", "type ClassName Storia 3B", "type TeacherCode PROF2024", "click Create");
            Enter("MetaClass_Default");
            return PhotonNetwork.CurrentRoom.Name;
        }

        static bool Running(int pid)
        {
            // GetProcessById throws ArgumentException when no process has that id, which counts as
            // stopped.
            try { return !Process.GetProcessById(pid).HasExited; }
            catch (ArgumentException) { return false; }
        }

        // The process starts and exits in real time: frames run until it has (at most 20 s).
        static bool Soon(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < 20)
                Engine.Tick();
            // Checked once more so that a success on the last tick counts.
            return condition();
        }

        /// <summary>
        /// A bool formats as True or False, matching the student RPC text, so Locks(true) counts
        /// 'ReceiveForceMuteUnmute Others True'.
        /// </summary>
        static int Locks(bool locked) => PhotonHost.SentRpcs.Count(r => r == $"ReceiveForceMuteUnmute Others {locked}");

        [Fact]
        public void CoachStreamsTheDesktopWithAudio_ThenStops()
        {
            string code = CoachInClassroom();
            Do("remote join Anna", "remote join Luca");
            // Cleared so that the counts below cover only the recording.
            PhotonHost.SentRpcs.Clear();
            Do("key escape", "click StartAudio", "click StartRec");
            Assert.True(Soon(() => Starts.Length == 1) && Streaming is true);
            string start = Starts[0];
            // The process id sits between 'ffmpeg[' (7 characters) and ']': for 'ffmpeg[4242]:
            // ...', IndexOf gives 11, so the 4 characters taken give 4242.
            int pid = int.Parse(start.Substring(7, start.IndexOf(']') - 7));
            Assert.True(Running(pid));
            Assert.EndsWith("]: -rtbufsize 100M -f dshow -i audio=virtual-audio-capturer -f gdigrab -probesize 10M -draw_mouse 1 -video_size 1920x1080 -offset_x 0 " +
                $"-offset_y 0 -i desktop -c:v libx264 -r 30 -preset ultrafast -tune zerolatency -ar 44100 -crf 40 -pix_fmt yuv420p -f flv rtmp://127.0.0.1/live/vis_{code}", start);
            Assert.Contains("ReceiveMetaclassStartStream All", PhotonHost.SentRpcs);
            var screen = ConsolePlayer.Find("Screen").GetComponent<MeshRenderer>();
            Assert.True(Soon(() => screen.material.mainTexture != null));
            Assert.Contains($"vis_{code}", Host.Web.PlayingStreams);
            // One lock is sent per remote student, so two in all.
            Assert.True(Until(() => Locks(true) == 2));

            // The students' clients confirm the lock; stopping gives their microphones back.
            Do("remote rpc Anna ReceiveForceMuteUnmute True", "remote rpc Luca ReceiveForceMuteUnmute True");
            PhotonHost.SentRpcs.Clear();
            Do("click StopRec");
            Assert.True(Soon(() => !Running(pid)) && Streaming is false && Until(() => Locks(false) == 2));
            Assert.Contains("ReceiveMetaclassEndStream All", PhotonHost.SentRpcs);
            Assert.Equal("ScreenOff", screen.material.name);

            // With nothing recording, mute-all locks the students and unlocks them again.
            Do("remote rpc Anna ReceiveForceMuteUnmute False", "remote rpc Luca ReceiveForceMuteUnmute False", "key escape", "key c", "click MuteAll");
            // The RPC list was cleared before stopping: stopping sent two unlocks, the first
            // MuteAll two locks and the second MuteAll two more unlocks, which gives 2 locks and 4
            // unlocks.
            Assert.Equal(2, Locks(true));
            Do("remote rpc Anna ReceiveForceMuteUnmute True", "remote rpc Luca ReceiveForceMuteUnmute True", "click MuteAll");
            Assert.Equal(4, Locks(false));

            // The scenario menu closed again before it has faded in fades out and frees the menu.
            Do("click OpenScenarios", "click OpenScenarios");
            Assert.True(Until(() => ConsolePlayer.Find("Scenarios").GetComponent<CanvasGroup>().alpha == 0 && !MetaversePack.Runtime.InGameMenu.dontOpenMenu));
        }

        [Fact]
        public void ACrashingFfmpegIsRestartedTenTimes_ThenTheStreamEnds()
        {
            Environment.SetEnvironmentVariable("FFMPEG_FAIL", "1");
            CoachInClassroom();
            Do("key escape", "click StartRec");
            // FFMPEG_FAIL makes every run crash: the first start plus ten restarts give 11 lines,
            // and then the stream is marked off.
            Assert.True(Soon(() => Starts.Length == 11 && Streaming is false));
            Assert.Contains("ReceiveMetaclassEndStream All", PhotonHost.SentRpcs);
            Assert.True(ConsolePlayer.Find("StartRec").activeInHierarchy && !ConsolePlayer.Find("StopRec").activeInHierarchy);
            Assert.Null(ConsolePlayer.Find("Screen").GetComponent<MeshRenderer>().material.mainTexture); // nothing was published
        }
    }
}
