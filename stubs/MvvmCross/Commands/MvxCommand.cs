// Stand-in for MvvmCross's commands: ICommand wrappers whose Execute runs the delegate.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void Execute();
        bool CanExecute();
    }

    public interface IMvxCommand<T> : IMvxCommand
    {
        void Execute(T parameter);
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    public interface IMvxAsyncCommand<T> : IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
    }

    public abstract class MvxCommandBase
    {
        private readonly Func<object, bool> _canExecute;

        protected MvxCommandBase(Func<object, bool> canExecute)
        {
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute()
        {
            return CanExecute(null);
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Execute()
        {
            Execute(null);
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                Run(parameter);
            }
        }

        protected abstract void Run(object parameter);

        protected static async void RunAndLog(Func<Task> run)
        {
            try
            {
                await run();
            }
            catch (Exception e)
            {
                Console.WriteLine("[Error] MvxAsyncCommand: " + e.GetType().Name + ": " + e.Message);
            }
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action _execute;

        public MvxCommand(Action execute, Func<bool> canExecute = null) : base(canExecute == null ? null : _ => canExecute())
        {
            _execute = execute;
        }

        protected override void Run(object parameter)
        {
            _execute();
        }
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> _execute;

        /// <summary>
        /// Takes no canExecute, so CanExecute is true for every parameter, whereas MvvmCross's
        /// MvxCommand&lt;T&gt; also accepts a Func&lt;T, bool&gt; canExecute.
        /// </summary>
        public MvxCommand(Action<T> execute) : base(null)
        {
            _execute = execute;
        }

        public void Execute(T parameter)
        {
            _execute(parameter);
        }

        protected override void Run(object parameter)
        {
            _execute(parameter == null ? default(T) : (T)parameter);
        }
    }

    /// <summary>
    /// No running execution is tracked, so Execute during a pending run starts another one and
    /// nothing can be cancelled. By default, MvvmCross's async commands report CanExecute false
    /// while running and offer Cancel.
    /// </summary>
    public class MvxAsyncCommand : MvxCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> _execute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null) : base(canExecute == null ? null : _ => canExecute())
        {
            _execute = execute;
        }

        public async Task ExecuteAsync(object parameter = null)
        {
            if (CanExecute(parameter))
            {
                await _execute();
            }
        }

        protected override void Run(object parameter)
        {
            RunAndLog(_execute);
        }
    }

    public class MvxAsyncCommand<T> : MvxCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;

        public MvxAsyncCommand(Func<T, Task> execute) : base(null)
        {
            _execute = execute;
        }

        public void Execute(T parameter)
        {
            Run(parameter);
        }

        public Task ExecuteAsync(T parameter)
        {
            return _execute(parameter);
        }

        protected override void Run(object parameter)
        {
            RunAndLog(() => _execute(parameter == null ? default(T) : (T)parameter));
        }
    }
}
