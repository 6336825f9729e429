using System.Diagnostics;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Script {
  /// <summary>
  /// Runs the script of a process: an executable file in the Scripts folder beside the plug-in, named after the
  /// process (extension aside). Its output: line 1 the document's name, line 2 its path or address, then
  /// optionally a line "private". A script that fails, times out or prints nothing gives no document.
  /// </summary>
  public static class ScriptDocumentProvider {
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds (5);
    private static Dictionary<string, string> _scripts = new ();

    public static void LoadScripts (string assemblyDir) {
      var scripts = new Dictionary<string, string> (StringComparer.OrdinalIgnoreCase);
      var folder = Path.Combine (assemblyDir, "Scripts");
      if (Directory.Exists (folder)) {
        foreach (var file in Directory.GetFiles (folder).Order ()) {
          if ((File.GetUnixFileMode (file) & (UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute)) != 0)
            scripts.TryAdd (Path.GetFileNameWithoutExtension (file), file);
        }
      }
      _scripts = scripts;
    }

    public static DocumentInfo GetDocument (ApplicationInfo application) => Run (application.ProcessName)?.DocumentInfo;

    public static bool IsPrivate (string processName) => Run (processName)?.IsPrivate == true;

    private static DocumentData? Run (string processName) {
      if (!_scripts.TryGetValue (processName, out var script))
        return null;
      try {
        using var process = Process.Start (new ProcessStartInfo (script) { RedirectStandardOutput = true })!;
        var output = process.StandardOutput.ReadToEndAsync ();
        if (!process.WaitForExit (Timeout) || !output.Wait (Timeout)) {
          process.Kill (true);
          return null;
        }
        var lines = output.Result.Split ('\n', StringSplitOptions.TrimEntries);
        if (process.ExitCode != 0 || lines[0].Length == 0)
          return null;
        var path = lines.Length > 1 && lines[1].Length > 0 ? lines[1] : null;
        var isPrivate = lines.Skip (2).Any (l => l.Equals ("private", StringComparison.OrdinalIgnoreCase));
        return new DocumentData (new DocumentInfo (lines[0], path), isPrivate);
      } catch (System.ComponentModel.Win32Exception) {
        return null; // the script could not be started
      }
    }
  }
}
