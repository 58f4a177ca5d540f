/*
 * Drives the panel UI for a set of project devices, working on the first one. It exposes commands
 * to import, re-import and export ".etskiq" files and to copy a link. Import and export share one
 * flow: ask for a path through IDialogService, start an async operation with the base class's
 * CancellationToken and progress callback, and attach a continuation on the caller's
 * synchronization context. That continuation refreshes the enable state and logs and shows any
 * error; the task then goes to Run. Import remembers its path so UpdateFileCommand can read the
 * same file again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using System.IO;
using System.Windows;
using Knx.Ets.Sdk.Project;
using Ixmebex.KnxPanel.Model;
using Ixmebex.KnxPanel.Operation;
using Ixmebex.KnxPanel.Service;

namespace Ixmebex.KnxPanel.ViewModel
{
    public class IxmebexAppVm : AsyncViewModelBase
    {
        private const string FileExtension = ".etskiq";
        private const string LogoFileName = "CALRONOR_logo.png";

        private ETS_Objects _ets_objects;
        /// <summary>
        /// Set by every import, including a failed one, and read back by UpdateFile.
        /// </summary>
        string previous_path;

        private readonly Func<string> _getTitle;
        private readonly IEnumerable<DeviceWrapper> _devices;
        private readonly DeviceWrapper _device;
        private readonly Project _project;
        private readonly IServiceProvider _serviceProvider;

        private ICommand _importFileCommand;
        private ICommand _updateFileCommand;
        private ICommand _exportFileCommand;
        private ICommand _downloadCommand;

        public IxmebexAppVm(IServiceProvider serviceProvider, IEnumerable<Device> devices, Func<string> getTitle, Project project)
        {
            _getTitle = getTitle;
            _project = project;
            _serviceProvider = serviceProvider;
            // ToList wraps each device once, so Count, ElementAt and Dispose all see the same
            // wrapper objects.
            _devices = devices.Select(device => new DeviceWrapper(device, KnxPanelIxmebexApp.Logger)).ToList();
            // Moves the shared default view of the list to the first item, so controls bound to
            // that view start on the same device that _device holds.
            var collectionView = CollectionViewSource.GetDefaultView(_devices);
            collectionView.MoveCurrentToFirst();
            // Requires at least one device; an empty sequence makes ElementAt throw
            // ArgumentOutOfRangeException.
            _device = _devices.ElementAt(0);
        }

        public DeviceWrapper Device => _device;

        /// <summary>
        /// ICommand to import a *.etskiq file.
        /// </summary>
        public ICommand ImportFileCommand => _importFileCommand ?? (_importFileCommand = new RelayCommand<string>(SelectFile, _ => this.CanImport));

        /// <summary>
        /// Counts the wrapped list, not the selection, and is false while a background operation
        /// runs, since Run accepts only one at a time.
        /// </summary>
        public bool CanImport => _devices.Count() == 1 && !BackgroundOperationRunning;

        /// <summary>
        /// Prompt for a file path and run the operation to read it.
        /// </summary>
        private void SelectFile(string path)
        {
            // Creates the default folder first so the dialog can open in it.
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(IxmebexAppVm.DefaultPath)))
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(IxmebexAppVm.DefaultPath));

            // The command parameter is overwritten by the chosen path. The filter is the resource
            // text plus "|*.etskiq", and Substring(1) drops the dot to give the default extension
            // "etskiq".
            path = ServiceProvider.GetService<IDialogService>(_serviceProvider).ShowOpenFileDialog(
                                            IxmebexAppVm.DefaultPath,
                                            Properties.Resources.EtsKiqFileFilter + "|*" + FileExtension,
                                            FileExtension.Substring(1));
            // A null path means the dialog was cancelled.
            if (path == null) return;

            ImportFile(path);
        }

        private void ImportFile(string path)
        {
            previous_path = path;
            // This is set before the import runs, so re-import stays enabled even when this import
            // fails.
            ButtonUpdate_isEnabled = true;

            // Builds a fresh ETS_Objects for each import, so no state carries over from an earlier
            // file.
            _ets_objects = new ETS_Objects(_getTitle, _project, _device, _serviceProvider, previous_path, KnxPanelIxmebexApp.Logger, ManufacturerConstants.KnxManufacturerId);

            var importOperation = new ImportConfiguration(_ets_objects);
            // Must run before ImportAsync so the operation knows the extension it reads.
            importOperation.Initialize(FileExtension);

            var task = importOperation.ImportAsync(CancellationToken,
                                    (percent, text) => this.ReportProgress(percent, text));

            // Scheduled on the context captured when ImportFile runs, normally the UI thread, so
            // the dialog below may be shown directly.
            task.ContinueWith(t =>
                        {
                            Dispatcher.BeginInvoke(new Action(() => OnPropertyChanged(() => this.CanImport)));

                            // Exception is null both for success and for cancellation, so neither
                            // case shows a message.
                            if (t.Exception == null)
                                return;

                            KnxPanelIxmebexApp.Logger.ErrorFormat($"{t.Exception}");
                            var dialogService = ServiceProvider.GetService<IDialogService>(_serviceProvider);
                            if (dialogService != null)
                            {
                                // Flatten unwraps nested AggregateExceptions, giving one message
                                // line per underlying error.
                                dialogService.ShowMessageBox(string.Join(Environment.NewLine, t.Exception.Flatten().InnerExceptions.Select(b => b.Message)),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Exclamation,
                                    MessageBoxResult.OK);
                            }
                        },
                        TaskScheduler.FromCurrentSynchronizationContext());

            // Run is called after the continuation is attached, so a task that completes at once
            // is still handled.
            Run(task);
        }

        /// <summary>
        /// ICommand to update ETS to latest diff file.
        /// </summary>
        public ICommand UpdateFileCommand => _updateFileCommand ?? (_updateFileCommand = new RelayCommand(UpdateFile, () => this.CanImport));

        /// <summary>
        /// Re-reads the file at previous_path with the same flow as a normal import.
        /// </summary>
        private void UpdateFile()
        {
            ImportFile(previous_path);
        }
        bool _buttonUpdate_isEnabled = false;
        /// <summary>
        /// Backs the update button's enabled state. It is separate from UpdateFileCommand, whose
        /// can-execute check only uses CanImport.
        /// </summary>
        public bool ButtonUpdate_isEnabled
        {
            get { return _buttonUpdate_isEnabled; }
            set
            {
                _buttonUpdate_isEnabled = value;
                base.OnPropertyChanged("ButtonUpdate_isEnabled");
            }
        }


        /// <summary>
        /// ICommand to export a *.etskiq file.
        /// </summary>
        public ICommand ExportFileCommand => _exportFileCommand ?? (_exportFileCommand = new RelayCommand(ExportFile, () => this.CanExport));

        /// <summary>
        /// Uses the same rules as CanImport.
        /// </summary>
        public bool CanExport => _devices.Count() == 1 && !BackgroundOperationRunning;

        private void ExportFile()
        {
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(IxmebexAppVm.DefaultPath)))
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(IxmebexAppVm.DefaultPath));

            // prompt file path for *.etskiq file
            // file name ~ device address + no/individual address

            var filePath = ServiceProvider.GetService<IDialogService>(_serviceProvider).ShowSaveFileDialog(
                                                                  IxmebexAppVm.DefaultPath,
                                                                  Properties.Resources.EtsKiqFileFilter + "|*" + FileExtension,
                                                                  this.DefaultKnxPanelFileName);
            // A null or empty path means the dialog was cancelled.
            if (string.IsNullOrEmpty(filePath))
                return;

            // Covers a folder typed into the dialog that does not exist yet.
            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            // start export operation
            var exportOperation = new ExportConfiguration(KnxPanelIxmebexApp.Logger, ManufacturerConstants.KnxManufacturerId, FileExtension);
            // Reads from the project and the first device and writes to filePath, reporting
            // progress the same way as the import.
            var task = exportOperation.ExportAsync(_project, _device, filePath, CancellationToken,
                                    (percent, text) => this.ReportProgress(percent, text));

            task.ContinueWith(t =>
                        {
                            // Only the CanImport notification is raised when the operation ends.
                            Dispatcher.BeginInvoke(new Action(() => OnPropertyChanged(() => this.CanImport)));

                            if (t.Exception == null)
                                return;

                            KnxPanelIxmebexApp.Logger.ErrorFormat($"{t.Exception}");
                            var dialogService = ServiceProvider.GetService<IDialogService>(_serviceProvider);
                            if (dialogService != null)
                            {
                                dialogService.ShowMessageBox(string.Join(Environment.NewLine, t.Exception.Flatten().InnerExceptions.Select(b => b.Message)),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Exclamation,
                                    MessageBoxResult.OK);
                            }
                        },
                        TaskScheduler.FromCurrentSynchronizationContext());

            Run(task);
        }

        /// <summary>
        /// ICommand to copy the download link of the plugin to the clipboard.
        /// </summary>
        public ICommand LinkDownload => _downloadCommand ?? (_downloadCommand = new RelayCommand(Download));
        /// <summary>
        /// Virtual, so a derived view model can change what the link command does.
        /// </summary>
        protected virtual void Download()
        {
            System.Windows.Clipboard.SetText(Properties.Resources.LinkForDownload);
        }

        /// <summary>
        /// Return a default folder for the export|import file.
        /// </summary>
        public static string DefaultPath => System.IO.Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                            "CALRONOR\\kiq\\");


        /// <summary>
        /// With IndividualAddressString "X" the name is "knxpanel_X.etskiq". With no address, the
        /// null in the concatenation adds nothing, giving "knxpanel.etskiq".
        /// </summary>
        public string DefaultKnxPanelFileName => "knxpanel" + (_device.IndividualAddress != null ? ("_" + _device.IndividualAddressString) : null) + FileExtension;

        /// <summary>
        /// Disposes the device wrappers before the base class releases its own resources.
        /// </summary>
        public override void Dispose()
        {
            foreach (var device in _devices)
            {
                device.Dispose();
            }

            base.Dispose();
        }

        /// <summary>
        /// Resolved from the service provider on every access.
        /// </summary>
        public ICommonResources Resources => ServiceProvider.GetService<ICommonResources>(_serviceProvider);

        public string CompanyImageLogo
        {
            get
            {
                // LogoFileName is a non-empty constant, so this always returns "Resources/"
                // followed by that file name.
                if (!string.IsNullOrEmpty(LogoFileName))
                    return $"Resources/{LogoFileName}";
                else
                    return null;
            }
        }

        public bool QRCodeDefined
        {
            get
            {
                // Depends only on the logo constant, so it is always true.
                if (string.IsNullOrEmpty(LogoFileName))
                    return false;
                else
                    return true;
            }
        }
    }
}
