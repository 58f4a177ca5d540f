/*
 * Shows modal windows, message boxes and file dialogs owned by the window that contains a given
 * element. The owner window is found on first use and then cached. Message boxes are marshalled to
 * the element's dispatcher, so they can be requested from any thread.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Ixmebex.KnxPanel.Properties;
using Microsoft.Win32;

namespace Ixmebex.KnxPanel.ViewModel
{
    internal sealed class DialogService : IDialogService
    {
        private Window _owner;

        private readonly DependencyObject _dependencyObject;

        private readonly Dispatcher _dispatcher;


        public DialogService(DependencyObject owner)
        {
            _dependencyObject = owner;
            // With no element, the thread that constructs the service supplies the dispatcher.
            _dispatcher = owner != null ? owner.Dispatcher : Dispatcher.CurrentDispatcher;

        }


        public Window Owner
        {
            get
            {
                if (_owner == null)
                {
                    // Three fallbacks are tried in turn: Window.GetWindow, then a walk up the
                    // visual tree, then the application's main window. Whichever succeeds first is
                    // kept for all later dialogs.
                    _owner = Window.GetWindow(_dependencyObject);
                    if (_owner == null)
                    {
                        DependencyObject o = _dependencyObject;
                        while (o != null && !(o is Window))
                        {
                            o = VisualTreeHelper.GetParent(o);
                        }
                        _owner = o as Window;
                    }

                    if (_owner == null)
                        _owner = Application.Current.MainWindow;
                }

                return _owner;
            }
        }


        public bool? ShowDialog(ViewModelBase viewModel, Type dialogType)
        {
            // dialogType must be a Window with a public parameterless constructor; the view model
            // becomes its DataContext.
            var dialog = (Window)Activator.CreateInstance(dialogType);
            dialog.DataContext = viewModel;
            dialog.Owner = Owner;
            return dialog.ShowDialog();
        }



        public MessageBoxResult ShowMessageBox(string message, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            if (_dispatcher.CheckAccess())
            {
                return MessageBox.Show(Owner, message, Resources.Title, button, icon, defaultResult);
            }
            // Invoke blocks the calling thread until the user closes the box, then returns its
            // result.
            return _dispatcher.Invoke(() => MessageBox.Show(Owner, message, Resources.Title, button, icon, defaultResult));
        }


        public string ShowOpenFileDialog(string initialDirectory, string filter, string defaultExt)
        {
            var dialog = new OpenFileDialog
            {
                InitialDirectory = initialDirectory,
                Filter = filter,
                DefaultExt = defaultExt
            };

            var res = dialog.ShowDialog(Owner);
            // ShowDialog returns false or null on cancel, so the caller gets null rather than a
            // path.
            if (res == true)
            {
                return dialog.FileName;
            }
            return null;
        }


        public string ShowSaveFileDialog(string initialDirectory, string filter, string defaultName)
        {
            var dialog = new SaveFileDialog
            {
                Filter = filter,
                FileName = defaultName,
                InitialDirectory = initialDirectory
            };

            var res = dialog.ShowDialog(Owner);
            if (res == true)
            {
                return dialog.FileName;
            }
            return null;
        }

    }
}
