/*
 * Lets view models open dialogs without referencing windows: a modal dialog for a view model, a
 * message box, and file open or save pickers that return a path.
 */
using System;
using System.Windows;

namespace Ixmebex.KnxPanel.ViewModel
{
    public interface IDialogService
    {
        bool? ShowDialog(ViewModelBase viewModel, Type dialogType);
        MessageBoxResult ShowMessageBox(string message, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult);
        string ShowOpenFileDialog(string initialDirectory, string filter, string defaultExt);
        string ShowSaveFileDialog(string initialDirectory, string filter, string defaultName);
    }
}
