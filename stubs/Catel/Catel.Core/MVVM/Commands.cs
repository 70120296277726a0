// Stands in for Catel (Catel.MVVM commands, CommandContainerBase, ICommandManager, Catel.Windows.Input.InputGesture):
// commands with CanExecute, named application commands that containers serve, and their key gestures.
namespace Catel.Windows.Input
{
    using System;

    /// <summary>
    /// A key with modifiers. Key and modifiers are WPF's Key and ModifierKeys values, kept as <see cref="Enum"/> so
    /// that this type needs no WPF.
    /// </summary>
    public class InputGesture
    {
        public InputGesture(Enum key, Enum modifiers = null)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public Enum Key { get; }
        public Enum Modifiers { get; }

        public int KeyValue => Convert.ToInt32(Key);
        public int ModifiersValue => Modifiers is null ? 0 : Convert.ToInt32(Modifiers);

        public bool Matches(int key, int modifiers) => KeyValue == key && ModifiersValue == modifiers;

        public override string ToString()
        {
            var modifiers = Modifiers is null || ModifiersValue == 0 ? string.Empty : Modifiers.ToString().Replace(", ", "+").Replace("Control", "Ctrl") + "+";
            return modifiers + Key;
        }
    }
}

namespace Catel.MVVM
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Catel.IoC;
    using Catel.Windows.Input;

    public interface ICatelCommand : ICommand
    {
        object Tag { get; }
        bool CanExecute();
        void Execute();
        void RaiseCanExecuteChanged();
    }

    public abstract class CommandBase : ICatelCommand
    {
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        protected CommandBase(object tag) => Tag = tag;

        public event EventHandler CanExecuteChanged;

        public object Tag { get; }

        public bool CanExecute() => CanExecute(null);

        public void Execute() => Execute(null);

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);

        /// <summary>
        /// Raised on the thread (synchronization context) that created the command, as bound controls expect.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (_synchronizationContext is null || _synchronizationContext == SynchronizationContext.Current)
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                _synchronizationContext.Post(_ => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
            }
        }

        protected static T Convert<T>(object parameter)
        {
            if (parameter is T typed)
            {
                return typed;
            }

            if (parameter is null)
            {
                return default;
            }

            return (T)System.Convert.ChangeType(parameter, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class Command<TParameter> : CommandBase
    {
        private readonly Action<TParameter> _execute;
        private readonly Func<TParameter, bool> _canExecute;

        public Command(Action<TParameter> execute, Func<TParameter, bool> canExecute = null, object tag = null)
            : base(tag)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public override bool CanExecute(object parameter) => _canExecute?.Invoke(Convert<TParameter>(parameter)) ?? true;

        public override void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute(Convert<TParameter>(parameter));
            }
        }
    }

    public class Command : Command<object>
    {
        public Command(Action execute, Func<bool> canExecute = null, object tag = null)
            : base(_ => execute(), canExecute is null ? null : new Func<object, bool>(_ => canExecute()), tag)
        {
        }
    }

    public class TaskCommand<TParameter> : CommandBase
    {
        private readonly Func<TParameter, CancellationToken, Task> _execute;
        private readonly Func<TParameter, bool> _canExecute;
        private CancellationTokenSource _cancellationTokenSource;

        public TaskCommand(Func<TParameter, Task> execute, Func<TParameter, bool> canExecute = null, object tag = null)
            : this((parameter, token) => execute(parameter), canExecute, tag)
        {
        }

        public TaskCommand(Func<TParameter, CancellationToken, Task> execute, Func<TParameter, bool> canExecute = null, object tag = null)
            : base(tag)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool IsExecuting { get; private set; }

        public Task Task { get; private set; } = Task.CompletedTask;

        public override bool CanExecute(object parameter) => !IsExecuting && (_canExecute?.Invoke(Convert<TParameter>(parameter)) ?? true);

        /// <summary>
        /// Starts the task; a failure is rethrown on the caller's synchronization context, as an async handler's would be.
        /// </summary>
        public override async void Execute(object parameter) => await ExecuteAsync(parameter);

        public async Task ExecuteAsync(object parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }

            IsExecuting = true;
            _cancellationTokenSource = new CancellationTokenSource();
            RaiseCanExecuteChanged();
            try
            {
                Task = _execute(Convert<TParameter>(parameter), _cancellationTokenSource.Token);
                await Task;
            }
            finally
            {
                IsExecuting = false;
                RaiseCanExecuteChanged();
            }
        }

        public void Cancel() => _cancellationTokenSource?.Cancel();
    }

    public class TaskCommand : TaskCommand<object>
    {
        public TaskCommand(Func<Task> execute, Func<bool> canExecute = null, object tag = null)
            : base(_ => execute(), canExecute is null ? null : new Func<object, bool>(_ => canExecute()), tag)
        {
        }

        public TaskCommand(Func<CancellationToken, Task> execute, Func<bool> canExecute = null, object tag = null)
            : base((_, token) => execute(token), canExecute is null ? null : new Func<object, bool>(_ => canExecute()), tag)
        {
        }
    }

    /// <summary>
    /// The command behind an application command name: it runs the commands registered under that name.
    /// </summary>
    public class CompositeCommand : CommandBase
    {
        private readonly List<ICommand> _commands = new List<ICommand>();

        public CompositeCommand()
            : base(null)
        {
        }

        public void RegisterCommand(ICommand command)
        {
            lock (_commands)
            {
                _commands.Add(command);
            }

            command.CanExecuteChanged += (sender, e) => RaiseCanExecuteChanged();
            RaiseCanExecuteChanged();
        }

        public void UnregisterCommand(ICommand command)
        {
            lock (_commands)
            {
                _commands.Remove(command);
            }

            RaiseCanExecuteChanged();
        }

        public IEnumerable<ICommand> GetCommands()
        {
            lock (_commands)
            {
                return _commands.ToList();
            }
        }

        public override bool CanExecute(object parameter)
        {
            var commands = GetCommands().ToList();
            return commands.Count > 0 && commands.All(c => c.CanExecute(parameter));
        }

        public override void Execute(object parameter)
        {
            foreach (var command in GetCommands().Where(c => c.CanExecute(parameter)))
            {
                command.Execute(parameter);
            }
        }
    }

    public interface ICommandManager
    {
        void CreateCommand(string commandName, InputGesture inputGesture = null, ICommand compositeCommand = null, bool throwExceptionWhenCommandIsAlreadyCreated = true);
        bool IsCommandCreated(string commandName);
        IEnumerable<string> GetCommands();
        ICommand GetCommand(string commandName);
        InputGesture GetInputGesture(string commandName);
        void UpdateInputGesture(string commandName, InputGesture inputGesture = null);
        void RegisterCommand(string commandName, ICommand command);
        void UnregisterCommand(string commandName, ICommand command);
        void ExecuteCommand(string commandName);
        void InvalidateCommands();
    }

    public class CommandManager : ICommandManager
    {
        private readonly Dictionary<string, (CompositeCommand Command, InputGesture Gesture)> _commands = new Dictionary<string, (CompositeCommand, InputGesture)>();

        public void CreateCommand(string commandName, InputGesture inputGesture = null, ICommand compositeCommand = null, bool throwExceptionWhenCommandIsAlreadyCreated = true)
        {
            lock (_commands)
            {
                if (_commands.ContainsKey(commandName))
                {
                    if (throwExceptionWhenCommandIsAlreadyCreated)
                    {
                        throw new InvalidOperationException($"Command '{commandName}' is already created");
                    }

                    return;
                }

                _commands[commandName] = (compositeCommand as CompositeCommand ?? new CompositeCommand(), inputGesture);
            }
        }

        public bool IsCommandCreated(string commandName)
        {
            lock (_commands)
            {
                return _commands.ContainsKey(commandName);
            }
        }

        public IEnumerable<string> GetCommands()
        {
            lock (_commands)
            {
                return _commands.Keys.ToList();
            }
        }

        public ICommand GetCommand(string commandName)
        {
            lock (_commands)
            {
                return _commands.TryGetValue(commandName, out var entry) ? entry.Command : null;
            }
        }

        public InputGesture GetInputGesture(string commandName)
        {
            lock (_commands)
            {
                return _commands.TryGetValue(commandName, out var entry) ? entry.Gesture : null;
            }
        }

        public void UpdateInputGesture(string commandName, InputGesture inputGesture = null)
        {
            lock (_commands)
            {
                _commands[commandName] = (Get(commandName), inputGesture);
            }
        }

        public void RegisterCommand(string commandName, ICommand command) => Get(commandName).RegisterCommand(command);

        public void UnregisterCommand(string commandName, ICommand command) => Get(commandName).UnregisterCommand(command);

        public void ExecuteCommand(string commandName) => Get(commandName).Execute(null);

        public void InvalidateCommands()
        {
            foreach (var name in GetCommands())
            {
                var composite = Get(name);
                foreach (var command in composite.GetCommands().OfType<ICatelCommand>())
                {
                    command.RaiseCanExecuteChanged();
                }

                composite.RaiseCanExecuteChanged();
            }
        }

        private CompositeCommand Get(string commandName)
        {
            lock (_commands)
            {
                return _commands.TryGetValue(commandName, out var entry) ? entry.Command : throw new InvalidOperationException($"Command '{commandName}' is not created");
            }
        }
    }

    public static class CommandManagerExtensions
    {
        /// <summary>
        /// Creates the command named by the constant <paramref name="commandNameFieldName"/> of <paramref name="containerType"/>,
        /// with the gesture of its static field &lt;name&gt;InputGesture, then creates and keeps the command container that serves
        /// it: the class named after the command without dots plus "CommandContainer" ("Application.Exit": ApplicationExitCommandContainer).
        /// </summary>
        public static void CreateCommandWithGesture(this ICommandManager commandManager, Type containerType, string commandNameFieldName)
        {
            const BindingFlags Flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            var commandName = (string)containerType.GetField(commandNameFieldName, Flags)?.GetValue(null)
                ?? throw new InvalidOperationException($"'{containerType.FullName}' has no command name field '{commandNameFieldName}'");
            var gestureName = commandNameFieldName + "InputGesture";
            var gesture = (containerType.GetField(gestureName, Flags)?.GetValue(null) ?? containerType.GetProperty(gestureName, Flags)?.GetValue(null)) as InputGesture;
            if (commandManager.IsCommandCreated(commandName))
            {
                return;
            }

            commandManager.CreateCommand(commandName, gesture);

            var commandContainerName = commandName.Replace(".", string.Empty) + "CommandContainer";
            var commandContainerType = containerType.Assembly.GetTypes().FirstOrDefault(t => t.Name == commandContainerName && !t.IsAbstract);
            if (commandContainerType != null)
            {
                var serviceLocator = ServiceLocator.Default;
                var commandContainer = serviceLocator.ResolveType<ITypeFactory>().CreateInstance(commandContainerType);
                serviceLocator.RegisterInstance(commandContainerType, commandContainer);
            }
        }
    }

    public interface ICommandContainer
    {
        string CommandName { get; }
    }

    public abstract class CommandContainerBase<TParameter> : ICommandContainer
    {
        private readonly ICommandManager _commandManager;

        protected CommandContainerBase(string commandName, ICommandManager commandManager)
        {
            CommandName = commandName;
            _commandManager = commandManager;
            Command = new TaskCommand<TParameter>(ExecuteAsync, CanExecute, commandName);
            commandManager.RegisterCommand(commandName, Command);
        }

        public string CommandName { get; }

        public ICatelCommand Command { get; }

        protected virtual bool CanExecute(TParameter parameter) => true;

        protected virtual void Execute(TParameter parameter)
        {
        }

        protected virtual Task ExecuteAsync(TParameter parameter)
        {
            Execute(parameter);
            return Task.CompletedTask;
        }

        protected void InvalidateCommand() => Command.RaiseCanExecuteChanged();
    }

    public abstract class CommandContainerBase : CommandContainerBase<object>
    {
        protected CommandContainerBase(string commandName, ICommandManager commandManager)
            : base(commandName, commandManager)
        {
        }
    }
}
