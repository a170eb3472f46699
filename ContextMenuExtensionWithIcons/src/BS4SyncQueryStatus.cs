using System;
using System.Collections.Generic;

using Dalvovio4;
using System.Threading;
using System.Diagnostics;

namespace ContextMenuExtensionWithIcons
{
  /// <summary>
  /// Shared cache of the agent's sync state; a background thread refreshes it and the overlay
  /// handlers read it under m_oSyncRoot.
  /// </summary>
  class BS4SyncQueryStatus
  {
    /// <summary>
    /// Files ending with this suffix never get an overlay.
    /// </summary>
    private const string BS4TempFileExt = "~.bbxtmp";

    private object m_oSyncRoot;
		private bool m_bInizialized;
    private string m_szRootFolder;
    private SortedList<string, eBS4SynchronizeStatus> m_aoSList;

    /******************************************************************************
      * 
      * Name          : BS4SyncQueryStatus
      * Description   : Default constructor
      *
      * Initial Def.  : 1.4
      * 
      * Revision List............................
      * Version       Description
      *   1.4         Initial version
    *******************************************************************************/
    public BS4SyncQueryStatus()
    {
      m_oSyncRoot = new object();
      m_bInizialized = false;
    }

    /******************************************************************************
      * 
      * Name          : Inizialize
      * Description   : Schedules the execution of the thread for analysis.
      *               
      * 
      * Initial Def.  : 1.0
      * 
      * Revision List............................
      * Version       Description
      *   1.0           Initial version
    *******************************************************************************/
    public void Inizialize()
    {
      // The lock and flag make sure only one polling thread is ever started, even when several
      // overlay handlers initialise it.
      lock (m_oSyncRoot)
      {
        if (m_bInizialized)
          return;
        m_bInizialized = true;

        Thread oThreadSync = new Thread(new ThreadStart(QueryStatusThread));
        // In the background, so that it never keeps the host process from ending.
        oThreadSync.IsBackground = true;
        oThreadSync.Start();
      }
    }

    /// <summary>
    /// The root folder and status list are swapped together under the lock, so readers never see
    /// one from an old update and one from a new update.
    /// </summary>
    private void UpdateSyncStatus(string _szRootFolder, SortedList<string, eBS4SynchronizeStatus> _aoSList)
    {
      lock (m_oSyncRoot)
      {
        m_szRootFolder = _szRootFolder;
        m_aoSList = _aoSList;
      }
    }

    private void QueryStatusThread()
    {
      // Forever
      while (true)
      {
        bool bAgentRunning = false;
        try
        {
          // The agent is re-checked every cycle so polling resumes when it starts again.
          Process[] aoAllProcess = System.Diagnostics.Process.GetProcessesByName("DalvovioSecureSync");
          bAgentRunning = aoAllProcess != null && aoAllProcess.Length > 0;
        }
        catch
        {
        }
        if (bAgentRunning)
          BS4ProcessComm.ReadSyncStatusContinue(UpdateSyncStatus);
        // With an empty root folder, CheckOverlayDisplay returns false, so no overlays show while
        // the agent is absent.
        UpdateSyncStatus(string.Empty, null);

        try
        {
          // Polls every 1500 ms (1.5 seconds); an interrupt ends the thread.
          Thread.Sleep(1500);
        }
        catch
        {
          break;
        }
      }
    }

    /******************************************************************************
* 
* Name          : CheckOverlayDisplay
* Description   : Check is the current file is in the correct status to display it icon
*
* Initial Defp. : 1.0
* 
* Revision List............................
* Version       Description
*   1.0         Initial version
*******************************************************************************/
    public bool CheckOverlayDisplay(string _szObj, eBS4SynchronizeStatus _eStatusToCheck)
    {
      // Non considero le colture
      if (_szObj.EndsWith(BS4TempFileExt, StringComparison.OrdinalIgnoreCase))
        return false;

      // Keys are looked up in lower case, so the agent's list must hold lower-case paths to match.
      _szObj = _szObj.ToLower();

      // Acquisco le informazioni
      eBS4SynchronizeStatus eStatus = eBS4SynchronizeStatus.E_BS4_SYNC_NONE;
      string szRootFolder;

      lock (m_oSyncRoot)
      {
        szRootFolder = m_szRootFolder;
        eBS4SynchronizeStatus eStato;
        // A path missing from the list keeps E_BS4_SYNC_NONE.
        if (m_aoSList != null && m_aoSList.Count > 0 && m_aoSList.TryGetValue(_szObj, out eStato))
          eStatus = eStato;
      }

      // With no root folder known, no overlay is shown for any status.
      if (string.IsNullOrEmpty(szRootFolder))
        return false;

      // Ignoro il desktop.ini perche TaldaDor lo considera come principale
      if (string.Compare(_szObj, szRootFolder + @"\desktop.ini", true) == 0)
        return false;

      bool bRetVal = false;

      switch (_eStatusToCheck)
      {
        // The wait overlay covers items that are untracked or pending, but only if they lie under
        // the root folder.
        case eBS4SynchronizeStatus.E_BS4_SYNC_TODO:
          // Se e in attesa o non cifrato o il cammino matcha quello di root
          if (eStatus == eBS4SynchronizeStatus.E_BS4_SYNC_NONE || eStatus == eBS4SynchronizeStatus.E_BS4_SYNC_TODO)
            bRetVal = _szObj.IndexOf(szRootFolder, StringComparison.OrdinalIgnoreCase) == 0;
          break;

        default:
          // Altrimenti in base allo stato o al path
          bRetVal = (_eStatusToCheck == eStatus) || (string.Compare(szRootFolder, _szObj, true) == 0);
          break;
      }

      // li promuovo
      return bRetVal;
    }
  }
}
