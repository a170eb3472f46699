/*
 * STAND-IN for the LogicNP.EZShellExtensions library: icon handlers (see ShellExtension.cs).
 */
using System;
using System.Drawing;

namespace LogicNP.EZShellExtensions
{
  public enum IconExtractMode
  {
    AsyncFast
  }

  public class GetIconsEventArgs : EventArgs
  {
    public IntPtr HSmallIcon;
    public IntPtr HLargeIcon;
  }

  /// <summary>
  /// Base of an icon handler. The public method is the shell's call; the protected ones are what
  /// a handler overrides.
  /// </summary>
  public abstract class IconExtension : ShellExtension
  {
    private string m_szTargetFile;
    private bool m_bInitialized;
    private bool m_bValid;

    protected string TargetFile
    {
      get { return m_szTargetFile; }
    }

    protected IconExtractMode IconExtractMode { get; set; }

    /******************************************************************************
    * 
    * Name          : GetIcons
    * Description   : The file's small and large icons from the handler (initialised once
    *                 first); false when the shell is to use the file type's default icon.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public bool GetIcons(string _szFile, out Icon _oSmallIcon, out Icon _oLargeIcon)
    {
      _oSmallIcon = null;
      _oLargeIcon = null;
      if (!m_bInitialized)
      {
        m_bInitialized = true;
        m_bValid = OnInitialize();
      }

      m_szTargetFile = _szFile;
      GetIconsEventArgs e = new GetIconsEventArgs();
      if (!m_bValid || !OnGetIcons(e))
        return false;

      _oSmallIcon = Icon.FromHandle(e.HSmallIcon);
      _oLargeIcon = Icon.FromHandle(e.HLargeIcon);
      return true;
    }

    /******************************************************************************
    * 
    * Name          : OnGetIcons
    * Description   : Gives no icons: the shell uses the file type's default icon.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    protected virtual bool OnGetIcons(GetIconsEventArgs e)
    {
      return false;
    }
  }
}
