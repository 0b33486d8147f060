/*
 * Wraps a parameterless Action, with an optional Func<bool> guard, as an ICommand; the command
 * parameter is ignored by both members.
 */
using System;
using System.Windows.Input;

namespace OMSIPathExporter.ViewModels;

public class RelayCommand : ICommand
{
    private readonly Action _action;
    private readonly Func<bool>? _canExecute;

    public RelayCommand(Action action, Func<bool>? canExecute = null) {
        _action = action ?? throw new ArgumentNullException(nameof(action));
        _canExecute = canExecute;
    }

    /// <summary>
    /// With no guard given, the command can always execute.
    /// </summary>
    public bool CanExecute(object? parameter) => _canExecute is null || _canExecute();

    public void Execute(object? parameter) => _action();

    public event EventHandler? CanExecuteChanged;

    /// <summary>
    /// CanExecuteChanged is raised only here, so callers must call this whenever the guard's answer
    /// may have changed.
    /// </summary>
    public void RaiseCanExecuteChanged() {
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
