/*
 * Base for view models. It raises PropertyChanged on the dispatcher captured at construction and
 * offers SetField, which assigns a backing field and notifies only when the value actually
 * changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Threading;

namespace Ixmebex.KnxPanel.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        private readonly Dispatcher _dispatcher;

        public event PropertyChangedEventHandler PropertyChanged;

        protected ViewModelBase()
            : this(Dispatcher.CurrentDispatcher)
        {
        }

        protected ViewModelBase(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        protected void OnPropertyChanged([Localizable(false)] string propertyName)
        {
            // Checked only in debug builds; it catches misspelled names passed as strings.
            Debug.Assert(GetType().GetProperty(propertyName) != null, $"{GetType().Name}.{nameof(OnPropertyChanged)}: unknown property " + propertyName);
            var t = PropertyChanged;
            if (t != null)
            {
                var args = new PropertyChangedEventArgs(propertyName);
                // Handlers run directly on the dispatcher thread; from any other thread, Invoke
                // waits until they have run there. A null dispatcher means handlers run on the
                // caller's thread.
                if (_dispatcher == null || _dispatcher.CheckAccess())
                    t(this, args);
                else
                    _dispatcher.Invoke(t, this, args);
            }
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> selectorExpression)
        {
            OnPropertyChanged(PropertyNameFromExpression(selectorExpression.Body));
        }

        protected bool SetField<T>(ref T field, T value, [Localizable(false)] string propertyName)
        {
            // Uses EqualityComparer<T>.Default, so an equal value raises nothing and returns
            // false, letting callers act only on real changes.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected bool SetField<T>(ref T field, T value, Expression<Func<T>> selectorExpression)
        {
            return SetField(ref field, value, PropertyNameFromExpression(selectorExpression.Body));
        }

        private static string PropertyNameFromExpression(System.Linq.Expressions.Expression expression)
        {
            // Works only for a lambda whose body is a plain property access, such as () =>
            // ProgressText; any other body throws InvalidCastException.
            return ((MemberExpression)expression).Member.Name;
        }

        protected Dispatcher Dispatcher => _dispatcher;

        public virtual void Dispose()
        {
            PropertyChanged = null;
        }
    }
}
