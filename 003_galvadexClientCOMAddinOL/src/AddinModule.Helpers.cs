/*
 * Helpers for the Outlook add-in. An items-events sink handles a newly added mail item: it copies
 * the item's body into a secure-message view model and runs the auto-retrieve workflow when the
 * item's id is in the module's auto-retrieve cache. CComContainer gathers COM and disposable
 * objects passed to Add so they can be released together on Dispose, or back to a Push marker
 * through Pop. A static registry of live containers lets DisposeAll release any still open at
 * shutdown. CCategories uses a container for its late-bound Outlook Categories calls, and the
 * remaining classes are a form lookup, a native import and small data holders.
 */
using AddinExpress.MSO;
using AddinExpress.OL;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using NLog;
using NLog.Config;
using NLog.Targets;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Linq;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using System.Windows;
using torvelia.Client.ToolbarUi.Dialogs.WPF;
using galvadex.Client.COMAddin.OL.Implementation;
using galvadex.client.OL.OutlookToolbar.Wpf;
using System.Reflection;
using System.Windows.Forms;
using SecMsg.ClientLib.Models;
// Do not remove the special comments "//~~["
// They are used by AddinExpress.MSO.Reg2Code.
//~~[Imports
using System.Windows.Resources;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Collections;
using galvadex.Client.COMAddin.OL.Implementation.Activations;
//~~]
namespace galvadex.Client.COMAddin.OL
{
   public partial class AddinModule : ADXAddinModule
   {
      #region designer
      /// <summary>
      /// PreserveSig makes each method return its HRESULT as an int instead of throwing, so callers
      /// must check the result; GetWindow hands back the window handle through the out parameter.
      /// </summary>
      [ComImport, ComVisible(false), Guid("00000114-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
      public interface IOleWindow
      {
         [PreserveSig]
         int GetWindow(out IntPtr phwnd);
         [PreserveSig]
         int ContextSensitiveHelp(bool fEnterMode);
      }
      enum Theme
      {
         WindowsClassic = 0,
         XPBlue,
         XPGreen,
         XPSilver
      }
      #endregion designer
   }

   public class adxOlItemsListEvents : ADXOutlookItemsEvents
   {
      public adxOlItemsListEvents(AddinExpress.MSO.ADXAddinModule module) : base(module)
      {
      }
      /// <summary>
      /// Null and non-mail items return at once but still write a performance log entry. For mail
      /// items the entry is written after the try block, so it is logged even when processing
      /// throws. Exceptions are caught and logged at Info level, so nothing propagates back to the
      /// caller.
      /// </summary>
      public override void ProcessItemAdd(object item)
      {
         var logger0 = new SecMsg.ClientLib.Utilities.PerformanceLogging();
         if (item == null || !(item is Microsoft.Office.Interop.Outlook._MailItem))
         {
            logger0.WriteLog(new MethodsPerformanceLogModel{ MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
            return;
         }
         try
         {
            var mailItem = item as Microsoft.Office.Interop.Outlook.MailItem;
            var x = new torvelia.Client.ToolbarUi.SecureMessageViewModel();
            x.SetMailItem(mailItem);

            // This id is the lookup key for the auto-retrieve cache below, and it is also written
            // to both log messages.
            var key = mailItem.GetTorveliaItemId();

            // Set the message body based on the mail item's format
            if (mailItem.BodyFormat == Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatHTML)
            {
               // IsNotificationHtml records which body property was copied, so the HTML and
               // plain-text bodies are never mixed up.
               x.NotificationBody = mailItem.HTMLBody;
               x.IsNotificationHtml = true;
            }
            else
            {
               x.NotificationBody = mailItem.Body;
               x.IsNotificationHtml = false;
            }

            // Only items whose key is already in the module's auto-retrieve cache go through the
            // workflow; any other added item is just logged.
            if (AddinModule.CurrentInstance.AutoRetrieveCache.Contains(key))
            {
               logger.Info(String.Format("Processing auto-retrieve for message with key: {0}.", key));
               galvadex.Client.COMAddin.OL.Implementation.Workflow.AutoRetrieveSentItemsWorkflow.ProcessAutoRetrieveSentItem(x);
            }
            else
            {
               logger.Info(String.Format("Message with key: {0} was not found in auto-retrieve cache.", key));
            }
         }
         catch (Exception ex)
         {
            logger.Info(ex, "ProcessItemAdd");
         }

         logger0.WriteLog(new MethodsPerformanceLogModel { MethodName = MethodBase.GetCurrentMethod().Name, MethodClass = MethodBase.GetCurrentMethod().DeclaringType.FullName });
      }
      /// <summary>
      /// Change, remove and both move notifications are accepted and ignored; the cancel arguments
      /// are left untouched.
      /// </summary>
      public override void ProcessItemChange(object item)
      {
      }
      public override void ProcessItemRemove()
      {
      }
      public override void ProcessBeforeFolderMove(object moveTo, AddinExpress.MSO.ADXCancelEventArgs e)
      {
      }
      public override void ProcessBeforeItemMove(object item, object moveTo, AddinExpress.MSO.ADXCancelEventArgs e)
      {
      }

      /// <summary>
      /// Static logger shared by every instance of this sink.
      /// </summary>
      private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
   }

   //~~[ADXAddinUtils]
   class adxUtils
   {
      /// <summary>
      /// Compares the window active on the calling thread with each visible, active form instance,
      /// matching either the form's own handle or its Outlook window handle. It returns the first
      /// match in index order, or null when none matches or the collection has no instances.
      /// </summary>
      public static AddinExpress.OL.ADXOlForm FindCurrentForm(AddinExpress.OL.ADXOlFormsCollectionItem item)
      {
         IntPtr hwndMain = Win32API.GetActiveWindow();
         for (int i = 0; i < item.FormInstanceCount; i++)
         {
            if (item.FormInstances(i).Visible && item.FormInstances(i).Active)
            {
               if (hwndMain == item.FormInstances(i).Handle || hwndMain == item.FormInstances(i).CurrentOutlookWindowHandle)
               {
                  return item.FormInstances(i);
               }
            }
         }
         return null;
      }
   }
   public class Win32API
   {
      [System.Runtime.InteropServices.DllImport("User32", EntryPoint = "GetActiveWindow")]
      public static extern System.IntPtr GetActiveWindow();
   }
   //~~]
   //~~[ToolbarUi Dependencies]
   public class CCategories
   {
      /// <summary>
      /// Public entry point that forwards straight to the late-bound version.
      /// </summary>
      public static bool AddCategoryIfMissing(string Name)
      {
         return CCategories.AddCategoryIfMissing_Late(Name);
      }
      /// <summary>
      /// Returns true only when a new category was created. It returns false when the Outlook major
      /// version is below 12, when the category already exists, when Add returns null, or when any
      /// call throws. All calls go through InvokeMember, so no typed Categories interface is
      /// needed.
      /// </summary>
      private static bool AddCategoryIfMissing_Late(string Name)
      {
         int i = COlState.majorOlVersion;

         if (i < 12)
            return false;

         // Session, Categories, the found item and the added item all go into this container, so
         // they are released when the using block exits, including on the early return inside it.
         using (var comContainer = new CComContainer())
         {
            try
            {
               var ns = comContainer.Add(COlState.adxModule.outlookApp.Session);
               var categories = comContainer.Add(ns.GetType().InvokeMember("Categories", System.Reflection.BindingFlags.GetProperty, null, ns, null));
               object[] Parms = { Name };
               // The code treats a null result from Item(name) as meaning no category with that
               // name exists.
               System.Object Found = comContainer.Add(categories.GetType().InvokeMember("Item", System.Reflection.BindingFlags.GetProperty, null, categories, Parms));

               if (Found == null)
               {
                  System.Object Added = comContainer.Add(categories.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, categories, Parms));
                  if (Added != null)
                  {
                     object[] Parms2 = { 23 }; // olCategoryColorDarkBlue
                     Added.GetType().InvokeMember("Color", System.Reflection.BindingFlags.SetProperty, null, Added, Parms2);
                     return true;
                  }
               }
            }
            catch (Exception ex)
            {
               // The error is logged and swallowed, so the method falls through to return false.
               logger.Info(ex, "AddCategoryIfMissing_Late", "Cannot add category due to exception. Ignoring error.");
            }

            return false;
         }
      }

      /// <summary>
      /// Obsolete with error set to true, so any call to either overload fails to compile.
      /// </summary>
      [Obsolete("Not used anymore, but where are we doing this now???", true)]
      public static void CategorizeItem(Microsoft.Office.Interop.Outlook._MailItem item, string categoryName)
      {
         string categories = item.Categories;
         categories = CCategories.AppendCategory(categories, categoryName);
         item.Categories = categories;
      }

      [Obsolete("Not used anymore, but where are we doing this now???", true)]
      public static void CategorizeItem(Microsoft.Office.Interop.Outlook._DocumentItem item, string categoryName)
      {
         string categories = item.Categories;
         categories = CCategories.AppendCategory(categories, categoryName);
         item.Categories = categories;
      }

      /// <summary>
      /// Appends with a comma separator when categoryName does not occur anywhere in the string.
      /// For example, null with "Secure" gives "Secure", "Work" gives "Work,Secure", and
      /// "Work,Secure" stays unchanged.
      /// </summary>
      private static string AppendCategory(string categories, string categoryName)
      {
         if (categories != null)
         {
            if (categories.IndexOf(categoryName) < 0)
            {
               categories = categories + "," + categoryName;
            }
         }
         else
         {
            categories = categoryName;
         }
         return categories;
      }


      /// <summary>
      /// Same rule as the private overload, but it updates the caller's string in place. It returns
      /// true when the string changed and false when the name already occurred.
      /// </summary>
      public static bool AppendCategory(ref string categories, string categoryName)
      {
         if (categories != null)
         {
            if (categories.IndexOf(categoryName) < 0)
            {
               categories = categories + "," + categoryName;
               return true;
            }
         }
         else
         {
            categories = categoryName;
            return true;
         }

         return false;
      }

      private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
   }

   public class CComContainer : IDisposable
   {
      /// <summary>
      /// Pairs of a caller-location string and the tracked object, kept in the order they were
      /// added; the location string is only used in trace and error logs.
      /// </summary>
      private List<Tuple<string, object>> comObjs;
      /// <summary>
      /// Each entry is the size of comObjs at the time of a Push; Pop uses it to know how many
      /// newest objects to release.
      /// </summary>
      private Stack<int> stack;
      private long instanceNo;
      /// <summary>
      /// Interlocked.Increment runs before the first use, so the first container gets number 2.
      /// </summary>
      private static long nextInstanceNo = 1;
      /// <summary>
      /// Registry of undisposed containers keyed by instance number and locked on itself. Because
      /// it holds a strong reference, a container is not finalized while it is still registered.
      /// </summary>
      private static readonly Dictionary<long, CComContainer> all = new Dictionary<long, CComContainer>();

      /// <summary>
      /// Iterates over a copy of the values because each Dispose removes its own entry from the
      /// dictionary. The nested lock inside Dispose succeeds because Monitor locks are re-entrant
      /// on the same thread.
      /// </summary>
      public static void DisposeAll()
      {
         lock (all)
         {
            if (all.Count > 0)
            {
               logger.Info($"Shutdown: Disposing of {all.Count} CComContainer instances.");

               foreach (var i in all.Values.ToList())
                  i.Dispose();

               logger.Info("Shutdown: Finished disposing of CComContainer instances.");
            }
         }
      }

      public CComContainer()
      {
         this.comObjs = new List<Tuple<string, object>>();
         this.stack = new Stack<int>();

         lock (all)
         {
            this.instanceNo = Interlocked.Increment(ref nextInstanceNo);
            all[this.instanceNo] = this;
         }
      }

      /// <summary>
      /// Null is returned without being recorded. Otherwise the object is recorded with the
      /// caller's member, file and line, and returned unchanged so the call can wrap an expression
      /// inline.
      /// </summary>
      public object Add(object obj,
         [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
         [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "",
         [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0)
      {
         if (obj == null)
            return null;

         string src = galvadex.Client.COMAddin.OL.Implementation.Utilities.SourceFormatter.GetLocationString(obj.GetType(), memberName, sourceFilePath, sourceLineNumber);
         logger.Trace("+" + src + " - Added COM object");
         this.comObjs.Add(Tuple.Create<string, object>(src, obj));
         return obj;
      }

      /// <summary>
      /// The location string is built from T rather than from the runtime type, and a null value is
      /// only traced.
      /// </summary>
      public T Add<T>(T obj,
         [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
         [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "",
         [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0)
      {
         if (obj == null)
         {
            logger.Trace("Trying to add a null object to CComContainer.");
            return obj;
         }
         string src = galvadex.Client.COMAddin.OL.Implementation.Utilities.SourceFormatter.GetLocationString<T>(memberName, sourceFilePath, sourceLineNumber);
         logger.Trace("+" + src + " - Added COM object");
         this.comObjs.Add(Tuple.Create<string, object>(src, obj));
         return obj;
      }

      /// <summary>
      /// Elements are cast to T, which throws if any element is not a T, and then added one at a
      /// time. Because Add&lt;T&gt; is called from here, every entry records this method as its
      /// location.
      /// </summary>
      public List<T> AddRange<T>(System.Collections.IEnumerable objs)
      {
         List<T> list = objs.Cast<T>().ToList<T>();
         list.ForEach(delegate(T co)
         {
            this.Add<T>(co);
         });
         return list;
      }

      /// <summary>
      /// All elements share one location string and null elements are recorded too. The input
      /// sequence is enumerated here and returned as is.
      /// </summary>
      public IEnumerable<T> AddRange<T>(IEnumerable<T> objs,
         [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
         [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "",
         [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0)
      {
         string src = galvadex.Client.COMAddin.OL.Implementation.Utilities.SourceFormatter.GetLocationString<T>(memberName, sourceFilePath, sourceLineNumber);
         logger.Trace("+" + src + " - Adding COM objects");
         this.comObjs.AddRange(from object o in objs
                               select Tuple.Create<string, object>(src, o));
         return objs;
      }

      /// <summary>
      /// Entries get a fixed label instead of caller information.
      /// </summary>
      public void AddRange(params object[] objs)
      {
         this.comObjs.AddRange(from o in objs
                               select Tuple.Create<string, object>("AddRange(params object[] objs)", o));
      }

      public void Push()
      {
         this.stack.Push(this.comObjs.Count);
      }

      /// <summary>
      /// Does nothing when no Push is pending. For example, with 3 objects, then a Push, then 2
      /// more adds, Pop computes 5 - 3 = 2 and releases and removes the 2 newest, last one first.
      /// </summary>
      public void Pop()
      {
         if (this.stack.Count > 0)
         {
            int num = this.comObjs.Count - this.stack.Pop();
            while (num > 0)
            {
               this.Release(new Tuple<string, object>[]
               {
                        this.comObjs[this.comObjs.Count - 1]
               });
               this.comObjs.RemoveAt(this.comObjs.Count - 1);
               num--;
            }
         }
      }

      ~CComContainer()
      {
         this.Dispose(false);
      }

      public void Dispose()
      {
         this.Dispose(true);
      }

      /// <summary>
      /// IDisposable objects are disposed. Among the other non-null objects, only Outlook MailItem
      /// wrappers get Marshal.ReleaseComObject, and the logged count is the wrapper's remaining
      /// reference count. Anything else is simply dropped from the list by the caller.
      /// </summary>
      private void Release(params Tuple<string, object>[] items)
      {
         foreach (Tuple<string, object> tuple in items)
         {
            if (tuple.Item2 is IDisposable)
            {
               ((IDisposable)tuple.Item2).Dispose();
               logger.Trace("-" + tuple.Item1 + " - Disposed IDisposable");
            }
            else if (tuple.Item2 != null)
            {
               string text = null;
               try
               {
                  if (tuple.Item2 is Microsoft.Office.Interop.Outlook.MailItem)
                  {
                     int num = Marshal.ReleaseComObject(tuple.Item2);
                     text = text + string.Format("\n-{0} - Released COM object - count: {1}", tuple.Item1, num);
                     logger.Trace(text);
                  }
               }
               catch (Exception ex)
               {
                  logger.Error(ex, "Releasing failed, so far we had: \n" + text);
               }
            }
         }
      }

      /// <summary>
      /// Releases objects in the order they were added. An exception stops the remaining releases,
      /// but the list is still cleared. Because comObjs is then null, a second call skips releasing
      /// and only removes the registry entry again.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         if (this.comObjs != null)
         {
            try
            {
               foreach (Tuple<string, object> tuple in this.comObjs)
               {
                  this.Release(new Tuple<string, object>[]
                  {
                     tuple
                  });
               }
            }
            catch (Exception ex)
            {
               logger.Info(ex, "Dispose", "Ignoring exception while disposing of COM object.");
            }
            this.comObjs.Clear();
         }
         this.comObjs = null;
         if (disposing)
         {
            GC.SuppressFinalize(this);
         }

         lock (all)
         {
            // Unregistering lets DisposeAll skip this container and lets it be garbage collected.
            all.Remove(this.instanceNo);
         }
      }

      private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
   }

   /// <summary>
   /// Email address paired with a string dictionary of extra values.
   /// </summary>
   public class CContactTag
   {
      private string _sEmail;
      private Dictionary<string, string> _oItems;
      public CContactTag()
      {
         _sEmail = string.Empty;
         _oItems = null;
      }

      public CContactTag(string sEmail, Dictionary<string, string> oItems)
      {
         _sEmail = sEmail;
         _oItems = oItems;
      }

      public string email
      {
         get { return _sEmail; }
         set { _sEmail = value; }
      }
      /// <summary>
      /// The dictionary is created on first read, so the getter never returns null, even after null
      /// has been assigned.
      /// </summary>
      public Dictionary<string, string> items
      {
         get
         {
            if (_oItems == null)
               _oItems = new Dictionary<string, string>();

            return _oItems;
         }
         set { _oItems = value; }
      }
   }

   /// <summary>
   /// Carries the CMailItemEvents instance being detached; the private setter fixes it at
   /// construction.
   /// </summary>
   internal class OnMailItemDetachEventArgs : EventArgs
   {
      public CMailItemEvents Events { get; private set; }

      internal OnMailItemDetachEventArgs(CMailItemEvents events)
      {
         Events = events;
      }
   }
}
