using System;
using System.Collections;
using System.Text;
using Unity.WebRTC;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// WHIP player of an SRS stream: StartServer prepares a receive-only peer connection and the
/// webRtcUpdate coroutine, which (once a caller starts it) posts the SDP offer to url, applies the
/// answer and keeps WebRTC updated; OnTextureReadyEvent fires when the video texture arrives.
/// </summary>
public class SrsPlayer : MonoBehaviour
{
    /// <summary>
    /// WHIP play endpoint, e.g. http://host:1985/rtc/v1/whip-play/?app=live&amp;stream=name.
    /// </summary>
    public string url;

    /// <summary>
    /// Raised with the texture the remote video is decoded into.
    /// </summary>
    public event Action<Texture> OnTextureReadyEvent;

    protected bool serverInitialized;
    protected RTCPeerConnection pc;
    protected IEnumerator webRtcUpdate;

    protected virtual void Awake()
    {
    }

    /// <summary>
    /// Creates the peer connection (audio and video, receive only) and webRtcUpdate; it does not
    /// start the coroutine.
    /// </summary>
    public void StartServer()
    {
        pc = new RTCPeerConnection();
        pc.OnTrack = OnTrack;
        var init = new RTCRtpTransceiverInit { direction = RTCRtpTransceiverDirection.RecvOnly };
        pc.AddTransceiver(TrackKind.Audio, init);
        pc.AddTransceiver(TrackKind.Video, init);
        webRtcUpdate = Play(pc);
        serverInitialized = true;
    }

    private void OnTrack(RTCTrackEvent e)
    {
        if (e.Track is VideoStreamTrack video)
        {
            video.OnVideoReceived += texture => OnTextureReadyEvent?.Invoke(texture);
        }
    }

    /// <summary>
    /// Negotiates with the server (retrying every 3 s until it answers), then runs WebRTC.Update
    /// inline, so stopping this coroutine also stops the updates.
    /// </summary>
    private IEnumerator Play(RTCPeerConnection peer)
    {
        var offerOp = peer.CreateOffer();
        yield return offerOp;
        var offer = offerOp.Desc;
        yield return peer.SetLocalDescription(ref offer);

        string answerSdp = null;
        while (answerSdp == null)
        {
            using (var request = new UnityWebRequest { url = url, method = "POST" })
            {
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(offer.sdp)) { contentType = "application/sdp" };
                request.downloadHandler = new DownloadHandlerBuffer();
                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.Success)
                {
                    answerSdp = request.downloadHandler.text;
                }
                else
                {
                    Debug.LogWarning("SrsPlayer: WHIP play failed: " + request.error);
                }
            }

            if (answerSdp == null)
            {
                yield return new WaitForSeconds(3f);
            }
        }

        var answer = new RTCSessionDescription { type = RTCSdpType.Answer, sdp = answerSdp };
        var answerOp = peer.SetRemoteDescription(ref answer);
        yield return answerOp;
        if (answerOp.IsError)
        {
            Debug.LogError("SrsPlayer: " + answerOp.Error.message);
            yield break;
        }

        var update = WebRTC.Update();
        while (update.MoveNext())
        {
            yield return update.Current;
        }
    }
}
