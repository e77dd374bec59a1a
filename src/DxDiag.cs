/*
 * Starts dxdiag without a window and lets a per-frame caller poll until it exits or a timeout
 * passes.
 */
using System.Diagnostics;

public class DxDiag
{
    static Process process;
    static float leftTime;
    static float createFileTimeout = 20.0f;
    public static bool GetDxDiag(string dxdiagFile)
    {
        process = new Process();
        process.StartInfo.FileName = "C:\\Windows\\System32\\dxdiag.exe";
        process.StartInfo.Arguments = dxdiagFile;
        process.StartInfo.CreateNoWindow = true;
        process.EnableRaisingEvents = true;

        leftTime = 0;

        bool started = false;

        try
        {
            started = process.Start();
        }
        catch
        {
        }

        return started;
    }

    /// <summary>
    /// Returns true once the process has exited, while waitForFile stays true as long as it runs;
    /// with no process, or after more than 20 seconds of summed deltaTime, both are false and the
    /// process is dropped.
    /// </summary>
    public static bool Update(float deltaTime, out bool waitForFile)
    {
        if (process == null)
        {
            waitForFile = false;
            return false;
        }

        if (leftTime > createFileTimeout)
        {
            process = null;
            waitForFile = false;
            return false;
        }

        if (process.HasExited)
        {
            process = null;
            waitForFile = false;
            return true;
        }

        leftTime += deltaTime;
        waitForFile = true;
        return false;
    }
}
