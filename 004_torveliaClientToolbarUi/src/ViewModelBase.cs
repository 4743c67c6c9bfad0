using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace torvelia.Client.ToolbarUi
{
    /// <summary>
    /// The value store under every view model: values by property name, change notification on the
    /// UI thread, reactions to changes, and values computed from others that are worked out again
    /// only when one of the others changes. The Get and Set forms are spread over three classes so
    /// that each call shape finds its own: by name here, by expression and computed below.
    /// </summary>
    public abstract class ViewModelBase : ExpressionViewModelBase
    {
        protected T Get<T>(T defaultValue = default(T), [CallerMemberName] string propertyName = null)
        {
            return GetValue(propertyName, defaultValue);
        }

        protected void Set<T>(T value, [CallerMemberName] string propertyName = null)
        {
            SetValue(propertyName, value);
        }
    }

    public abstract class ExpressionViewModelBase : ComputedViewModelBase
    {
        protected T Get<T>(Expression<Func<T>> property, T defaultValue = default(T))
        {
            return GetValue(NameOf(property), defaultValue);
        }

        protected void Set<T>(T value, Expression<Func<T>> property)
        {
            SetValue(NameOf(property), value);
        }
    }

    public abstract class ComputedViewModelBase : INotifyPropertyChanged, IDisposable
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly Dictionary<MethodInfo, object> computed = new Dictionary<MethodInfo, object>();
        private readonly List<Action> unsubscribe = new List<Action>();
        private readonly HashSet<string> deferred = new HashSet<string>();
        private bool readOnly;
        private bool deferChanges;
        private static bool? isInDesignMode;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The thread view-model notifications belong on.</summary>
        public static int UiThreadId { get; set; }

        /// <summary>
        /// Runs a notification on the UI thread; the flag asks for the host's UI thread. Without it
        /// notifications go out on the thread that made the change.
        /// </summary>
        public static Action<bool, Action> UiThreadRunner { get; set; }

        /// <summary>This view model's own runner, used instead of UiThreadRunner when set.</summary>
        public Action<bool, Action> CustomUiThreadRunner { get; set; }

        public static bool IsInDesignModeStatic
        {
            get
            {
                if (isInDesignMode == null)
                {
                    try
                    {
                        isInDesignMode = ReadDesignMode();
                    }
                    catch (Exception)
                    {
                        isInDesignMode = false;
                    }
                }
                return isInDesignMode.Value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ReadDesignMode()
        {
            return System.ComponentModel.DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject());
        }

        /// <summary>
        /// While set, notifications are held; clearing it sends each held one once.
        /// </summary>
        public bool DeferChanges
        {
            get { return deferChanges; }
            set
            {
                deferChanges = value;
                if (!value)
                {
                    string[] held;
                    lock (deferred)
                    {
                        held = deferred.ToArray();
                        deferred.Clear();
                    }
                    foreach (var name in held)
                        RaisePropertyChangedEvent(name);
                }
            }
        }

        /// <summary>After this, Set changes nothing: for instances shared by every caller.</summary>
        public void SetReadOnly()
        {
            readOnly = true;
        }

        /// <summary>Copies every stored value to the other view model, which notifies each.</summary>
        public void CopyTo(ComputedViewModelBase other)
        {
            KeyValuePair<string, object>[] all;
            lock (values)
                all = values.ToArray();
            foreach (var value in all)
                other.SetValue(value.Key, value.Value);
        }

        protected T GetValue<T>(string propertyName, T defaultValue)
        {
            lock (values)
                return values.TryGetValue(propertyName, out var value) ? (T)value : defaultValue;
        }

        protected void SetValue<T>(string propertyName, T value)
        {
            if (readOnly)
                return;
            lock (values)
            {
                if (values.TryGetValue(propertyName, out var old) && Equals(old, value))
                    return;
                values[propertyName] = value;
            }
            RaisePropertyChangedEvent(propertyName);
        }

        /// <summary>
        /// A value worked out by compute, kept until one of the dependencies changes; the property
        /// that asks for it is then reported changed.
        /// </summary>
        protected T Get<T>(Func<T> compute, params Expression<Func<object>>[] dependencies)
        {
            lock (computed)
            {
                if (computed.TryGetValue(compute.Method, out var cached))
                    return (T)cached;
            }

            var value = compute();
            bool first;
            lock (computed)
            {
                computed[compute.Method] = value;
                first = watched.Add(compute.Method);
            }
            if (first)
            {
                var property = ComputingProperty(compute.Method);
                foreach (var dependency in dependencies)
                    Observe(dependency.Body, () =>
                    {
                        lock (computed)
                            computed.Remove(compute.Method);
                        if (property != null)
                            RaisePropertyChangedEvent(property);
                    });
            }
            return value;
        }

        private readonly HashSet<MethodInfo> watched = new HashSet<MethodInfo>();

        /// <summary>
        /// The property whose getter computes: named in the lambda's generated name, or else the
        /// getter that called Get.
        /// </summary>
        private static string ComputingProperty(MethodInfo compute)
        {
            var name = compute.Name;
            var start = name.IndexOf("<get_", StringComparison.Ordinal);
            if (start >= 0)
                return name.Substring(start + 5, name.IndexOf('>', start) - start - 5);
            var caller = new System.Diagnostics.StackFrame(2).GetMethod()?.Name;
            return caller != null && caller.StartsWith("get_") ? caller.Substring(4) : null;
        }

        /// <summary>Runs action each time the property changes; chains such as () => Options.IsSet follow the owner too.</summary>
        public void React<T>(Expression<Func<T>> property, Action action)
        {
            Observe(property.Body, action);
        }

        public void RaisePropertyChangedEvent<T>(Expression<Func<T>> property)
        {
            RaisePropertyChangedEvent(NameOf(property));
        }

        /// <summary>Reports the property changed; onUiThread false sends it on the calling thread.</summary>
        public void RaisePropertyChangedEvent(string propertyName, bool onUiThread = true)
        {
            if (deferChanges)
            {
                lock (deferred)
                    deferred.Add(propertyName);
                return;
            }
            var handler = PropertyChanged;
            if (handler == null)
                return;
            Action raise = () => handler(this, new PropertyChangedEventArgs(propertyName));
            var runner = CustomUiThreadRunner ?? UiThreadRunner;
            if (onUiThread && runner != null && Thread.CurrentThread.ManagedThreadId != UiThreadId)
                runner(true, raise);
            else
                raise();
        }

        protected static string NameOf(LambdaExpression property)
        {
            return Member(property.Body)?.Member.Name ?? throw new ArgumentException("Not a property: " + property);
        }

        private static MemberExpression Member(Expression body)
        {
            while (body is UnaryExpression unary)
                body = unary.Operand;
            return body as MemberExpression;
        }

        /// <summary>
        /// Calls onChange when the member at the end of the chain changes on its owner, and when
        /// the owner itself is replaced on the object that holds it.
        /// </summary>
        private void Observe(Expression body, Action onChange)
        {
            var member = Member(body);
            if (member == null)
                return;
            var ownerExpression = member.Expression;
            var name = member.Member.Name;
            INotifyPropertyChanged owner = null;
            PropertyChangedEventHandler handler = (s, e) =>
            {
                if (e.PropertyName == name)
                    onChange();
            };
            Action attach = () =>
            {
                if (owner != null)
                    owner.PropertyChanged -= handler;
                owner = Evaluate(ownerExpression) as INotifyPropertyChanged;
                if (owner != null)
                    owner.PropertyChanged += handler;
            };
            attach();
            lock (unsubscribe)
                unsubscribe.Add(() => { if (owner != null) owner.PropertyChanged -= handler; });

            var holder = Member(ownerExpression);
            if (holder != null)
                Observe(holder, () => { attach(); onChange(); });
        }

        private static object Evaluate(Expression expression)
        {
            if (expression == null)
                return null;
            if (expression is ConstantExpression constant)
                return constant.Value;
            try
            {
                return Expression.Lambda(expression).Compile().DynamicInvoke();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            Action[] all;
            lock (unsubscribe)
            {
                all = unsubscribe.ToArray();
                unsubscribe.Clear();
            }
            foreach (var action in all)
                action();
            PropertyChanged = null;
        }
    }
}
