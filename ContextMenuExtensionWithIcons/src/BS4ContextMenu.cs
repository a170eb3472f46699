using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;

using LogicNP.EZShellExtensions;
using Dalvovio4;
using Microsoft.Win32;

namespace ContextMenuExtensionWithIcons
{
	// Attribute required to target the extension (viewable items with the correct extension).
	[TargetExtension("*", false)]
	[Guid("7E9FE381-EA39-4FF4-8D35-F9F340D0B359")]
	[ComVisible(true)]
	public class BS4ContextMenu : ContextMenuExtension
  {

    /// <summary>
    /// Per-user registry key read for the "encrypt" switch and for the "app" path used to launch
    /// the agent.
    /// </summary>
    private const string Dalvovio4RegistryKey = "Software\\TaldaDor Ltd\\Dalvovio Secure Sync";

    /******************************************************************************
* 
* Name          : BS4ContextMenu
* Description   : Default constructor
*
* Initial Def.  : 1.4
* 
* Revision List............................
* Version       Description
*   1.4         Initial version
*******************************************************************************/
    public BS4ContextMenu()
    {
    }

    /******************************************************************************
* 
* Name          : OnInitialize
* Description   : Called upon initialization of this extension.
*
* Initial Def.  : 1.4
* 
* Revision List............................
* Version       Description
*   1.4         Initial version
*******************************************************************************/
    protected override bool OnInitialize()
    {
      // Returning false will cause this extension to be invalidated.
      return true;
    }

    /******************************************************************************
* 
* Name          : Register
* Description   : Register this extension into Windows Explorer.
*
* Initial Defp. : 1.0
* 
* Revision List............................
* Version       Description
*   1.0         Initial version
*******************************************************************************/
    [ComRegisterFunction]
    public static void Register(Type t)
    {
      ContextMenuExtension.RegisterExtension(typeof(BS4ContextMenu));
    }

    /******************************************************************************
* 
* Name          : UnRegister
* Description   : UnRegister this extension from Windows Explorer.
*
* Initial Def.  : 1.0
* 
* Revision List............................
* Version       Description
*   1.0         Initial version
*******************************************************************************/
    [ComUnregisterFunction]
    public static void UnRegister(Type t)
    {
      ContextMenuExtension.UnRegisterExtension(typeof(BS4ContextMenu));
    }

    /******************************************************************************
* 
* Name          : OnGetMenuItems
* Description   : Called when the shell is requesting all context menu items.
*
* Initial Def.  : 1.0
* 
* Revision List............................
* Version       Description
*   1.0         Initial version
*******************************************************************************/
    protected override void OnGetMenuItems(GetMenuitemsEventArgs e)
    {
      ShellMenuItem oItem = null;

      // Counts selected items whose extension is .bbx, .bbpk or .bbe, compared case-insensitively;
      // the count picks which menu is offered.
      int iBBXCounter = 0;
      foreach (string szFile in TargetFiles)
      {
        if (szFile.EndsWith(".bbx", StringComparison.OrdinalIgnoreCase) ||
            szFile.EndsWith(".bbpk", StringComparison.OrdinalIgnoreCase) ||
            szFile.EndsWith(".bbe", StringComparison.OrdinalIgnoreCase))
        {
          ++iBBXCounter;
        }
      }

      // Se non ho BBX vuol dire che ho cliccato su chiavi non su .bbx
      if (iBBXCounter == 0)
      {
        // Stays false if the key or value is missing or the read throws, so the Encrypt item is
        // hidden by default.
        bool bEnable = false;
        try
        {
          RegistryKey oRegKey = Registry.CurrentUser.OpenSubKey(Dalvovio4RegistryKey);
          if (oRegKey != null)
          {
            string szEncrypt = oRegKey.GetValue("encrypt", string.Empty).ToString();
            oRegKey.Close();
            // Accepts "1", "enable" or "on", the last two in any letter case; any other value,
            // including an empty one, leaves encryption off.
            bEnable = szEncrypt.Length > 0 && (szEncrypt == "1" || szEncrypt.ToLower() == "enable" || szEncrypt.ToLower() == "on");
          }
        }
        catch {
        }

        if (bEnable)
        {
          oItem = e.Menu.AddItem("Encrypt with TaldaDor...", "encryptbb", "Encrypt with TaldaDor...");
          oItem.OwnerDraw = true;
          // The Tag carries the command type; OnDrawMenuItem picks the icon from it and
          // OnExecuteMenuItem sends it to the agent.
          oItem.Tag = BS4ProcessComm.eCommandType.ctEncryptRegFile;
        }
      }
      else if (iBBXCounter == TargetFiles.Length)
      {
          // Reached only when every selected item has one of the three extensions; a mixed
          // selection adds no items at all.
          oItem = e.Menu.AddItem("Open with TaldaDor...", "openbb", "Open with TaldaDor...");
          oItem.OwnerDraw = true;
          oItem.Tag = BS4ProcessComm.eCommandType.ctOpenFiles;

          oItem = e.Menu.AddItem("Decrypt with TaldaDor...", "decryptbb", "Decrypt with TaldaDor...");
          oItem.OwnerDraw = true;
          oItem.Tag = BS4ProcessComm.eCommandType.ctDecryptFiles;
      }
    }

