/*
 * Tests a launcher executable run under mono. It must exit with code zero and leave a server on
 * the port from PORT, and that server answers with its process id and a folder. Two runs that
 * share one LOCALAPPDATA must report the same folder, which must be the only one under
 * MobServe/versions. A second test calls the private static Extract by reflection, with the test
 * assembly as source, and expects an exception and an empty root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using Xunit;

public class LauncherTests {
  [Fact]
  public void StartsServerFromOneFolderPerBuild() {
    string local = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    string[] folders = new string[2];
    for (int i = 0; i < 2; i++) {
      ProcessStartInfo startInfo = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MobServe.exe"));
      startInfo.UseShellExecute = false;
      startInfo.EnvironmentVariables["LOCALAPPDATA"] = local;
      startInfo.EnvironmentVariables["PORT"] = (18080 + i).ToString();
      using (Process launcher = Process.Start(startInfo)) {
        launcher.WaitForExit();
        Assert.Equal(0, launcher.ExitCode);
      }
      // The answer is split at the first space only, so a folder path containing spaces stays
      // whole.
      string[] answer = Get("http://127.0.0.1:" + (18080 + i)).Split(new[] { ' ' }, 2);
      Process.GetProcessById(int.Parse(answer[0])).Kill();
      folders[i] = answer[1];
    }
    Assert.Equal(folders[0], folders[1]);
    Assert.Equal(folders[0], Assert.Single(Directory.GetDirectories(Path.Combine(local, "MobServe", "versions"))));
  }

  [Fact]
  public void FailedUnpackLeavesNoFolder() {
    string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    MethodInfo extract = Type.GetType("Launcher, MobServe").GetMethod("Extract", BindingFlags.NonPublic | BindingFlags.Static);
    Assert.ThrowsAny<Exception>(() => extract.Invoke(null, new object[] { typeof(LauncherTests).Assembly, root, Path.Combine(root, "runtime") }));
    Assert.Empty(Directory.GetFileSystemEntries(root));
  }

  private static string Get(string url) {
    // Fifty failures are each followed by a 100 ms sleep, about five seconds in all. The 51st
    // failure fails the filter and propagates.
    for (int tries = 0; ; tries++) {
      try {
        using (WebClient client = new WebClient()) return client.DownloadString(url);
      } catch (WebException) when (tries < 50) {
        Thread.Sleep(100);
      }
    }
  }
}
