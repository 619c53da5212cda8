// Stand-in for MvvmCross 8's commands (MvvmCross.Commands), part of the MvvmCross stand-in (see
// Mvx.cs): MvxCommand and MvxAsyncCommand, with and without a parameter, an async command refusing a
// second run while one is going on unless allowed.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute();
        bool CanExecute();
    }

    public interface IMvxCommand<T> : IMvxCommand
    {
        void Execute(T parameter);
        bool CanExecute(T parameter);
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    public interface IMvxAsyncCommand<T> : IMvxAsyncCommand, IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
    }

    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Handlers are kept and called straight away on the calling thread. MvvmCross's own
        /// command base goes through a command helper, which can hold handlers weakly and raise the
        /// event on the main thread.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>A parameter of another type (a binding's null, say) is passed on as default(T).</summary>
        protected static T Cast<T>(object parameter) => parameter is T typed ? typed : default;
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute() => canExecute?.Invoke() ?? true;
        public bool CanExecute(object parameter) => CanExecute();

        public void Execute()
        {
            if (CanExecute())
            {
                execute();
            }
        }

        public void Execute(object parameter) => Execute();
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => canExecute?.Invoke(parameter) ?? true;
        public bool CanExecute(object parameter) => CanExecute(Cast<T>(parameter));
        public bool CanExecute() => CanExecute(default(T));

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
            {
                execute(parameter);
            }
        }

        public void Execute(object parameter) => Execute(Cast<T>(parameter));
        public void Execute() => Execute(default(T));
    }

    /// <summary>
    /// Runs an asynchronous action; unless concurrent runs are allowed, it cannot run again while a
    /// run is going on.
    /// </summary>
    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        /// <summary>
        /// No cancellation here: there is no Cancel and no CancellationToken overload. MvvmCross's
        /// MvxAsyncCommand can cancel a running execution and pass a token to the action.
        /// </summary>
        private readonly bool allowConcurrentExecutions;
        private int running;

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            this.allowConcurrentExecutions = allowConcurrentExecutions;
        }

        public bool IsRunning => running > 0;

        protected bool CanRun(bool canExecute) => canExecute && (allowConcurrentExecutions || !IsRunning);

        protected async Task Run(Func<Task> action)
        {
            Interlocked.Increment(ref running);
            RaiseCanExecuteChanged();
            try
            {
                await action();
            }
            finally
            {
                Interlocked.Decrement(ref running);
                RaiseCanExecuteChanged();
            }
        }
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> execute;
        private readonly Func<bool> canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false) : base(allowConcurrentExecutions)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute() => CanRun(canExecute?.Invoke() ?? true);
        public bool CanExecute(object parameter) => CanExecute();

        public Task ExecuteAsync(object parameter = null) => CanExecute() ? Run(execute) : Task.CompletedTask;

        public void Execute() => _ = ExecuteAsync();
        public void Execute(object parameter) => Execute();
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, Task> execute;
        private readonly Func<T, bool> canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false) : base(allowConcurrentExecutions)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => CanRun(canExecute?.Invoke(parameter) ?? true);
        public bool CanExecute(object parameter) => CanExecute(Cast<T>(parameter));
        public bool CanExecute() => CanExecute(default(T));

        public Task ExecuteAsync(T parameter) => CanExecute(parameter) ? Run(() => execute(parameter)) : Task.CompletedTask;
        public Task ExecuteAsync(object parameter = null) => ExecuteAsync(Cast<T>(parameter));

        public void Execute(T parameter) => _ = ExecuteAsync(parameter);
        public void Execute(object parameter) => _ = ExecuteAsync(parameter);
        public void Execute() => Execute(null);
    }
}