    /// <summary>
    /// Starts the agent only when no process named DalvovioSecureSync is found, so commands written
    /// afterwards have a reader.
    /// </summary>
    private void CheckAndExecuteAgent()
    {
      try
      {
        Process[] aoAllProcess = Process.GetProcessesByName("DalvovioSecureSync");
        // If the process lookup throws, the code falls through and may start a second copy of the
        // agent.
        if (aoAllProcess != null && aoAllProcess.Length > 0)
          return;
      }
      catch
      {
      }

      try
      {
        RegistryKey oRegKey = Registry.CurrentUser.OpenSubKey(Dalvovio4RegistryKey);

        if (oRegKey == null)
          return;

        // An empty or missing "app" value means there is nothing to start, and the method returns
        // quietly.
        string szApp = oRegKey.GetValue("app", string.Empty).ToString();
        oRegKey.Close();

        if (szApp.Length > 0)
        {
          Process oBS4Agent = Process.Start(szApp);
          // Waits up to 15000 ms (15 seconds) for the agent to become idle so it is ready before
          // the command is written; failures are swallowed.
          oBS4Agent.WaitForInputIdle(15000);
        }
      }
      catch { }
    }

    /******************************************************************************
    * 
    * Name          : OnExecuteMenuItem
    * Description   : Executes the clicked command
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    protected override bool OnExecuteMenuItem(ExecuteItemEventArgs e)
    {
      bool bRetVal = false;

      switch (e.MenuItem.Verb)
      {
        case "openbb":
        case "decryptbb":
          // Selected paths are joined one per line; Trim drops the trailing newline, so three
          // files give "a\nb\nc".
          string szCommands = string.Empty;

          if (TargetFiles != null)
          {
            for (int i = 0; i < TargetFiles.Length; ++i)
              szCommands += TargetFiles[i] + "\n";
          }

          // The agent check must come before WriteCommand so a freshly started agent can receive
          // the command.
          CheckAndExecuteAgent();
          BS4ProcessComm.WriteCommand((BS4ProcessComm.eCommandType)e.MenuItem.Tag, szCommands.Trim());

          bRetVal = true;
          break;

        case "encryptbb":
          string szFile = string.Empty;

          if (TargetFiles != null)
          {
            for (int i = 0; i < TargetFiles.Length; ++i)
              szFile += TargetFiles[i] + "\n";
          }

          CheckAndExecuteAgent();
          BS4ProcessComm.WriteCommand((BS4ProcessComm.eCommandType)e.MenuItem.Tag,
            szFile.Trim());
          bRetVal = true;
          break;

        default:
          // Unknown verbs still report success to the shell.
          bRetVal = true;
          break;
      }

      return bRetVal;
    }

    /******************************************************************************
* 
* Name          : OnMeasureMenuItem
* Description   : Called when the shell is rendering a context menu item (to get size)
*
* Initial Def.  : 1.0
* 
* Revision List............................
* Version       Description
*   1.0         Initial version
*******************************************************************************/
    protected override void OnMeasureMenuItem(EZSMeasureItemEventArgs e)
    {
      e.ItemHeight = SystemInformation.MenuHeight;
      // 18 pixels of width are reserved for the 16-pixel icon drawn at x=1 and the gap before the
      // text drawn at x=17.
      e.ItemWidth = 18 + (int)e.Graphics.MeasureString(e.MenuItem.Caption, SystemInformation.MenuFont).Width;
    }

    /******************************************************************************
* 
* Name          : DrawIconForMenuItem
* Description   : Called when the shell is rendering a context menu item (to paint it).
*
* Initial Def.  : 1.0
* 
* Revision List............................
* Version       Description
*   1.0         Initial version
*******************************************************************************/
    public void DrawIconForMenuItem(EZSDrawItemEventArgs e, string filename)
    {
      e.DrawBackground();
      
      // Create the image to be drawn.
      int posY = e.Bounds.Top;

      // Clear the rectangle and draw the image.
      Stream oStreem = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(filename);
      Bitmap bmp = new Bitmap(oStreem);
      // Magenta (255, 0, 255) pixels in the embedded PNG are treated as transparent.
      bmp.MakeTransparent(Color.FromArgb(255, 0, 255));

      e.Graphics.DrawImage(bmp, 1, posY + 2, 16, 16);

      oStreem.Close();
      bmp.Dispose();

      // Draw the text to the right of the icon.
      using (SolidBrush oBrush = new SolidBrush(e.ForeColor))
        e.Graphics.DrawString(e.MenuItem.Caption, SystemInformation.MenuFont, oBrush, 17, posY + 2);

      // Flashes the rectangle when the mouse hovers over the menu item.
      e.DrawFocusRectangle();
    }

    /******************************************************************************
* 
* Name          : OnDrawMenuItem
* Description   : Called when the shell is rendering a context menu item (to paint it).
*
* Initial Def.  : 1.0
* 
* Revision List............................
* Version       Description
*   1.0         Initial version
*******************************************************************************/
    protected override void OnDrawMenuItem(EZSDrawItemEventArgs e)
    {
			// Tag must hold an eCommandType; items with any other command type get no drawing
			// here.
			switch ((BS4ProcessComm.eCommandType)e.MenuItem.Tag)
			{
				case BS4ProcessComm.eCommandType.ctOpenFiles:
					DrawIconForMenuItem(e, "ContextMenuExtensionWithIcons.BBAgent_Menu_apri.png");
          break;

        case BS4ProcessComm.eCommandType.ctDecryptFiles:
          DrawIconForMenuItem(e, "ContextMenuExtensionWithIcons.BBAgent_Menu_decripta.png");
          break;

        case BS4ProcessComm.eCommandType.ctEncryptRegFile:
          DrawIconForMenuItem(e, "ContextMenuExtensionWithIcons.BBAgent_Menu_cripta.png");
          break;
      }
		}
  }
}
