/*
 * Runs the example host as a separate Mono process in a fresh temporary folder and checks its exit
 * code, its output and the proxy DLL file it leaves behind. NewHostFolder copies the built host
 * into a new temporary folder, and Run starts the host there with a space-separated list of method
 * names, capturing both output streams. Each test then rewrites, re-dates or deletes the template
 * file between runs to see when the proxy gets rebuilt.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace SubassemblyTests
{
  /// <summary>
  /// The static constructor runs once a process, so each case copies the built example host to a
  /// fresh folder and runs it under Mono as its own process.
  /// </summary>
  public class SubassemblyTests
  {
    /// <summary>
    /// Files starting with this name are skipped when copying, so each new folder starts without a
    /// proxy and the host must build it from the template.
    /// </summary>
    private const string ProxyDll = "b0c26d1eb1e747828b67917c50a093cc_Proxy.dll";
    /// <summary>
    /// Each forwarded call is expected to print its method name followed by this suffix, and whole
    /// output lines are compared against that.
    /// </summary>
    private const string Filled = ": RStO12_Tafel_4_Zeile_1_V2020_1 from b0c26d1eb1e747828b67917c50a093cc.xaml, version 13.0.1361.0";

    private static string NewHostFolder([CallerFilePath] string testsFile = "")
    {
      // Resolved relative to this source file through CallerFilePath, so the example project must
      // already be built in Debug for net48.
      string built = Path.Combine(Path.GetDirectoryName(testsFile), "..", "example", "bin", "Debug", "net48");
      string dir = Directory.CreateTempSubdirectory().FullName;
      foreach (string file in Directory.GetFiles(built))
        if (!Path.GetFileName(file).StartsWith(ProxyDll))
          File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
      return dir;
    }

    private static (int exitCode, string output, string error) Run(string dir, string calls)
    {
      var start = new ProcessStartInfo("mono", Path.Combine(dir, "ExampleHost.exe") + " " + calls)
      {
        RedirectStandardOutput = true,
        RedirectStandardError = true
      };
      using (Process process = Process.Start(start))
      {
        // Both streams are read to the end before WaitForExit, so the test does not wait on a
        // child still writing into an unread pipe.
        string output = process.StandardOutput.ReadToEnd();
        string error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output, error);
      }
    }

    [Fact]
    public void FirstLoadCompilesTemplateAndForwardsEachCall()
    {
      string dir = NewHostFolder();
      var run = Run(dir, "GetInputParameters GetOutputParameters GetLogicalNames Draw");
      Assert.Equal(0, run.exitCode);
      Assert.Equal(new[] { "GetInputParameters" + Filled, "GetOutputParameters" + Filled, "GetLogicalNames" + Filled, "Draw" + Filled },
        run.output.Split('\n', StringSplitOptions.RemoveEmptyEntries));
      Assert.True(File.Exists(Path.Combine(dir, ProxyDll)));
    }

    [Fact]
    public void ProxyIsRebuiltOnlyWhenTemplateIsNewer()
    {
      string dir = NewHostFolder();
      string template = Path.Combine(dir, "ProxyDllTemplate.tpl");
      string proxy = Path.Combine(dir, ProxyDll);
      string original = File.ReadAllText(template);
      Assert.Equal("Draw" + Filled + "\n", Run(dir, "Draw").output);

      File.WriteAllText(template, original.Replace("{0}:", "{0} again:"));
      // Dating the template one minute after the proxy makes it count as newer, so the host
      // rebuilds; the edit at 92 is dated one minute earlier and must be ignored.
      File.SetLastWriteTime(template, File.GetLastWriteTime(proxy).AddMinutes(1));
      Assert.Equal("Draw again" + Filled + "\n", Run(dir, "Draw").output);

      File.WriteAllText(template, original.Replace("{0}:", "{0} stale:"));
      File.SetLastWriteTime(template, File.GetLastWriteTime(proxy).AddMinutes(-1));
      Assert.Equal("Draw again" + Filled + "\n", Run(dir, "Draw").output);
    }

    [Fact]
    public void MissingTemplateKeepsTheProxyAndBrokenTemplateStopsIt()
    {
      string dir = NewHostFolder();
      Run(dir, "Draw");
      // The proxy from the first run is still there, so the host runs without the template.
      File.Delete(Path.Combine(dir, "ProxyDllTemplate.tpl"));
      var run = Run(dir, "Draw");
      Assert.Equal(0, run.exitCode);
      Assert.Equal("Draw" + Filled + "\n", run.output);

      dir = NewHostFolder();
      // Source that does not compile must give a nonzero exit, the error text on standard error,
      // and no proxy file.
      File.WriteAllText(Path.Combine(dir, "ProxyDllTemplate.tpl"), "not C#");
      run = Run(dir, "Draw");
      Assert.NotEqual(0, run.exitCode);
      Assert.Contains("Failed to compile assembly from source!", run.error);
      Assert.False(File.Exists(Path.Combine(dir, ProxyDll)));
    }
  }
}
