/*
 * STAND-IN for the agent DalvovioSecureSync, the encryption and sync program that the shell
 * extensions talk to, which this machine lacks. A plain console program that serves the two pipes
 * of Dalvovio4.BS4ProcessComm from its working folder:
 * - each command it receives is printed and appended to commands.log: the command type, then the
 *   paths, one a line;
 * - to each status reader, about once a second, it sends sync-status.txt read afresh: the root
 *   folder, then a status (NONE, TODO, RUNNING, DONE, ERROR), a space and a path for each file,
 *   the paths in lower case, then an empty line.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace DalvovioSecureSync
{
  class Program
  {
    private const string CommandPipeName = "DalvovioSecureSync.Command";
    private const string StatusPipeName = "DalvovioSecureSync.Status";

    /******************************************************************************
    * 
    * Name          : Main
    * Description   : Serves the status readers on a thread, the commands on this one.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    static void Main()
    {
      Thread oStatusThread = new Thread(ServeStatusReaders);
      oStatusThread.IsBackground = true;
      oStatusThread.Start();

      while (true)
      {
        using (NamedPipeServerStream oPipe = new NamedPipeServerStream(CommandPipeName, PipeDirection.In))
        {
          oPipe.WaitForConnection();
          string szCommand = new StreamReader(oPipe).ReadToEnd();
          Console.WriteLine(szCommand);
          File.AppendAllText("commands.log", szCommand + "\n");
        }
      }
    }

    /******************************************************************************
    * 
    * Name          : ServeStatusReaders
    * Description   : Takes each status reader that connects and serves it on a thread of its
    *                 own.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    private static void ServeStatusReaders()
    {
      while (true)
      {
        NamedPipeServerStream oPipe = new NamedPipeServerStream(StatusPipeName, PipeDirection.Out,
          NamedPipeServerStream.MaxAllowedServerInstances);
        oPipe.WaitForConnection();
        Thread oReaderThread = new Thread(() => SendStatus(oPipe));
        oReaderThread.IsBackground = true;
        oReaderThread.Start();
      }
    }

    /******************************************************************************
    * 
    * Name          : SendStatus
    * Description   : Sends the status to one reader about once a second, until it goes.
    *
    * Initial Def.  : 1.0
    * 
    * Revision List............................
    * Version       Description
    *   1.0         Initial version
    *******************************************************************************/
    private static void SendStatus(NamedPipeServerStream _oPipe)
    {
      try
      {
        using (StreamWriter oWriter = new StreamWriter(_oPipe))
        {
          while (true)
          {
            string[] aszLines = File.Exists("sync-status.txt") ? File.ReadAllLines("sync-status.txt") : new string[0];
            if (aszLines.Length > 0)
            {
              oWriter.WriteLine(aszLines[0].Trim().ToLower());
              for (int i = 1; i < aszLines.Length; ++i)
              {
                string szLine = aszLines[i].Trim();
                int iSpace = szLine.IndexOf(' ');
                if (iSpace > 0)
                  oWriter.WriteLine(szLine.Substring(0, iSpace) + " " + szLine.Substring(iSpace + 1).Trim().ToLower());
              }
              oWriter.WriteLine();
              oWriter.Flush();
            }
            Thread.Sleep(1000);
          }
        }
      }
      catch (IOException)
      {
      }
    }
  }
}
