/*
 * Starts the Host program as a child process, with its data folder set through the environment. It
 * types commands into the program's standard input one line at a time, and collects standard
 * output (the printed screens) and standard error (the log) into two buffers. Background read
 * callbacks fill those buffers under a lock. A test either drives a run step by step with Send,
 * ScreenAfter and End, or calls Run for a whole script. ScreenAfter finds a screen by locating the
 * "> command" line in the output and cutting up to the next prompt. The assembly attribute keeps
 * tests from running in parallel.
 */
using System.Diagnostics;
using System.Text;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZennoRa.Tests;

/// <summary>
/// Runs stubs/Host as a process on its own data folder, types commands and reads the screens.
/// </summary>
public sealed class HostRun : IDisposable
{
    private readonly Process _process;
    private readonly StringBuilder _output = new();
    private readonly StringBuilder _log = new();

    public HostRun(string dataFolder, params (string Name, string Value)[] settings)
    {
        // The configuration folder is the parent of the output folder, so the Host.dll that runs
        // matches this build. For example, bin/Debug/net10.0 gives Debug.
        var config = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        var host = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Host/bin", config, "net10.0/Host.dll"));
        var start = new ProcessStartInfo("dotnet", host)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        start.Environment["ZENNORA_DATA"] = dataFolder;
        // Both content settings are dropped so the host never inherits them from the runner's
        // environment. The settings applied next can still set them per test.
        start.Environment.Remove("TOOLKIT_API_URL");
        start.Environment.Remove("TOOLKIT_CONTENT");
        foreach (var (name, value) in settings) start.Environment[name] = value;
        _process = Process.Start(start)!;
        // These callbacks run on other threads while a test reads Output or Log, so every access
        // to the two builders takes their lock.
        _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.ErrorDataReceived += (_, e) => { lock (_log) _log.AppendLine(e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
    }

    public static string NewDataFolder() => Directory.CreateTempSubdirectory("zennora-").FullName;

    public string Output { get { lock (_output) return _output.ToString(); } }

    public string Log { get { lock (_log) return _log.ToString(); } }

    public HostRun Send(params string[] commands)
    {
        foreach (var command in commands) _process.StandardInput.WriteLine(command);
        return this;
    }

    /// <summary>Waits until the screen after the command's nth run (from 0) has been printed.</summary>
    public string ScreenAfter(string command, int nth = 0)
    {
        // Polls every 50 ms for up to 60 seconds, rereading the whole output on each pass.
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (DateTime.UtcNow < deadline)
        {
            var output = Output;
            var start = -1;
            for (var i = 0; i <= nth; i++)
            {
                // Each search starts one past the previous match, so nth 2 finds the third ">
                // command" line.
                start = output.IndexOf("> " + command + "\n", start + 1, StringComparison.Ordinal);
                if (start < 0) break;
            }
            if (start >= 0)
            {
                // The screen ends where the next prompt begins. With no next prompt the screen may
                // still be printing, so it is only cut at the end of the output once the process
                // has exited.
                var end = output.IndexOf("\n> ", start + 1, StringComparison.Ordinal);
                if (end >= 0 || _process.HasExited) return output[start..(end < 0 ? output.Length : end)];
            }
            else if (_process.HasExited) break;
            Thread.Sleep(50);
        }
        throw new TimeoutException("no screen after " + command + ":\n" + Output);
    }

    /// <summary>Ends the input and returns the exit code.</summary>
    public int End()
    {
        // Closing standard input marks the end of the commands, after which the host is expected
        // to exit.
        _process.StandardInput.Close();
        Assert.True(_process.WaitForExit(60000), "the host did not end");
        // The parameterless wait also lets the asynchronous output and error readers reach end of
        // stream, so Output is complete afterwards.
        _process.WaitForExit();
        return _process.ExitCode;
    }

    /// <summary>Runs the commands to the end of the input and returns everything printed.</summary>
    public static string Run(string dataFolder, params string[] commands)
    {
        using var run = new HostRun(dataFolder);
        run.Send(commands);
        Assert.Equal(0, run.End());
        return run.Output;
    }

    public void Dispose()
    {
        // Kills the whole process tree when a test fails before End has let the host exit.
        if (!_process.HasExited) _process.Kill(true);
        _process.Dispose();
    }
}
