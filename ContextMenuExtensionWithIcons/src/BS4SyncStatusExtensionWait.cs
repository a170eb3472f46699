using System;
using System.Runtime.InteropServices;
using System.IO;
using LogicNP.EZShellExtensions;
using Dalvovio4;

namespace ContextMenuExtensionWithIcons
{
  /// <summary>
  /// Applies to every file and to folders; sync state comes from the shared BS4SyncQueryStatus.
  /// </summary>
  [ComVisible(true)]
  [Guid("E3E0B1CC-B872-483D-A79B-D451498F86CD")]
  [TargetExtension("Folder", false)]
	[TargetExtension("*", false)]
  public class BS4SyncStatusExtensionWait : OverlayIconExtension
  {
    private const string m_szIconfileName = "BBOWait.ico";
    private const eBS4SynchronizeStatus m_eSStatusTocheck = eBS4SynchronizeStatus.E_BS4_SYNC_TODO;

    /// <summary>
    /// Static, so every instance of this class shares one status cache; each overlay class keeps
    /// its own separate copy.
    /// </summary>
    private static BS4SyncQueryStatus ms_oBS4SyncQueryStatus;
    private string m_szIconFile = string.Empty;

    /******************************************************************************
* 
* Name          : BS4SyncStatusExtensionWait
* Description   : Default constructor
*
* Initial Def.  : 1.4
* 
* Revision List............................
* Version       Description
*   1.4         Initial version
*******************************************************************************/
    public BS4SyncStatusExtensionWait()
    {
      // This null check is not locked; Inizialize still starts at most one thread for each cache
      // object.
      if (ms_oBS4SyncQueryStatus == null)
        ms_oBS4SyncQueryStatus = new BS4SyncQueryStatus();
      ms_oBS4SyncQueryStatus.Inizialize();

      // Pick a temp path
      m_szIconFile = Path.GetTempPath();
      if (!m_szIconFile.EndsWith(@"\"))
        m_szIconFile += @"\";

      // Append the prefix
      m_szIconFile += "BBS28967094014";

      try
      {
        // Create the temp folder if needed
        if (!Directory.Exists(m_szIconFile))
          Directory.CreateDirectory(m_szIconFile);

        // Complete the name
        m_szIconFile += @"\" + m_szIconfileName;

        // Copy it's contents
        Stream oInStreem = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(
          GetType().Namespace + "." + m_szIconfileName);

        // Write it
        Byte[] buffer = new Byte[oInStreem.Length];
        // The whole embedded icon is read into memory at once, sized by the stream length.
        oInStreem.Read(buffer, 0, buffer.Length);
        oInStreem.Close();

        // Write to the local file
        using (FileStream stream = File.Create(m_szIconFile))
        {
          stream.Write(buffer, 0, buffer.Length);
          stream.Close();
        }
      }
      catch
      {
        // An empty path makes OnGetOverlayIconFileAndIndex return false, so no icon is offered.
        m_szIconFile = string.Empty;
      }
    }

    /******************************************************************************
    * 
    * Name          : OnGetPriority
    * Description   : DElta priority used to establish wich is displayed firts
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    protected override int OnGetPriority()
    {
      // Same priority as the other three overlay classes.
      return 0;
    }

    /******************************************************************************
    * 
    * Name          : OnShouldDisplayOverlayIcon
    * Description   : Check is the current file is in the correct status to display it icon
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    protected override bool OnShouldDisplayOverlayIcon()
    {
      // Uses the E_BS4_SYNC_TODO rule: items that are untracked or pending and lie under the root
      // folder.
      return ms_oBS4SyncQueryStatus.CheckOverlayDisplay(TargetFile, m_eSStatusTocheck);
    }

    /******************************************************************************
    * 
    * Name          : OnGetOverlayIconFileAndIndex
    * Description   : Provides the icon camo name since we'll index again it's position
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    protected override bool OnGetOverlayIconFileAndIndex(IconFileAndIndexEventArgs e)
    {
      // Since we'll index the icon file protect us if something has bee broken in the process
      if (m_szIconFile.Length == 0)
        return false;

      // Points the shell at the extracted temp copy rather than the embedded resource.
      e.IconFile = m_szIconFile;

      return true;
    }

    /******************************************************************************
    * 
    * Name          : Register
    * Description   : Register this extension into Windows Explorer.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    [ComRegisterFunction]
    public static void Register(Type t)
    {
      // Registers with Explorer when the assembly is COM-registered.
      OverlayIconExtension.RegisterExtension(typeof(BS4SyncStatusExtensionWait));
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
      // Removes the Explorer registration when the assembly is COM-unregistered.
      OverlayIconExtension.UnRegisterExtension(typeof(BS4SyncStatusExtensionWait));
    }
  };
}
