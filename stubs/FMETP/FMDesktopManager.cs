// Stand-in for FMETP STREAM's FMDesktopManager: the desktop's monitors come from the DESKTOP_MONITORS
// setting ("1920x1080,1280x720", side by side from the left; default one 1920x1080 monitor). They
// are reported on Start and their frame size is known after the first captured frame (next Update).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>One desktop monitor.</summary>
public class FMMonitor
{
    /// <summary>Monitor width in pixels.</summary>
    public int Width;
    /// <summary>Monitor height in pixels.</summary>
    public int Height;
    /// <summary>Width of the last captured frame (0 before the first).</summary>
    public int FrameWidth;
    /// <summary>Height of the last captured frame (0 before the first).</summary>
    public int FrameHeight;
    /// <summary>Left edge on the virtual desktop.</summary>
    public int MonitorOffsetX;
    /// <summary>Top edge on the virtual desktop.</summary>
    public int MonitorOffsetY;
}

/// <summary>Desktop capture: the monitors and their captured frame sizes.</summary>
public class FMDesktopManager : MonoBehaviour
{
    /// <summary>The monitors (empty until Start).</summary>
    public List<FMMonitor> FMMonitors = new List<FMMonitor>();

    /// <summary>Number of monitors found.</summary>
    public int MonitorCount => FMMonitors.Count;

    /// <summary>True when a monitor with that index exists.</summary>
    public bool AvailableMonitor(int id) => id >= 0 && id < FMMonitors.Count;

    private void Start()
    {
        int x = 0;
        foreach (var size in (Environment.GetEnvironmentVariable("DESKTOP_MONITORS") ?? "1920x1080").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            var wh = size.Trim().Split('x');
            if (wh.Length == 2 && int.TryParse(wh[0], out int w) && int.TryParse(wh[1], out int h) && w > 0 && h > 0)
            {
                FMMonitors.Add(new FMMonitor { Width = w, Height = h, MonitorOffsetX = x });
                x += w;
            }
        }
    }

    private void Update()
    {
        foreach (var monitor in FMMonitors)
        {
            monitor.FrameWidth = monitor.Width;
            monitor.FrameHeight = monitor.Height;
        }
    }
}
