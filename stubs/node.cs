// Stand-in for the Node.js runtime's bin/node.exe: runs the machine's node with the same arguments.
using System.Diagnostics;
using System.Linq;

internal static class Node {
  private static int Main(string[] args) {
    ProcessStartInfo startInfo = new ProcessStartInfo("node", string.Join(" ", args.Select(arg => "\"" + arg + "\"")));
    startInfo.UseShellExecute = false;
    using (Process node = Process.Start(startInfo)) {
      node.WaitForExit();
      return node.ExitCode;
    }
  }
}
