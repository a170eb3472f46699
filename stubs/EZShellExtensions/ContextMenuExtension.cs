/*
 * STAND-IN for the LogicNP.EZShellExtensions library: context menu handlers (see ShellExtension.cs).
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace LogicNP.EZShellExtensions
{
  /// <summary>
  /// One item that a handler adds to the menu.
  /// </summary>
  public class ShellMenuItem
  {
    public string Caption;
    public string Verb;
    public string HelpText;
    public object Tag;
    public bool OwnerDraw;
  }

  /// <summary>
  /// The menu that the shell hands to a handler to fill.
  /// </summary>
  public class ShellMenu
  {
    public List<ShellMenuItem> Items = new List<ShellMenuItem>();

    /******************************************************************************
    * 
    * Name          : AddItem
    * Description   : Appends an item and hands it back for the handler to complete.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public ShellMenuItem AddItem(string _szCaption, string _szVerb, string _szHelpText)
    {
      ShellMenuItem oItem = new ShellMenuItem();
      oItem.Caption = _szCaption;
      oItem.Verb = _szVerb;
      oItem.HelpText = _szHelpText;
      Items.Add(oItem);
      return oItem;
    }
  }

  public class GetMenuitemsEventArgs : EventArgs
  {
    public ShellMenu Menu = new ShellMenu();
  }

  public class ExecuteItemEventArgs : EventArgs
  {
    public ShellMenuItem MenuItem;
  }

  public class EZSMeasureItemEventArgs : EventArgs
  {
    public Graphics Graphics;
    public ShellMenuItem MenuItem;
    public int ItemWidth;
    public int ItemHeight;
  }

  public class EZSDrawItemEventArgs : EventArgs
  {
    public Graphics Graphics;
    public Rectangle Bounds;
    public Color ForeColor = SystemColors.MenuText;
    public ShellMenuItem MenuItem;

    /******************************************************************************
    * 
    * Name          : DrawBackground
    * Description   : Paints the item's bounds in the menu's colour.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public void DrawBackground()
    {
      using (Brush oBrush = new SolidBrush(SystemColors.Menu))
        Graphics.FillRectangle(oBrush, Bounds);
    }

    /******************************************************************************
    * 
    * Name          : DrawFocusRectangle
    * Description   : The shell stand-in draws its items with no mouse over them, so no item
    *                 has the focus and there is nothing to draw.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public void DrawFocusRectangle()
    {
    }
  }

  /// <summary>
  /// Base of a context menu handler. The public methods are the shell's calls; the protected
  /// ones are what a handler overrides.
  /// </summary>
  public abstract class ContextMenuExtension : ShellExtension
  {
    private string[] m_aszTargetFiles;

    protected string[] TargetFiles
    {
      get { return m_aszTargetFiles; }
    }

    /******************************************************************************
    * 
    * Name          : Initialize
    * Description   : The shell hands over the selected files; false when the handler
    *                 refuses to work on them.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public bool Initialize(string[] _aszFiles)
    {
      m_aszTargetFiles = _aszFiles;
      return OnInitialize();
    }

    /******************************************************************************
    * 
    * Name          : GetMenuItems
    * Description   : The items that the handler offers for the selection.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public List<ShellMenuItem> GetMenuItems()
    {
      GetMenuitemsEventArgs e = new GetMenuitemsEventArgs();
      OnGetMenuItems(e);
      return e.Menu.Items;
    }

    /******************************************************************************
    * 
    * Name          : MeasureItem
    * Description   : The size that an owner-drawn item asks for.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public Size MeasureItem(Graphics _oGraphics, ShellMenuItem _oItem)
    {
      EZSMeasureItemEventArgs e = new EZSMeasureItemEventArgs();
      e.Graphics = _oGraphics;
      e.MenuItem = _oItem;
      OnMeasureMenuItem(e);
      return new Size(e.ItemWidth, e.ItemHeight);
    }

    /******************************************************************************
    * 
    * Name          : DrawItem
    * Description   : Has an owner-drawn item paint itself within the given bounds.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public void DrawItem(Graphics _oGraphics, ShellMenuItem _oItem, Rectangle _oBounds)
    {
      EZSDrawItemEventArgs e = new EZSDrawItemEventArgs();
      e.Graphics = _oGraphics;
      e.MenuItem = _oItem;
      e.Bounds = _oBounds;
      OnDrawMenuItem(e);
    }

    /******************************************************************************
    * 
    * Name          : ExecuteItem
    * Description   : Runs the item that the user clicked; the handler's answer is returned.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public bool ExecuteItem(ShellMenuItem _oItem)
    {
      ExecuteItemEventArgs e = new ExecuteItemEventArgs();
      e.MenuItem = _oItem;
      return OnExecuteMenuItem(e);
    }

    protected virtual void OnGetMenuItems(GetMenuitemsEventArgs e)
    {
    }

    protected virtual bool OnExecuteMenuItem(ExecuteItemEventArgs e)
    {
      return false;
    }

    protected virtual void OnMeasureMenuItem(EZSMeasureItemEventArgs e)
    {
    }

    protected virtual void OnDrawMenuItem(EZSDrawItemEventArgs e)
    {
    }
  }
}
