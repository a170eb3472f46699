/*
 * The example: does Windows Explorer's part, and no more, for the shell extensions that it finds
 * registered, through the shell calls of the EZShellExtensions stand-in.
 *   register | unregister      call the extensions' [ComRegisterFunction]/[ComUnregisterFunction]
 *   menu FILE...               the context menu items for the selection, drawn into menu.png
 *   click VERB FILE...         as menu, then invoke the item with that verb
 *   overlay FILE...            the overlays that apply to each file, after one status poll
 *   icon FILE...               each file's small and large icons, saved as PNGs
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using LogicNP.EZShellExtensions;
using Microsoft.Win32;

namespace ShellExample
{
  class Program
  {
    private static readonly string[] ms_aszExtensionAssemblies = { "ContextMenuExtensionWithIcons.dll", "TellaLor.dll" };

    /******************************************************************************
    * 
    * Name          : Main
    * Description   : Runs one command.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    static void Main(string[] _aszArgs)
    {
      string szCommand = _aszArgs.Length > 0 ? _aszArgs[0] : string.Empty;
      int iFirstFile = szCommand == "click" ? 2 : 1;
      string[] aszFiles = new string[Math.Max(0, _aszArgs.Length - iFirstFile)];
      for (int i = 0; i < aszFiles.Length; ++i)
        aszFiles[i] = Path.GetFullPath(_aszArgs[iFirstFile + i]);

      if (szCommand == "register" || szCommand == "unregister")
        Register(szCommand == "register");
      else if (szCommand == "menu" && aszFiles.Length > 0)
        Menu(aszFiles, null);
      else if (szCommand == "click" && aszFiles.Length > 0)
        Menu(aszFiles, _aszArgs[1]);
      else if (szCommand == "overlay" && aszFiles.Length > 0)
        Overlay(aszFiles);
      else if (szCommand == "icon" && aszFiles.Length > 0)
        Icons(aszFiles);
      else
        Console.WriteLine("usage: register | unregister | menu FILE... | click VERB FILE... | overlay FILE... | icon FILE...");
    }

    /******************************************************************************
    * 
    * Name          : Register
    * Description   : Calls every registration (or unregistration) method of the extension
    *                 assemblies beside this program, as regasm does.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    private static void Register(bool _bRegister)
    {
      Type oAttribute = _bRegister ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
      foreach (string szAssembly in ms_aszExtensionAssemblies)
      {
        foreach (Type oType in Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, szAssembly)).GetExportedTypes())
        {
          foreach (MethodInfo oMethod in oType.GetMethods(BindingFlags.Public | BindingFlags.Static))
          {
            if (!oMethod.IsDefined(oAttribute, false))
              continue;
            oMethod.Invoke(null, new object[] { oType });
            Console.WriteLine((_bRegister ? "registered " : "removed ") + oType.FullName + " as " +
              ShellExtension.HandlerKind(oType) + " for " + string.Join(", ", ShellExtension.TargetExtensions(oType)));
          }
        }
      }
    }

    /******************************************************************************
    * 
    * Name          : Handlers
    * Description   : The handlers of one kind registered for the path, loaded as Explorer
    *                 loads them: from the assembly that the registry names.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    private static List<T> Handlers<T>(string _szPath) where T : ShellExtension
    {
      List<T> aoHandlers = new List<T>();
      foreach (string szKey in ShellExtension.ClassKeysOf(_szPath))
      {
        using (RegistryKey oKinds = Registry.CurrentUser.OpenSubKey(ShellExtension.HandlersKey(szKey, ShellExtension.HandlerKind(typeof(T)))))
        {
          if (oKinds == null)
            continue;
          foreach (string szType in oKinds.GetSubKeyNames())
          {
            using (RegistryKey oHandler = oKinds.OpenSubKey(szType))
              aoHandlers.Add((T)Assembly.LoadFrom((string)oHandler.GetValue("Assembly")).CreateInstance(szType, true));
          }
        }
      }
      return aoHandlers;
    }

    /******************************************************************************
    * 
    * Name          : Menu
    * Description   : Prints the context menu of the selection (handlers registered for the
    *                 first file, the one clicked), draws its owner-drawn items into menu.png
    *                 and, with a verb, invokes that item.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    private static void Menu(string[] _aszFiles, string _szVerb)
    {
      List<KeyValuePair<ContextMenuExtension, ShellMenuItem>> aoItems = new List<KeyValuePair<ContextMenuExtension, ShellMenuItem>>();
      foreach (ContextMenuExtension oHandler in Handlers<ContextMenuExtension>(_aszFiles[0]))
      {
        if (!oHandler.Initialize(_aszFiles))
          continue;
        foreach (ShellMenuItem oItem in oHandler.GetMenuItems())
        {
          Console.WriteLine(oItem.Caption + "  [" + oItem.Verb + "]");
          aoItems.Add(new KeyValuePair<ContextMenuExtension, ShellMenuItem>(oHandler, oItem));
        }
      }
      if (aoItems.Count == 0)
        Console.WriteLine("(no items)");
      else
        DrawMenu(aoItems);

      if (_szVerb == null)
        return;
      KeyValuePair<ContextMenuExtension, ShellMenuItem> oClicked = aoItems.Find(oEntry => oEntry.Value.Verb == _szVerb);
      if (oClicked.Key == null)
        Console.WriteLine("no item with the verb " + _szVerb);
      else
        Console.WriteLine(_szVerb + " returned " + oClicked.Key.ExecuteItem(oClicked.Value));
    }

    /******************************************************************************
    * 
    * Name          : DrawMenu
    * Description   : Measures the owner-drawn items, then draws them one under another into
    *                 menu.png.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    private static void DrawMenu(List<KeyValuePair<ContextMenuExtension, ShellMenuItem>> _aoItems)
    {
      List<Size> aoSizes = new List<Size>();
      Size oMenuSize = new Size(1, 0);
      using (Bitmap oMeasure = new Bitmap(1, 1))
      using (Graphics oGraphics = Graphics.FromImage(oMeasure))
      {
        foreach (KeyValuePair<ContextMenuExtension, ShellMenuItem> oEntry in _aoItems)
        {
          Size oSize = oEntry.Value.OwnerDraw ? oEntry.Key.MeasureItem(oGraphics, oEntry.Value) : Size.Empty;
          aoSizes.Add(oSize);
          oMenuSize = new Size(Math.Max(oMenuSize.Width, oSize.Width), oMenuSize.Height + oSize.Height);
        }
      }
      using (Bitmap oMenu = new Bitmap(oMenuSize.Width, Math.Max(1, oMenuSize.Height)))
      {
        using (Graphics oGraphics = Graphics.FromImage(oMenu))
        {
          int iTop = 0;
          for (int i = 0; i < _aoItems.Count; ++i)
          {
            if (_aoItems[i].Value.OwnerDraw)
              _aoItems[i].Key.DrawItem(oGraphics, _aoItems[i].Value, new Rectangle(0, iTop, oMenuSize.Width, aoSizes[i].Height));
            iTop += aoSizes[i].Height;
          }
        }
        oMenu.Save("menu.png", ImageFormat.Png);
        Console.WriteLine("drew the owner-drawn items into menu.png");
      }
    }

    /******************************************************************************
    * 
    * Name          : Overlay
    * Description   : After one status poll, prints for each file the overlays that apply.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    private static void Overlay(string[] _aszFiles)
    {
      List<List<OverlayIconExtension>> aaoHandlers = new List<List<OverlayIconExtension>>();
      foreach (string szFile in _aszFiles)
        aaoHandlers.Add(Handlers<OverlayIconExtension>(szFile));
      Thread.Sleep(2000);

      for (int i = 0; i < _aszFiles.Length; ++i)
      {
        Console.WriteLine(_aszFiles[i] + ":");
        foreach (OverlayIconExtension oHandler in aaoHandlers[i])
        {
          if (oHandler.ShouldDisplayOverlayIcon(_aszFiles[i]))
            Console.WriteLine("  " + oHandler.GetType().Name + ", priority " + oHandler.GetPriority() + ", icon " + oHandler.GetOverlayIconFile());
        }
      }
    }

    /******************************************************************************
    * 
    * Name          : Icons
    * Description   : Prints each file's small and large icons and saves them as PNGs.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    private static void Icons(string[] _aszFiles)
    {
      foreach (string szFile in _aszFiles)
      {
        List<IconExtension> aoHandlers = Handlers<IconExtension>(szFile);
        if (aoHandlers.Count == 0)
          Console.WriteLine(szFile + ": no icon handler");
        foreach (IconExtension oHandler in aoHandlers)
        {
          Icon oSmall, oLarge;
          if (!oHandler.GetIcons(szFile, out oSmall, out oLarge))
          {
            Console.WriteLine(szFile + ": the file type's default icon");
            continue;
          }
          string szName = Path.GetFileName(szFile);
          oSmall.ToBitmap().Save(szName + ".small.png", ImageFormat.Png);
          oLarge.ToBitmap().Save(szName + ".large.png", ImageFormat.Png);
          Console.WriteLine(szFile + ": small " + oSmall.Width + "x" + oSmall.Height + " in " + szName + ".small.png, large " +
            oLarge.Width + "x" + oLarge.Height + " in " + szName + ".large.png");
        }
      }
    }
  }
}
