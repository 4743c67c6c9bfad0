/*
 * Lets one async callback run at a time, and hands its outcome to every caller that arrives while
 * it runs. The `mutex` flag marks the gate as taken, and `callbackResult` is the completion source
 * that late callers await. After each run, both are reset so the next caller can enter again. A
 * failed callback passes its exception to the waiters and is rethrown to the caller that entered.
 */
using System;
using NLog;
using System.Threading;
using System.Threading.Tasks;

#region Usings

#endregion

namespace galvadex.Client.COMAddin.OL.Implementation.Async
{
  public class AsyncGate
  {
    #region Private Fields

    /// <summary>
    /// `Interlocked.Add` returns the incremented value, so the first logged id is 2.
    /// </summary>
    private long nextId = 1;

    private TaskCompletionSource<bool> callbackResult = new TaskCompletionSource<bool>();

    private static Logger logger = LogManager.GetCurrentClassLogger();

    private int mutex = 0;

    #endregion

    #region Public Methods    

    public async Task<bool> Wait(CancellationToken token)
    {
      var thisId = Interlocked.Add(ref nextId, 1);
      // Read before the gate test. A caller that finds the gate taken awaits this source, which
      // the occupant completes.
      var pending = Volatile.Read(ref callbackResult);
      if (Volatile.Read(ref mutex) == 1)
      {
        //Another task is inside the gate; wait for its result.
        logger.Info($"#{thisId} waiting for result.");
        var x = await pending.Task;
        logger.Info($"#{thisId} done waiting. Result {x}.");
        return x;
      }
      // If the gate is free, nothing is pending, so the caller goes on at once.
      return true;
    }

    public async Task<bool> Enter(Func<Task<bool>> callback, CancellationToken token)
    {
      var thisId = Interlocked.Add(ref nextId, 1);
      var result = false;
      var pending = Volatile.Read(ref callbackResult);
      // Only the caller that flips `mutex` from 0 to 1 runs the callback. All others await its
      // result.
      if (Interlocked.CompareExchange(ref mutex, 1, 0) == 0)
      {        
        logger.Info($"#{thisId} entered gate.");
        try
        {
          // Held in a local so the result goes to the source that waiters already hold.
          var _callbackResult = callbackResult;          
          result = await callback();          
          _callbackResult.SetResult(result);
          logger.Info($"#{thisId} callback succeeded.");
        }
        catch (Exception ex)
        {
          logger.Error(ex, $"#{thisId} error.");
          mutex = 0; //This will eject those waiting for a result.
          callbackResult.SetException(ex);
          callbackResult = new TaskCompletionSource<bool>(); //Dirty but necessary.
          throw;
        }
        //Allow others to do work
        callbackResult = new TaskCompletionSource<bool>();
        mutex = 0;
      }
      else
      {
        logger.Info($"#{thisId} tried enter but another task got in first.");
        // Receives the occupant's result, or its exception if the callback failed.
        var x = await pending.Task;
        result = x;
      }
      logger.Info($"#{thisId} mutex: {mutex}.");
      return result;
    }

    #endregion
  }
}
