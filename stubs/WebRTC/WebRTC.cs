// Stand-in for Unity.WebRTC: a peer connection whose offer SDP is text built from its transceivers;
// setting the remote answer raises OnTrack for what the remote sends, and a few frames later
// WebRTC.Update delivers each remote video track's texture (OnVideoReceived).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Unity.WebRTC
{
    /// <summary>Media kind.</summary>
    public enum TrackKind
    {
        /// <summary>Audio.</summary>
        Audio,
        /// <summary>Video.</summary>
        Video
    }

    /// <summary>SDP type.</summary>
    public enum RTCSdpType
    {
        /// <summary>An offer.</summary>
        Offer,
        /// <summary>An answer.</summary>
        Answer
    }

    /// <summary>Transceiver direction (its SDP attribute is the lower-case name).</summary>
    public enum RTCRtpTransceiverDirection
    {
        /// <summary>Sends and receives.</summary>
        SendRecv,
        /// <summary>Sends only.</summary>
        SendOnly,
        /// <summary>Receives only.</summary>
        RecvOnly,
        /// <summary>Neither.</summary>
        Inactive
    }

    /// <summary>A session description.</summary>
    public struct RTCSessionDescription
    {
        /// <summary>Offer or answer.</summary>
        public RTCSdpType type;
        /// <summary>The SDP text.</summary>
        public string sdp;
    }

    /// <summary>Options of AddTransceiver.</summary>
    public class RTCRtpTransceiverInit
    {
        /// <summary>Direction.</summary>
        public RTCRtpTransceiverDirection direction = RTCRtpTransceiverDirection.SendRecv;
    }

    /// <summary>One media section of the connection.</summary>
    public class RTCRtpTransceiver
    {
        internal TrackKind kind;
        internal RTCRtpTransceiverDirection direction;
    }

    /// <summary>A media track.</summary>
    public abstract class MediaStreamTrack
    {
    }

    /// <summary>Called with the texture the video is decoded into.</summary>
    public delegate void OnVideoReceived(Texture renderer);

    /// <summary>A video track.</summary>
    public class VideoStreamTrack : MediaStreamTrack
    {
        internal int framesToFirstFrame = 3;
        internal string streamName;

        /// <summary>Raised when the first frame has been decoded into a texture.</summary>
        public event OnVideoReceived OnVideoReceived;

        internal void Receive(int width, int height) => OnVideoReceived?.Invoke(new Texture2D(width, height) { name = streamName });
    }

    /// <summary>An audio track.</summary>
    public class AudioStreamTrack : MediaStreamTrack
    {
    }

    /// <summary>A remote track has arrived.</summary>
    public class RTCTrackEvent
    {
        /// <summary>The track.</summary>
        public MediaStreamTrack Track { get; internal set; }
    }

    /// <summary>Handler of OnTrack.</summary>
    public delegate void DelegateOnTrack(RTCTrackEvent e);

    /// <summary>An error.</summary>
    public struct RTCError
    {
        /// <summary>What went wrong.</summary>
        public string message;
    }

    /// <summary>A yieldable operation; these finish at once.</summary>
    public class RTCSetSessionDescriptionAsyncOperation : CustomYieldInstruction
    {
        /// <summary>True when it failed.</summary>
        public bool IsError => Error.message != null;
        /// <summary>The failure.</summary>
        public RTCError Error { get; internal set; }

        /// <inheritdoc/>
        public override bool keepWaiting => false;
    }

    /// <summary>CreateOffer's operation.</summary>
    public class RTCSessionDescriptionAsyncOperation : RTCSetSessionDescriptionAsyncOperation
    {
        /// <summary>The description made.</summary>
        public RTCSessionDescription Desc { get; internal set; }
    }

    /// <summary>A peer connection.</summary>
    public class RTCPeerConnection : IDisposable
    {
        private static long nextSessionId = 1000;
        private readonly List<RTCRtpTransceiver> transceivers = new List<RTCRtpTransceiver>();
        private readonly List<VideoStreamTrack> remoteVideo = new List<VideoStreamTrack>();
        private string localSdp;
        private bool closed;

        /// <summary>Called for each remote track when the remote description is set.</summary>
        public DelegateOnTrack OnTrack;

        /// <summary>Adds a media section of that kind.</summary>
        public RTCRtpTransceiver AddTransceiver(TrackKind kind, RTCRtpTransceiverInit init = null)
        {
            var transceiver = new RTCRtpTransceiver { kind = kind, direction = init?.direction ?? RTCRtpTransceiverDirection.SendRecv };
            transceivers.Add(transceiver);
            return transceiver;
        }

        /// <summary>An offer with one media section per transceiver.</summary>
        public RTCSessionDescriptionAsyncOperation CreateOffer()
        {
            var sdp = new StringBuilder($"v=0\r\no=- {nextSessionId++} 2 IN IP4 127.0.0.1\r\ns=-\r\nt=0 0\r\n");
            sdp.Append("a=group:BUNDLE ").Append(string.Join(" ", Enumerable.Range(0, transceivers.Count))).Append("\r\n");
            for (int i = 0; i < transceivers.Count; i++)
            {
                bool audio = transceivers[i].kind == TrackKind.Audio;
                sdp.Append(audio ? "m=audio 9 UDP/TLS/RTP/SAVPF 111\r\n" : "m=video 9 UDP/TLS/RTP/SAVPF 96\r\n");
                sdp.Append($"c=IN IP4 0.0.0.0\r\na=mid:{i}\r\na=setup:actpass\r\na={transceivers[i].direction.ToString().ToLowerInvariant()}\r\n");
                sdp.Append(audio ? "a=rtpmap:111 opus/48000/2\r\n" : "a=rtpmap:96 H264/90000\r\n");
            }
            return new RTCSessionDescriptionAsyncOperation
            {
                Desc = new RTCSessionDescription { type = RTCSdpType.Offer, sdp = sdp.ToString() }, Error = Check(!closed)
            };
        }

        /// <summary>Sets the local description.</summary>
        public RTCSetSessionDescriptionAsyncOperation SetLocalDescription(ref RTCSessionDescription desc)
        {
            var op = new RTCSetSessionDescriptionAsyncOperation { Error = Check(!closed && desc.type == RTCSdpType.Offer && !string.IsNullOrEmpty(desc.sdp)) };
            localSdp = op.IsError ? localSdp : desc.sdp;
            return op;
        }

        /// <summary>Sets the remote answer; raises OnTrack for each section the remote sends and we receive.</summary>
        public RTCSetSessionDescriptionAsyncOperation SetRemoteDescription(ref RTCSessionDescription desc)
        {
            var op = new RTCSetSessionDescriptionAsyncOperation
            {
                Error = Check(!closed && localSdp != null && desc.type == RTCSdpType.Answer && desc.sdp != null && desc.sdp.StartsWith("v="))
            };
            if (op.IsError)
            {
                return op;
            }
            var lines = desc.sdp.Replace("\r\n", "\n").Split('\n');
            string name = lines.FirstOrDefault(l => l.StartsWith("s="))?.Substring(2);
            var sections = string.Join("\n", lines).Split("\nm=").Skip(1).ToArray();
            for (int i = 0; i < sections.Length && i < transceivers.Count; i++)
            {
                var local = transceivers[i].direction;
                bool remoteSends = sections[i].Contains("a=sendonly") || sections[i].Contains("a=sendrecv");
                if (remoteSends && (local == RTCRtpTransceiverDirection.RecvOnly || local == RTCRtpTransceiverDirection.SendRecv))
                {
                    MediaStreamTrack track = new AudioStreamTrack();
                    if (sections[i].StartsWith("video"))
                    {
                        var video = new VideoStreamTrack { streamName = name };
                        remoteVideo.Add(video);
                        WebRTC.Pending.Add(video);
                        track = video;
                    }
                    OnTrack?.Invoke(new RTCTrackEvent { Track = track });
                }
            }
            return op;
        }

        /// <summary>Closes the connection; its remote video stops.</summary>
        public void Close()
        {
            closed = true;
            WebRTC.Pending.RemoveAll(remoteVideo.Contains);
        }

        /// <summary>Closes and frees the connection.</summary>
        public void Dispose() => Close();

        private static RTCError Check(bool valid) => new RTCError { message = valid ? null : "Invalid session description or closed connection" };
    }

    /// <summary>The WebRTC engine's frame pump.</summary>
    public static class WebRTC
    {
        private const int FrameWidth = 1280;
        private const int FrameHeight = 720;
        internal static readonly List<VideoStreamTrack> Pending = new List<VideoStreamTrack>();
        private static int lastFrame = -1;

        static WebRTC()
        {
            Engine.ResetHooks += Pending.Clear;
        }

        /// <summary>Coroutine: at each end of frame, decodes the remote video that has arrived (1280x720 frames).</summary>
        public static IEnumerator Update()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();
                if (lastFrame != Time.frameCount)
                {
                    lastFrame = Time.frameCount;
                    foreach (var track in Pending.ToArray())
                    {
                        if (--track.framesToFirstFrame <= 0)
                        {
                            Pending.Remove(track);
                            track.Receive(FrameWidth, FrameHeight);
                        }
                    }
                }
            }
        }
    }
}
