/*
 * ICommand implementations built on delegates. The untyped Command calls its action directly.
 * Command<T> wraps its typed delegates in lambdas that first check the parameter with
 * CommandUtils.IsValidCommandParameter and then cast it to T. That check either returns true or
 * throws InvalidCommandParameterException, so a bad parameter surfaces as an exception from
 * CanExecute or Execute rather than as a false result.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using TeltaVia.Exceptions;

namespace TeltaVia.Helpers.MvvmHelper
{
    /// <summary>
    /// ICommand over an action taking the command parameter; canExecute, when given, decides
    /// CanExecute, otherwise the command can always run.
    /// </summary>
    public class Command : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;

        public Command(Action<object> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute)
        {
            _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter) => _execute(parameter);
    }

    public class Command<T> : Command
    {
        public Command(Action<T> execute)
            : base(o =>
                   {
                       if (CommandUtils.IsValidCommandParameter<T>(o))
                       {
                           execute((T)o);
                       }
                   })
        {
            // The base constructor receives the wrapping lambda, which is never null, so this
            // check is what rejects a null execute; it runs only after the base constructor has
            // finished.
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }
        }

        public Command(Action<T> execute, Func<T, bool> canExecute)
            : base(o =>
                   {
                       if (CommandUtils.IsValidCommandParameter<T>(o))
                       {
                           execute((T)o);
                       }
                   }, o => CommandUtils.IsValidCommandParameter<T>(o) && canExecute((T)o))
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            if (canExecute == null)
            {
                throw new ArgumentNullException(nameof(canExecute));
            }
        }
    }

    internal static class CommandUtils
    {
        /// <summary>
        /// Returns true for any non-null value of type T, and for null when T is a reference or
        /// Nullable type. Command&lt;int&gt; given null throws, and so does Command&lt;int&gt;
        /// given the string "5"; Command&lt;int?&gt; given null passes null to execute.
        /// </summary>
        internal static bool IsValidCommandParameter<T>(object o)
        {
            if (o != null)
            {
                if (!(o is T))
                {
                    throw new InvalidCommandParameterException(typeof(T), o.GetType());
                }

                return true;
            }

            // For nullable types, null values are always allowed.
            var t = typeof(T);
            if (Nullable.GetUnderlyingType(t) != null)
            {
                return true;
            }

            // Reference types are always nullable.
            if (t.GetTypeInfo().IsValueType)
            {
                // Reached only for null with a non-nullable value type such as int, where the (T)
                // cast would fail.
                throw new InvalidCommandParameterException(typeof(T));
            }

            return true;
        }
    }
}
