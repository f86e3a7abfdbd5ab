// Stand-in for Prism 4's commands (Microsoft.Practices.Prism.Commands): DelegateCommand and
// CompositeCommand, written from how the program calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>An ICommand that runs a delegate, enabled while its can-execute delegate allows.</summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(T parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(T parameter) => _execute(parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter == null ? default : (T)parameter);

        void ICommand.Execute(object parameter) => Execute(parameter == null ? default : (T)parameter);
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
            : base(o => execute(), canExecute == null ? null : o => canExecute())
        {
        }
    }

    /// <summary>
    /// Forwards to every registered command: executable when all of them are, and raising its own
    /// change when one of theirs changes.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _commands = new List<ICommand>();

        public event EventHandler CanExecuteChanged;

        public void RegisterCommand(ICommand command)
        {
            if (command == this) throw new ArgumentException("A composite command cannot hold itself.");
            _commands.Add(command);
            command.CanExecuteChanged += (s, e) => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter) => _commands.Count > 0 && _commands.All(c => c.CanExecute(parameter));

        public void Execute(object parameter)
        {
            foreach (var command in _commands.ToList()) command.Execute(parameter);
        }
    }
}
