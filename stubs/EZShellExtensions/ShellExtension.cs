/*
 * STAND-IN for the LogicNP.EZShellExtensions library, which with Windows Explorer is the host that
 * loads the shell extensions. Neither runs here: this plain replacement holds only the members
 * that the extensions call, and the public calls through which the shell (the example and the
 * tests) drives an extension, as Explorer does through COM.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace LogicNP.EZShellExtensions
{
  /// <summary>
  /// Names a file extension ("*" every file, "Folder" folders) that an extension handles; a class
  /// may carry several.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class TargetExtensionAttribute : Attribute
  {
    private string m_szExtension;

    /******************************************************************************
    * 
    * Name          : TargetExtensionAttribute
    * Description   : The extension handled, and whether its file type may be created when
    *                 missing: the stand-in registers every extension alike, so that is not kept.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public TargetExtensionAttribute(string _szExtension, bool _bCreateIfMissing)
    {
      m_szExtension = _szExtension;
    }

    public string Extension
    {
      get { return m_szExtension; }
    }
  }

  /// <summary>
  /// What the three kinds of extension share: their target extensions and their entries in the
  /// registry, through which the shell finds them.
  /// </summary>
  public abstract class ShellExtension
  {
    private const string ClassesKey = "Software\\Classes\\";

    /******************************************************************************
    * 
    * Name          : HandlerKind
    * Description   : The registry key name of the kind of handler that a type is.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public static string HandlerKind(Type _oType)
    {
      if (typeof(ContextMenuExtension).IsAssignableFrom(_oType))
        return "ContextMenuHandlers";
      if (typeof(OverlayIconExtension).IsAssignableFrom(_oType))
        return "ShellIconOverlayIdentifiers";
      return "IconHandler";
    }

    /******************************************************************************
    * 
    * Name          : HandlersKey
    * Description   : The key under HKCU that lists the handlers of one kind for one target
    *                 extension; each handler is a subkey named by its type, whose value
    *                 "Assembly" holds the path of the assembly that defines it.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public static string HandlersKey(string _szExtension, string _szKind)
    {
      return ClassesKey + _szExtension + "\\ShellEx\\" + _szKind;
    }

    /******************************************************************************
    * 
    * Name          : ClassKeysOf
    * Description   : The target extensions, in lower case, that cover a path: "folder" for a
    *                 folder, "*" and its own extension for a file.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public static string[] ClassKeysOf(string _szPath)
    {
      if (Directory.Exists(_szPath))
        return new string[] { "folder" };
      return new string[] { "*", Path.GetExtension(_szPath).ToLower() };
    }

    /******************************************************************************
    * 
    * Name          : TargetExtensions
    * Description   : The extensions named by a type's TargetExtension attributes, in lower
    *                 case.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public static List<string> TargetExtensions(Type _oType)
    {
      List<string> aszExtensions = new List<string>();
      foreach (TargetExtensionAttribute oAttribute in _oType.GetCustomAttributes(typeof(TargetExtensionAttribute), true))
        aszExtensions.Add(oAttribute.Extension.ToLower());
      return aszExtensions;
    }

    /******************************************************************************
    * 
    * Name          : IsTargetOf
    * Description   : True when this extension's TargetExtension attributes cover the path.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public bool IsTargetOf(string _szPath)
    {
      List<string> aszExtensions = TargetExtensions(GetType());
      foreach (string szKey in ClassKeysOf(_szPath))
      {
        if (aszExtensions.Contains(szKey))
          return true;
      }
      return false;
    }

    /******************************************************************************
    * 
    * Name          : RegisterExtension
    * Description   : Writes the entries through which the shell finds and loads the handler,
    *                 one for each of its target extensions.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public static void RegisterExtension(Type _oType)
    {
      foreach (string szExtension in TargetExtensions(_oType))
      {
        using (RegistryKey oKey = Registry.CurrentUser.CreateSubKey(HandlersKey(szExtension, HandlerKind(_oType)) + "\\" + _oType.FullName))
        {
          oKey.SetValue("Assembly", _oType.Assembly.Location);
        }
      }
    }

    /******************************************************************************
    * 
    * Name          : UnRegisterExtension
    * Description   : Removes the entries written by RegisterExtension.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public static void UnRegisterExtension(Type _oType)
    {
      foreach (string szExtension in TargetExtensions(_oType))
        Registry.CurrentUser.DeleteSubKeyTree(HandlersKey(szExtension, HandlerKind(_oType)) + "\\" + _oType.FullName, false);
    }

    /******************************************************************************
    * 
    * Name          : OnInitialize
    * Description   : Called once before the extension is used; false invalidates it.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    protected virtual bool OnInitialize()
    {
      return true;
    }
  }
}
