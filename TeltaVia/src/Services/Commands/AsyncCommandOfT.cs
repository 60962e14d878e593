/*
 * Typed wrapper over AsyncCommand that casts the object parameter to T before calling the given
 * action and canExecute delegates.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TeltaVia.Services.Commands
{
    public class AsyncCommand<T>: AsyncCommand
    {
        public AsyncCommand(Func<T, CancellationToken, Task> action, Func<T, bool> canExecute): 
            base((o, ct) => action((T)o, ct), canExecute: (o => canExecute((T)o)))
        {
        }

        public AsyncCommand(Func<T, CancellationToken, Task> action):
            base((o, ct) => action((T)o, ct))
        {
        }
    }
}
