/*
 * Finds exceptions of a given type in one of three ways: by walking the InnerException chain
 * starting at the exception itself, by flattening nested AggregateExceptions down to their leaves,
 * or by scanning a list in order and optionally removing the match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SecMsg.ClientLib.Extensions
{
    public static class ExceptionExtensions
    {
        public static T GetInner<T>(this Exception ex) where T : Exception
        {
            while (ex != null)
            {
                if (ex as T != null) return (T)ex;
                ex = ex.InnerException;
            }
            return null;
        }

        public static IEnumerable<Exception> GetInnerExceptions(this Exception ex)
        {
            var agEx = ex as AggregateException;
            if (agEx == null)
            {
                // A non-aggregate exception, including null, comes back as the only element.
                yield return ex;
                yield break;
            }

            // Each inner exception is flattened recursively and the results are concatenated, so
            // an aggregate holding A and a nested aggregate of B and C yields A, B, C.
            foreach (var e in agEx.InnerExceptions.Select(ie => ie.GetInnerExceptions()).Aggregate((l1, l2) => l1.Concat(l2)))
            {
                yield return e;
            }
        }

        public static T GetFirst<T>(this List<Exception> exs) where T : Exception
        {
            foreach (var ex in exs)
            {
                if (ex is T)
                {
                    return (T)ex;
                }
            }
            return null;
        }

        public static T TakeFirst<T>(this List<Exception> exs) where T : Exception
        {
            for (int i = 0; i < exs.Count; i++)
            {
                var currEx = exs[i];

                if (currEx is T)
                {
                    // Unlike GetFirst, this removes the match from the caller's list, so repeated
                    // calls return successive matches.
                    exs.RemoveAt(i);
                    return (T)currEx;
                }

            }
            return null;
        }

        public static bool Contains<T>(this Exception ex)
        {
            while (ex != null)
            {
                if (ex is T)
                {
                    return true;
                }
                ex = ex.InnerException;
            }
            return false;
        }
    }
}
