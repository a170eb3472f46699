namespace Dalvovio4
{
  /// <summary>
  /// Sync state of one path, as the agent reports it.
  /// </summary>
  public enum eBS4SynchronizeStatus
  {
    E_BS4_SYNC_NONE,
    E_BS4_SYNC_TODO,
    E_BS4_SYNC_RUNNING,
    E_BS4_SYNC_DONE,
    E_BS4_SYNC_ERROR
  }
}
