/*
 * Streams one monitor's desktop, with optional audio, to an RTMP server by running a bundled
 * ffmpeg executable as a hidden child process. StartStreamAsync kills ffmpeg processes of the same
 * name and waits for monitors, a valid frame size and a room code. It then builds the command line
 * and starts the process. If the process exits while streaming is still on, the main thread
 * restarts it, until the tenth restart since the last EndStream. Changing quality, room code or
 * monitor ends a running stream and starts a new one a second later.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using MetaversePack.Runtime;
using NormelorUtility;
using UnityEngine;
using Debug = NormelorUtility.Debug;

public class FfmpegProcessRecorder : MonoBehaviour
{
    private const string PLAYER_PREFS_LAST_FFMPEG_PROCESS_ID = "LAST_FFMPEG_PROCESS_ID";
    
    public enum RecordQuality
    {
        Low,
        Medium,
        High
    }
    [Header("Server settings")] 
    [SerializeField] private string serverIp = "192.168.0.107";

    [Header("Recording settings")] 
    [SerializeField, Range(0, 60)] private int framerate = 30;
    
    private RecordQuality _recordQuality = RecordQuality.Medium;
    /// <summary>
    /// The event fires before the field is stored, but the restart reads the quality only after its
    /// one-second delay, so it uses the new value.
    /// </summary>
    public RecordQuality recordQuality
    {
        get => _recordQuality;
        set
        {
            // On Change accade qualcosa
            OnStreamSettingsChange?.Invoke();
            _recordQuality = value;
        }
    }

    private string _roomCode;
    public string roomCode {
        get => _roomCode;
        set
        {
            // On Change accade qualcosa
            OnStreamSettingsChange?.Invoke();
            _roomCode = value;
        }
    }
    public bool streamStarted { get; private set; }
    public int monitorActiveId { get; private set; }
    
    private string processArgument;
    private Process process;
    private bool streamAudio;

    private FMDesktopManager desktopManager;

    private int restartCount;
    
    /// <summary>
    /// Maps quality to the x264 -crf value, where lower means higher quality and larger output:
    /// High gives 28, Low gives 60.
    /// </summary>
    private int recordQualityCode => recordQuality switch
    {
        RecordQuality.High => 28,
        RecordQuality.Medium => 40,
        RecordQuality.Low => 60,
        _ => 40
    };
    public int MonitorCount => desktopManager.MonitorCount;

    public System.Action OnStreamSettingsChange;
    public System.Action OnErrorExitProcess;

    private string ffmpegAppSubname;
    private System.Threading.SynchronizationContext mainThread;
    
    private void Awake()
    {
        // Captured so that Exited callbacks from a worker thread can be posted back to this
        // thread.
        mainThread = System.Threading.SynchronizationContext.Current;
        desktopManager = gameObject.AddComponent<FMDesktopManager>();
        ffmpegAppSubname = Resources.Load<FfmpegStreamerSettings>("ffmepgStreamerSettings").ffmepgSuffix;
    }

    private void OnEnable()
    {
        OnStreamSettingsChange += RestartStreamAfterChanges;
    }

    private void OnDisable()
    {
        OnStreamSettingsChange -= RestartStreamAfterChanges;
    }

    private void OnDestroy()
    {
        EndStream();
        Destroy(desktopManager);
    }

    /// <summary>
    /// Only an exit of the current process while streamStarted is still true triggers a restart.
    /// EndStream clears that flag. Exited is raised on a worker thread, so it is handled on the
    /// main thread.
    /// </summary>
    private void OnProcessExited(object sender, EventArgs e) => mainThread.Post(_ =>
    {
        if (streamStarted && sender == process)
            RestartStream();
        Debug.LogMessage("Exited", Debug.LogType.Verbose);
    }, null);


    private async void RestartStream()
    {
        // Only EndStream resets restartCount, so a successful start does not clear it.
        if (restartCount < 10)
        {
            restartCount++;
            await StartStreamAsync(streamAudio);
        }
        else
        {
            OnErrorExitProcess?.Invoke();
            Debug.LogMessage("Stream can't start for a error with recording process.\n" + processArgument,
                Debug.LogType.Verbose);
        }
    }

    private async void RestartStreamAfterChanges()
    {
        // Does nothing unless a stream is running. The one-second pause lets the killed process
        // exit before a new one is started.
        if(!streamStarted)
            return;
        EndStream();
        await Task.Delay(1000);
        await StartStreamAsync(streamAudio);
    }

    public void SetMonitorActiveId(int monitorId)
    {
        monitorActiveId = monitorId;
        RestartStreamAfterChanges();
    }

    public async Task<bool> StartStreamAsync(bool streamAudio, int monitorId = -1)
    {
        this.streamAudio = streamAudio;
        
        // Kills every running process with this executable name, not only the one this component
        // started.
        var ffmpegProcessesRunning = System.Diagnostics.Process.GetProcessesByName("ffmpeg" + ffmpegAppSubname);
        foreach (var ffmpegProcess in ffmpegProcessesRunning)
        {
            ffmpegProcess.Kill();
            ffmpegProcess.Dispose();
        }

        if (monitorId != -1)
            SetMonitorActiveId(monitorId);

        // These loops yield until there are monitors, the chosen monitor is larger than 1x1 and a
        // room code is set, with no timeout.
        while (desktopManager.MonitorCount == 0)
            await Task.Yield();

        if (!desktopManager.AvailableMonitor(monitorActiveId))
        {
            Debug.LogMessage("Not available monitor with ID: " + monitorActiveId, Debug.LogType.Error);
            return await Task.FromResult(false);
        }

        var monitor = desktopManager.FMMonitors[monitorActiveId];

        while (monitor.FrameWidth <= 1 || monitor.FrameHeight <= 1)
            await Task.Yield();

        while (roomCode == null)
            await Task.Yield();

        // The stream key is appPrefix plus the escaped room code, so "a b" is sent as "a%20b". The
        // audio input and -ar 44100 are added only when streamAudio is true.
        processArgument = "-rtbufsize 100M " +
                          (streamAudio ? " -f dshow -i audio=\"virtual-audio-capturer\"" : "") +
                          "  -f gdigrab -probesize 10M " +
                          $"-draw_mouse 1 -video_size {monitor.FrameWidth}x{monitor.FrameHeight} -offset_x {monitor.MonitorOffsetX} " +
                          $"-offset_y {monitor.MonitorOffsetY} -i desktop -c:v libx264 -r {framerate} " +
                          $"-preset ultrafast -tune zerolatency {(streamAudio ? "-ar 44100" : "")} " +
                          $"-crf {recordQualityCode} -pix_fmt yuv420p -f flv rtmp://{serverIp}/live/{ConnectionStabilizer.appPrefix + Uri.EscapeDataString(roomCode)}";

        Debug.LogMessage(processArgument, Debug.LogType.Verbose);

        // Because of the sender == process check in OnProcessExited, exits of earlier processes
        // cause no restart.
        process?.Dispose();
        process = new Process();
        process.StartInfo.FileName = Application.streamingAssetsPath + "/ffmpeg/bin/ffmpeg" + ffmpegAppSubname +".exe";
        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        process.StartInfo.Arguments = processArgument;
        process.EnableRaisingEvents = true;
        process.Exited += OnProcessExited;

        process.Start();
        streamStarted = true;

        return await Task.FromResult(true);
    }

    public void EndStream()
    {
        restartCount = 0;
        try
        {
            // If no process was ever started, this access throws. The exception is caught and
            // logged, and streamStarted is still cleared.
            if (!process.HasExited)
                process.Kill();
        }
        catch (Exception e)
        {
            Debug.LogMessage(e.Message, Debug.LogType.Error);
        }

        streamStarted = false;
    }
}
