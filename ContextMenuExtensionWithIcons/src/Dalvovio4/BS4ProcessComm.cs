using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;

namespace Dalvovio4
{
  /// <summary>
  /// Talks to the agent process DalvovioSecureSync over two named pipes, in plain text lines.
  /// Command pipe: the command type's name, then the command's text. Status pipe, sent by the
  /// agent again and again: the root folder, then a status (NONE, TODO, RUNNING, DONE, ERROR),
  /// a space and a path for each file, then an empty line.
  /// </summary>
  public class BS4ProcessComm
  {
    public enum eCommandType
    {
      ctOpenFiles,
      ctDecryptFiles,
      ctEncryptRegFile
    }

    public delegate void SyncStatusHandler(string _szRootFolder, SortedList<string, eBS4SynchronizeStatus> _aoSList);

    private const string CommandPipeName = "DalvovioSecureSync.Command";
    private const string StatusPipeName = "DalvovioSecureSync.Status";
    private const int ConnectTimeout = 5000;

    /******************************************************************************
    * 
    * Name          : WriteCommand
    * Description   : Sends a command to the agent; returns quietly when no agent answers.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public static void WriteCommand(eCommandType _eCommand, string _szText)
    {
      try
      {
        using (NamedPipeClientStream oPipe = new NamedPipeClientStream(".", CommandPipeName, PipeDirection.Out))
        {
          oPipe.Connect(ConnectTimeout);
          using (StreamWriter oWriter = new StreamWriter(oPipe))
          {
            oWriter.WriteLine(_eCommand.ToString());
            oWriter.Write(_szText);
          }
        }
      }
      catch
      {
      }
    }

    /******************************************************************************
    * 
    * Name          : ReadSyncStatusContinue
    * Description   : Hands each status that the agent sends to the handler, until the agent
    *                 closes or can't be reached.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    public static void ReadSyncStatusContinue(SyncStatusHandler _oHandler)
    {
      try
      {
        using (NamedPipeClientStream oPipe = new NamedPipeClientStream(".", StatusPipeName, PipeDirection.In))
        {
          oPipe.Connect(ConnectTimeout);
          StreamReader oReader = new StreamReader(oPipe);
          string szRootFolder;
          while ((szRootFolder = oReader.ReadLine()) != null)
          {
            SortedList<string, eBS4SynchronizeStatus> aoSList = new SortedList<string, eBS4SynchronizeStatus>();
            string szLine;
            while (!string.IsNullOrEmpty(szLine = oReader.ReadLine()))
            {
              int iSpace = szLine.IndexOf(' ');
              eBS4SynchronizeStatus eStatus;
              if (iSpace > 0 && Enum.TryParse("E_BS4_SYNC_" + szLine.Substring(0, iSpace), out eStatus))
                aoSList[szLine.Substring(iSpace + 1)] = eStatus;
            }
            _oHandler(szRootFolder, aoSList);
          }
        }
      }
      catch
      {
      }
    }
  }
}
