/*
 * Tests that drive the context menu and the overlay extensions against a real agent process, which
 * they find by process name and launch from an executable in the test base directory. Helpers take
 * a snapshot of running agent ids, poll a condition, make a unique temp folder and click a menu
 * item by its verb. The menu test sets registry values under the agent key and changes the current
 * directory. It restores both in a finally block and kills only the agents started since its
 * snapshot. The overlay test starts the agent itself in a folder that holds a status file. Each
 * test expects that no agent is running when it starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ContextMenuExtensionWithIcons;
using LogicNP.EZShellExtensions;
using Microsoft.Win32;
using Xunit;

namespace ShellExtensions.Tests
{
  public class AgentTests
  {
    private static readonly string ms_szBundle = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DalvovioSecureSync");

    private static List<int> AgentIds()
    {
      return Process.GetProcessesByName("DalvovioSecureSync").Select(oProcess => oProcess.Id).ToList();
    }

    /// <summary>
    /// Kills only ids missing from the snapshot, so an agent that was already running before the
    /// test survives.
    /// </summary>
    private static void StopAgentsStartedSince(List<int> _aiBefore)
    {
      foreach (int iId in AgentIds().Except(_aiBefore))
        Process.GetProcessById(iId).Kill();
    }

    /// <summary>
    /// Polls up to 100 times, 200 ms apart (about 20 seconds), then checks once more so that a late
    /// success still counts; on timeout it returns false rather than throwing.
    /// </summary>
    private static bool WaitFor(Func<bool> _oCondition)
    {
      for (int i = 0; i < 100 && !_oCondition(); ++i)
        Thread.Sleep(200);
      return _oCondition();
    }

    private static string NewFolder()
    {
      // The GUID in "N" format adds 32 hex digits, so repeated runs get separate folders.
      string szFolder = Path.Combine(Path.GetTempPath(), "BS4Test" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(szFolder);
      return szFolder;
    }

    private static void Click(string _szVerb, params string[] _aszFiles)
    {
      BS4ContextMenu oMenu = new BS4ContextMenu();
      oMenu.Initialize(_aszFiles);
      // Single throws unless exactly one item has the verb, so a missing menu item fails the test,
      // and ExecuteItem must report success.
      Assert.True(oMenu.ExecuteItem(oMenu.GetMenuItems().Single(oItem => oItem.Verb == _szVerb)));
    }

    [Fact]
    public void MenuCommandsStartTheAgentFromAppAndReachIt()
    {
      List<int> aiBefore = AgentIds();
      // No agent may exist beforehand; otherwise the test could not show that the click started
      // one.
      Assert.Empty(aiBefore);
      string szFolder = NewFolder();
      string szLog = Path.Combine(szFolder, "commands.log");
      string szOldFolder = Environment.CurrentDirectory;
      Registry.SetValue(ContextMenuTests.AgentKey, "app", ms_szBundle);
      Registry.SetValue(ContextMenuTests.AgentKey, "encrypt", "on");
      try
      {
        // commands.log is expected in this folder, so the agent started by the click must pick up
        // the current directory as its working directory.
        Environment.CurrentDirectory = szFolder;
        Click("openbb", "/data/a.bbx", "/data/b.bbx");
        Assert.NotEmpty(AgentIds());
        // Waits until the last path appears, because the agent writes asynchronously, and only
        // then compares the exact log: the command name, then one path per line.
        Assert.True(WaitFor(() => File.Exists(szLog) && File.ReadAllText(szLog).EndsWith("b.bbx\n")));
        Assert.Equal("ctOpenFiles\n/data/a.bbx\n/data/b.bbx\n", File.ReadAllText(szLog));

        // The second click goes to the agent that is already running, and its entry is appended
        // after the first.
        Click("encryptbb", "/data/report.pdf");
        Assert.True(WaitFor(() => File.ReadAllText(szLog).EndsWith("ctEncryptRegFile\n/data/report.pdf\n")));
      }
      finally
      {
        Environment.CurrentDirectory = szOldFolder;
        StopAgentsStartedSince(aiBefore);
        // DeleteValue with false ignores a value that is not there, so cleanup works even if setup
        // failed part way.
        using (RegistryKey oKey = Registry.CurrentUser.OpenSubKey(@"Software\TaldaDor Ltd\Dalvovio Secure Sync", true))
        {
          oKey.DeleteValue("app", false);
          oKey.DeleteValue("encrypt", false);
        }
      }
    }

    [Fact]
    public void WithNoAppAndNoAgentTheCommandIsDroppedAndTheCallReturns()
    {
      Assert.Empty(AgentIds());
      // With no "app" value and no agent, Click still requires ExecuteItem to return true, and no
      // process may appear.
      Click("decryptbb", "/data/a.bbe");
      Assert.Empty(AgentIds());
    }

    [Fact]
    public void EachOverlayShowsForItsOwnStatusesUnderTheRoot()
    {
      string szFolder = NewFolder();
      string szRoot = Path.Combine(szFolder, "Root");
      // The first line names the root, and each later line pairs a status with a path; the .bbxtmp
      // entry is listed as DONE but must show nothing.
      File.WriteAllLines(Path.Combine(szFolder, "sync-status.txt"), new[] { szRoot,
        "DONE " + szRoot + "/Done.txt", "ERROR " + szRoot + "/error.txt", "RUNNING " + szRoot + "/running.txt",
        "TODO " + szRoot + "/todo.txt", "DONE " + szRoot + "/x~.bbxtmp" });
      OverlayIconExtension[] aoOverlays = { new BS4SyncStatusExtensionDone(), new BS4SyncStatusExtensionError(),
        new BS4SyncStatusExtensionRunning(), new BS4SyncStatusExtensionWait() };

      // The agent is started directly in the folder that holds sync-status.txt, with its output
      // redirected.
      ProcessStartInfo oStart = new ProcessStartInfo(ms_szBundle);
      oStart.WorkingDirectory = szFolder;
      oStart.UseShellExecute = false;
      oStart.RedirectStandardOutput = true;
      using (Process oAgent = Process.Start(oStart))
      {
        try
        {
          // Builds one digit per overlay in array order (Done, Error, Running, Wait); for example,
          // "0100" means only Error shows.
          Func<string, string> oShown = szFile =>
            string.Concat(aoOverlays.Select(oOverlay => oOverlay.ShouldDisplayOverlayIcon(szFile) ? "1" : "0"));
          // Waits until the agent has read the status file; the later checks then read without
          // waiting.
          Assert.True(WaitFor(() => oShown(szRoot + "/Done.txt") == "1000"));
          Assert.Equal("0100", oShown(szRoot + "/error.txt"));
          Assert.Equal("0010", oShown(szRoot + "/running.txt"));
          Assert.Equal("0001", oShown(szRoot + "/todo.txt"));
          // An unlisted file under the root shows Wait, while a file outside the root shows no
          // overlay.
          Assert.Equal("0001", oShown(szRoot + "/unlisted.txt"));
          Assert.Equal("0000", oShown(szFolder + "/outside.txt"));
          Assert.Equal("0000", oShown(szRoot + "/x~.bbxtmp"));
          foreach (OverlayIconExtension oOverlay in aoOverlays)
            Assert.True(File.Exists(oOverlay.GetOverlayIconFile()));
        }
        finally
        {
          oAgent.Kill();
        }
      }
      // Once the agent is killed, Done must eventually stop showing, so the overlays follow a live
      // agent.
      Assert.True(WaitFor(() => aoOverlays[0].ShouldDisplayOverlayIcon(szRoot + "/Done.txt") == false));
    }
  }
}
