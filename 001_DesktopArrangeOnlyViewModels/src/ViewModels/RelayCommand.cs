/*
 * Adapters from delegates to WPF's ICommand, plus event arguments that carry the DesktopItem to
 * rename. CanExecuteChanged subscriptions go to CommandManager.RequerySuggested, so WPF re-polls
 * CanExecute on its own input and focus changes.
 */
using System;
using System.Windows.Input;
using DesktopArrangeOnly.Models;

namespace DesktopArrangeOnly.ViewModels;

public sealed class RelayCommand(Action execute, Func<bool>? canExecute = null) : ICommand
{
    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object? parameter) => canExecute?.Invoke() ?? true;

    public void Execute(object? parameter) => execute();
}

public sealed class RelayCommand<T>(Action<T> execute, Func<T, bool>? canExecute = null) : ICommand
{
    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    /// <summary>
    /// A parameter that is neither null nor a T gives false without calling the predicate.
    /// </summary>
    public bool CanExecute(object? parameter) => parameter is T or null && (canExecute?.Invoke((T)parameter!) ?? true);

    public void Execute(object? parameter)
    {
        // Execute checks CanExecute again, so a mismatched or refused parameter does nothing
        // instead of reaching the cast.
        if (CanExecute(parameter))
        {
            execute((T)parameter!);
        }
    }
}

public sealed class DesktopItemRenameRequestedEventArgs(DesktopItem item) : EventArgs
{
    public DesktopItem Item { get; } = item;
}
