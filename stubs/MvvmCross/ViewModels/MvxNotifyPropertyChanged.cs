// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Base;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// INotifyPropertyChanged base. PropertyChanged is always raised on the main thread: a change
    /// made on another thread is handed to the main-thread dispatcher.
    /// </summary>
    public abstract class MvxNotifyPropertyChanged : MvxMainThreadDispatchingObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Without an argument, raises for the calling property.
        /// </summary>
        public Task RaisePropertyChanged([CallerMemberName] string whichProperty = "")
        {
            return RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));
        }

        /// <summary>
        /// Raises for the property the expression reads, as in () => Name.
        /// </summary>
        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            return RaisePropertyChanged(GetPropertyName(property));
        }

        /// <summary>
        /// The task completes once the handlers have run (at once when already on the main thread).
        /// </summary>
        public Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            if (PropertyChanged == null)
            {
                return Task.CompletedTask;
            }

            if (CanRunHere())
            {
                PropertyChanged?.Invoke(this, changedArgs);
                return Task.CompletedTask;
            }

            var raised = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            InvokeOnMainThread(() =>
            {
                try
                {
                    PropertyChanged?.Invoke(this, changedArgs);
                }
                finally
                {
                    raised.TrySetResult();
                }
            });
            return raised.Task;
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs from the stored one;
        /// returns whether it did.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        private static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            Expression body = property.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }

            if (body is MemberExpression member)
            {
                return member.Member.Name;
            }

            throw new ArgumentException("The expression must read a property, as in () => Name.", nameof(property));
        }
    }
}
