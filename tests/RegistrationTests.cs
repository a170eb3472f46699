using System;
using ContextMenuExtensionWithIcons;
using LogicNP.EZShellExtensions;
using Microsoft.Win32;
using TellaLor;
using Xunit;

namespace ShellExtensions.Tests
{
  public class RegistrationTests
  {
    private static RegistryKey HandlerKey(string _szExtension, string _szKind, Type _oType)
    {
      return Registry.CurrentUser.OpenSubKey(ShellExtension.HandlersKey(_szExtension, _szKind) + "\\" + _oType.FullName);
    }

    [Fact]
    public void EachExtensionIsRegisteredForItsTargetsThenRemoved()
    {
      Type[] aoOverlays = { typeof(BS4SyncStatusExtensionDone), typeof(BS4SyncStatusExtensionError),
        typeof(BS4SyncStatusExtensionRunning), typeof(BS4SyncStatusExtensionWait) };

      BS4ContextMenu.Register(typeof(BS4ContextMenu));
      BS4SyncStatusExtensionDone.Register(typeof(BS4SyncStatusExtensionDone));
      BS4SyncStatusExtensionError.Register(typeof(BS4SyncStatusExtensionError));
      BS4SyncStatusExtensionRunning.Register(typeof(BS4SyncStatusExtensionRunning));
      BS4SyncStatusExtensionWait.Register(typeof(BS4SyncStatusExtensionWait));
      BS4IconExt.Register(typeof(BS4IconExt));

      using (RegistryKey oKey = HandlerKey("*", "ContextMenuHandlers", typeof(BS4ContextMenu)))
        Assert.Equal(typeof(BS4ContextMenu).Assembly.Location, oKey.GetValue("Assembly"));
      foreach (Type oOverlay in aoOverlays)
      {
        foreach (string szExtension in new[] { "*", "folder" })
        {
          using (RegistryKey oKey = HandlerKey(szExtension, "ShellIconOverlayIdentifiers", oOverlay))
            Assert.Equal(oOverlay.Assembly.Location, oKey.GetValue("Assembly"));
        }
      }
      foreach (string szExtension in new[] { ".bbx", ".bbe", ".bbpk" })
      {
        using (RegistryKey oKey = HandlerKey(szExtension, "IconHandler", typeof(BS4IconExt)))
          Assert.Equal(typeof(BS4IconExt).Assembly.Location, oKey.GetValue("Assembly"));
      }
      Assert.Null(HandlerKey(".bbx", "ContextMenuHandlers", typeof(BS4ContextMenu)));

      BS4ContextMenu.UnRegister(typeof(BS4ContextMenu));
      BS4SyncStatusExtensionDone.UnRegister(typeof(BS4SyncStatusExtensionDone));
      BS4SyncStatusExtensionError.UnRegister(typeof(BS4SyncStatusExtensionError));
      BS4SyncStatusExtensionRunning.UnRegister(typeof(BS4SyncStatusExtensionRunning));
      BS4SyncStatusExtensionWait.UnRegister(typeof(BS4SyncStatusExtensionWait));
      BS4IconExt.UnRegister(typeof(BS4IconExt));

      Assert.Null(HandlerKey("*", "ContextMenuHandlers", typeof(BS4ContextMenu)));
      foreach (Type oOverlay in aoOverlays)
        Assert.Null(HandlerKey("folder", "ShellIconOverlayIdentifiers", oOverlay));
      Assert.Null(HandlerKey(".bbpk", "IconHandler", typeof(BS4IconExt)));
    }
  }
}
