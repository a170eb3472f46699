/*
 * Registers every extension by calling, through reflection, its public static methods marked with
 * ComRegisterFunctionAttribute. It checks each handler key under HKCU and its Assembly value, then
 * calls the unregister methods and checks that the keys are gone.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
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
      // OpenSubKey returns null for a missing key, and the removal checks rely on that.
      return Registry.CurrentUser.OpenSubKey(ShellExtension.HandlersKey(_szExtension, _szKind) + "\\" + _oType.FullName);
    }

    /// <summary>
    /// The order matters: indices 1 to 4 must be the four overlay extensions that the loops below
    /// walk.
    /// </summary>
    private static readonly Type[] ms_aoExtensions = { typeof(BS4ContextMenu), typeof(BS4SyncStatusExtensionDone),
      typeof(BS4SyncStatusExtensionError), typeof(BS4SyncStatusExtensionRunning), typeof(BS4SyncStatusExtensionWait),
      typeof(BS4IconExt) };

    private static void CallEach(Type _oAttribute)
    {
      foreach (Type oType in ms_aoExtensions)
      {
        foreach (MethodInfo oMethod in oType.GetMethods(BindingFlags.Public | BindingFlags.Static))
        {
          // Each marked method is invoked with its own extension type as its only argument, so it
          // must take a single Type parameter.
          if (oMethod.IsDefined(_oAttribute, false))
            oMethod.Invoke(null, new object[] { oType });
        }
      }
    }

    [Fact]
    public void EachExtensionIsRegisteredForItsTargetsThenRemoved()
    {
      CallEach(typeof(ComRegisterFunctionAttribute));

      using (RegistryKey oKey = HandlerKey("*", "ContextMenuHandlers", typeof(BS4ContextMenu)))
        Assert.Equal(typeof(BS4ContextMenu).Assembly.Location, oKey.GetValue("Assembly"));
      for (int i = 1; i <= 4; ++i)
      {
        // Every overlay must be registered for both all files ("*") and folders.
        foreach (string szExtension in new[] { "*", "folder" })
        {
          using (RegistryKey oKey = HandlerKey(szExtension, "ShellIconOverlayIdentifiers", ms_aoExtensions[i]))
            Assert.Equal(ms_aoExtensions[i].Assembly.Location, oKey.GetValue("Assembly"));
        }
      }
      foreach (string szExtension in new[] { ".bbx", ".bbe", ".bbpk" })
      {
        using (RegistryKey oKey = HandlerKey(szExtension, "IconHandler", typeof(BS4IconExt)))
          Assert.Equal(typeof(BS4IconExt).Assembly.Location, oKey.GetValue("Assembly"));
      }
      // The context menu is registered only under "*", not per extension.
      Assert.Null(HandlerKey(".bbx", "ContextMenuHandlers", typeof(BS4ContextMenu)));

      CallEach(typeof(ComUnregisterFunctionAttribute));

      Assert.Null(HandlerKey("*", "ContextMenuHandlers", typeof(BS4ContextMenu)));
      for (int i = 1; i <= 4; ++i)
        Assert.Null(HandlerKey("folder", "ShellIconOverlayIdentifiers", ms_aoExtensions[i]));
      Assert.Null(HandlerKey(".bbpk", "IconHandler", typeof(BS4IconExt)));
    }
  }
}
