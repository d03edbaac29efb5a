/*
 * Unpacks a zipped runtime embedded in the executable into a per-version-and-build folder under
 * local app data, then starts its bundled node.exe on desktop/server.mjs with no window and exits.
 * A named mutex keyed by build id serializes extraction across simultaneous launches. Extraction
 * fills a staging folder that is then moved into place, so the versioned folder appears whole or
 * not at all. Any exception shows an error box and returns 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

internal static class Launcher {
  [STAThread]
  private static int Main() {
    try {
      Assembly app = Assembly.GetExecutingAssembly();
      string build = Resource(app, "BuildId");
      string version = Resource(app, "Version");
      string root = Path.Combine(Environment.GetEnvironmentVariable("LOCALAPPDATA") ?? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MobServe", "versions");
      string runtime = Path.Combine(root, version + "-" + build);
      Directory.CreateDirectory(root);

      using (Mutex mutex = new Mutex(false, "Local\\MobServe-Package-" + build)) {
        try { mutex.WaitOne(); }
        catch (AbandonedMutexException) { }

        try {
          // Checking under the mutex lets a waiting launcher reuse the folder another one just
          // finished.
          if (!Directory.Exists(runtime)) Extract(app, root, runtime);
        } finally {
          mutex.ReleaseMutex();
        }
      }

      ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(runtime, "bin", "node.exe"));
      startInfo.Arguments = "\"" + Path.Combine(runtime, "desktop", "server.mjs") + "\"";
      startInfo.WorkingDirectory = runtime;
      startInfo.UseShellExecute = false;
      startInfo.CreateNoWindow = true;
      // The server is not awaited; disposing only releases the process handle.
      using (Process.Start(startInfo)) { }
      return 0;
    } catch (Exception ex) {
      MessageBox.Show("تعذّر تشغيل MobServe.\r\n" + ex.Message, "MobServe", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
      return 1;
    }
  }

  private static string Resource(Assembly app, string name) {
    using (StreamReader reader = new StreamReader(app.GetManifestResourceStream(name))) return reader.ReadToEnd().Trim();
  }

  private static void Extract(Assembly app, string root, string runtime) {
    string staging = Path.Combine(root, "s-" + Guid.NewGuid().ToString("N").Substring(0, 8));
    Directory.CreateDirectory(staging);
    try {
      using (Stream payload = app.GetManifestResourceStream("Payload")) using (ZipArchive zip = new ZipArchive(payload, ZipArchiveMode.Read)) zip.ExtractToDirectory(staging);
      Directory.Move(staging, runtime);
    } finally {
      // After a successful move staging no longer exists, so this only removes partial output.
      if (Directory.Exists(staging)) Directory.Delete(staging, true);
    }
  }
}
