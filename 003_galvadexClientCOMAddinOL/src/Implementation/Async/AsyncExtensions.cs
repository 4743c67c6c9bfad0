/*
 * Extension methods that hand task continuations to the add-in's shared `Runner`, either on the
 * Outlook thread or the UI thread, so callers can chain work with a fluent syntax. Each method
 * reads `AddinModule.CurrentInstance` at call time, so the add-in instance and its `Runner` must
 * exist before any of them is used. `ForEachAsync` is the odd one out: it runs an async body over
 * a sequence with a bounded number of partitions working at once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;

#region Usings

#endregion

namespace galvadex.Client.COMAddin.OL.Implementation.Async
{
  public static class AsyncExtensions
  {
    #region Public Methods

    public static Task ContinueInOutlook(this Task fromTask, Action action)
    {
      return AddinModule
        .CurrentInstance
        .Runner
        .Continue(fromTask, action);
    }

    public static Task ContinueInUI(this Task fromTask, Action<Task> action)
    {
      return AddinModule
        .CurrentInstance
        .Runner
        .ContinueInUIThread(fromTask, () => action(fromTask));
    }

    public static Task ContinueInUI(this Task fromTask, Action action)
    {
      return AddinModule
        .CurrentInstance
        .Runner
        .ContinueInUIThread(fromTask, action);
    }

    public static Task ContinueInUI<T>(this Task<T> fromTask, Action<Task<T>> action)
    {
      return AddinModule
        .CurrentInstance
        .Runner
        .ContinueInUIThread(fromTask, action);
    }

    /// <summary>
    /// Runs `toFunc` through the `Runner`'s Outlook-UI continuation, passing it the Outlook
    /// application, a fresh `CComContainer` and the source task's result.
    /// </summary>
    public static Task<TTo> ContinueInOutlook<TFrom, TTo>(this Task<TFrom> fromTask, Func<Microsoft.Office.Interop.Outlook._Application, CComContainer, TFrom, TTo> toFunc)
    {
      return AddinModule
        .CurrentInstance
        .Runner
        .ContinueInOutlookUI<TTo>(fromTask, () =>
        {
          // `Result` waits for the task and, if it faulted, rethrows the fault wrapped in an
          // `AggregateException`.
          var result = fromTask.Result;
          TTo ret;
          using (var c = new CComContainer())
          {
            // The container lives only for this call and is disposed before `ret` is returned.
            ret = toFunc(AddinModule.CurrentInstance.outlookApp, c, result);
          }
          return ret;
        });
    }

    public static Task<TTo> ContinueInUI<TFrom, TTo>(this Task<TFrom> fromTask, Func<TFrom, TTo> toFunc)
    {
      return AddinModule
        .CurrentInstance
        .Runner
        .ContinueInUIThread<TTo>((Task)fromTask, () => toFunc(fromTask.Result));
    }

    /// <summary>
    /// With 10 items and `dop` 3, the source is split into 3 partitions. Each drains its items one
    /// at a time, so at most 3 bodies run at once. Results are joined partition by partition, so
    /// their order need not match the source order.
    /// </summary>
    public static async Task<IEnumerable<V>> ForEachAsync<T, V>(this IEnumerable<T> source, int dop, Func<T, Task<V>> body)
    {
      var partitions = Partitioner.Create(source).GetPartitions(dop);
      
      Func<IEnumerator<T>, Task<List<V>>> f = partition => 
      {
        return Task.Run(async () =>
          {
            using (partition)
            {
              var results = new List<V>();
              while (partition.MoveNext())
              {
                var v = await body(partition.Current);
                results.Add(v);
              }
              return results;
            }
          });
      };

      var x = Enumerable.Select(partitions, f);
      var raw =  await Task.WhenAll(x);
      var raw2 = raw.SelectMany(l => l);
      return raw2;
    }

    #endregion Public Methods
  }
}
