using System.Diagnostics;
using UnityEngine;

/// <summary>
/// A simple script that opens up the on-screen keyboard on windows when clicking on an input field.
/// </summary>
public class WindowsTouchscreenFix : MonoBehaviour
{
    /// <summary>
    /// The keyboard process is kept so that it can be killed when the field loses focus.
    /// </summary>
    private Process process;

    private string keyboardPath = "osk.exe";

    /// <summary>Used to setup the keyboard</summary>
    private void OnInputFieldSelect(string text)
    {
        // Starts a keyboard only when none is running, so selecting again does not open a second
        // one.
        if ((process != null && process.HasExited) || process == null)
        {
            try
            {
                ShowKeyboard();
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
    }

    /// <summary>Used to close down the keyboard</summary>
    private void OnInputFieldExit(string text)
    {
        HideKeyboard();
    }

    private void ShowKeyboard()
    {
        process = Process.Start(keyboardPath);
    }

    private void HideKeyboard()
    {
        // A process that has already exited is left alone, because Kill on it would throw.
        if (process != null)
        {
            if(!process.HasExited)
            {
                process.Kill();
            }
        }
    }
}
