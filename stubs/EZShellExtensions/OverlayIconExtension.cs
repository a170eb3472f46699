/*
 * STAND-IN for the LogicNP.EZShellExtensions library: overlay icon handlers (see ShellExtension.cs).
 */
using System;

namespace LogicNP.EZShellExtensions
{
  public class IconFileAndIndexEventArgs : EventArgs
  {
    public string IconFile;
  }

  /// <summary>
  /// Base of an overlay icon handler. The public methods are the shell's calls; the protected
  /// ones are what a handler overrides.
  /// </summary>
  public abstract class OverlayIconExtension : ShellExtension
  {
    private string m_szTargetFile;

    protected string TargetFile
    {
      get { return m_szTargetFile; }
    }

    /******************************************************************************
    * 
    * Name          : ShouldDisplayOverlayIcon
    * Description   : Whether the overlay applies to the path; only paths that its
    *                 TargetExtension attributes cover are put to the handler.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public bool ShouldDisplayOverlayIcon(string _szPath)
    {
      if (!IsTargetOf(_szPath))
        return false;
      m_szTargetFile = _szPath;
      return OnShouldDisplayOverlayIcon();
    }

    /******************************************************************************
    * 
    * Name          : GetOverlayIconFile
    * Description   : The icon file of the overlay, or null when the handler gives none.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public string GetOverlayIconFile()
    {
      IconFileAndIndexEventArgs e = new IconFileAndIndexEventArgs();
      if (!OnGetOverlayIconFileAndIndex(e))
        return null;
      return e.IconFile;
    }

    /******************************************************************************
    * 
    * Name          : GetPriority
    * Description   : The overlay's priority among those that apply to one path.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public int GetPriority()
    {
      return OnGetPriority();
    }

    protected virtual int OnGetPriority()
    {
      return 0;
    }

    protected virtual bool OnShouldDisplayOverlayIcon()
    {
      return false;
    }

    protected virtual bool OnGetOverlayIconFileAndIndex(IconFileAndIndexEventArgs e)
    {
      return false;
    }
  }
}
