/*
 * STAND-IN for IconEx.SysImageList, the wrapper of the Windows shell's system image list, a host
 * part that this machine lacks. Plain: an index for each file extension that it is asked about,
 * and a blank icon of the list's size for it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace IconEx
{
  public enum SysImageListSize
  {
    extraLargeIcons = 0x2
  }

  public class SysImageList
  {
    private int m_iIconSize;
    private List<string> m_aszExtensions = new List<string>();

    /******************************************************************************
    * 
    * Name          : SysImageList
    * Description   : The list of the given size: 48x48 for extra large icons.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public SysImageList(SysImageListSize _eSize)
    {
      m_iIconSize = 48;
    }

    /******************************************************************************
    * 
    * Name          : IconIndex
    * Description   : The index of the path's icon, one for each file extension; the
    *                 stand-in reads no file, so forceLoadFromDisk changes nothing.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public int IconIndex(string _szPath, bool _bForceLoadFromDisk)
    {
      string szExt = Path.GetExtension(_szPath).ToLower();
      int iIndex = m_aszExtensions.IndexOf(szExt);
      if (iIndex < 0)
      {
        m_aszExtensions.Add(szExt);
        iIndex = m_aszExtensions.Count - 1;
      }
      return iIndex;
    }

    /******************************************************************************
    * 
    * Name          : Icon
    * Description   : The icon at an index: a blank white one of the list's size.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public System.Drawing.Icon Icon(int _iIndex)
    {
      using (Bitmap oBitmap = new Bitmap(m_iIconSize, m_iIconSize))
      {
        using (Graphics oGraphics = Graphics.FromImage(oBitmap))
          oGraphics.Clear(Color.White);
        return System.Drawing.Icon.FromHandle(oBitmap.GetHicon());
      }
    }
  }
}
