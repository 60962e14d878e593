/*
 * Wraps an asynchronous, cancellable delegate as a bindable command. Execute checks the predicate,
 * sets IsRunning, creates a new CancellationTokenSource for each run and awaits the delegate.
 * CancelCommand reaches that run through the shared source field. IsRunning raises PropertyChanged
 * on every change and asks CancelCommand to refresh its state. ExecuteAsync calls the delegate
 * directly and does not touch IsRunning or the token source.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TeltaVia.Services.Commands
{
    public class AsyncCommand : ICommand, System.ComponentModel.INotifyPropertyChanged
    {
        private readonly Func<object, CancellationToken, Task> _action;
        private readonly Func<object, bool> _canExecute;
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isRunning = false;
        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                _isRunning = value;
                OnPropertyChanged();
                // Bound cancel controls re-query CanCancel whenever the running state flips.
                CancelCommand.ChangeCanExecute();
            }
        }

        public Command CancelCommand { get; }

        public AsyncCommand(Func<object, CancellationToken, Task> action, Func<object, bool> canExecute)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action)); ;
            CancelCommand = new Command(Cancel, CanCancel);
            _canExecute = canExecute;
        }

        public AsyncCommand(Func<object, CancellationToken, Task> action) : this(action, p => true)
        {
        }

        public AsyncCommand(Func<CancellationToken, Task> action, Func<bool> canExecute)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            // Adapts the token-only delegate to the two-argument shape by ignoring the command
            // parameter.
            _action = (o, token) => action(token);
            CancelCommand = new Command(Cancel, CanCancel);
            _canExecute = o => canExecute();
        }

        public AsyncCommand(Func<CancellationToken, Task> action) : this(action, () => true)
        {
        }

        private bool CanCancel()
        {
            return true;
        }

        private void Cancel()
        {
            // The field is null when no run is active, so cancelling then does nothing.
            _cancellationTokenSource?.Cancel();
        }

        public bool CanExecute(object parameter) => _canExecute(parameter);

        /// <summary>
        /// Only OperationCanceledException is caught here, so any other exception from the delegate
        /// leaves this async void method uncaught.
        /// </summary>
        public async void Execute(object parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }

            IsRunning = true;

            try
            {
                using (var tokenSource = new CancellationTokenSource())
                {
                    // The field holds only the latest run's source, which is the one Cancel
                    // signals.
                    _cancellationTokenSource = tokenSource;
                    await ExecuteAsync(parameter, tokenSource.Token);
                }
            }
            catch (OperationCanceledException)
            {
                // A canceled run ends quietly.
            }
            finally
            {
                // Cleared before IsRunning drops, so a later Cancel finds null rather than a
                // disposed source.
                _cancellationTokenSource = null;
                IsRunning = false;
            }
        }

        public event EventHandler CanExecuteChanged;

        public Task ExecuteAsync(object parameter, CancellationToken cancellationToken)
        {
            return _action(parameter, cancellationToken);
        }

        public Task ExecuteAsync() => ExecuteAsync(null, CancellationToken.None);

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only this method raises CanExecuteChanged, so callers must invoke it when the
        /// predicate's inputs change.
        /// </summary>
        public void ChangeCanExecute()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
