/*
 * Imports a configuration file into the selected device, reversing the export layout. The caller
 * builds the class from an ETS_Objects bundle and calls Initialize, which checks the extension and
 * splits the file into byte parts. It then starts the task returned by ImportAsync. Import
 * validates the version, the extension and manufacturer, the device record and the function texts,
 * then decodes the object items. CheckImportDifference compares them with the device's active
 * objects and asks for confirmation, and Import then writes function texts, version, object
 * parameters and blobs inside one undo marker. The parts list and the difference map are fields
 * shared between these steps.
 */
using Ixmebex.KnxPanel.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Ixmebex.KnxPanel.Properties;
using Ixmebex.KnxPanel.Service;

using Ixmebex.KnxPanel.View;
using Ixmebex.KnxPanel.ViewModel;
using Knx.Ets.Common.Types.Enumerations;
using Knx.Ets.Sdk;
using Knx.Ets.Sdk.Project;


namespace Ixmebex.KnxPanel.Operation
{
    internal class ImportConfiguration
    {
        string _path;
        ushort _knxManufacturerId;

        Project _project;
        DeviceWrapper _device;

        IServiceProvider _serviceProvider;
        Logger _logger;

        /// <summary>
        /// Filled by Initialize. Import indexes it directly, so Initialize must run first.
        /// </summary>
        List<byte[]> _byteArraysInImportFile;
        Dictionary<uint, ObjectItem> _newObjectItems;
        /// <summary>
        /// Built by CheckImportDifference and handed to UpdateCommunicationObjects once the changes
        /// are confirmed.
        /// </summary>
        Dictionary<uint, ETS_Diff_Object> diff_New_ActiveComObjects;

        /// <summary>
        /// Index returned by CheckFunctionTextInfo. It selects the part stored as FunctionTexts.
        /// </summary>
        int _index_functionTextbyteArraysInImportFile;


        public ImportConfiguration(ETS_Objects _ets_objects)
        {
            _project = _ets_objects.project;
            _device = _ets_objects.device;
            _serviceProvider = _ets_objects.serviceProvider;
            _path = _ets_objects.path;
            _knxManufacturerId = _ets_objects.knxManufacturerId;
            _logger = _ets_objects.logger;
        }

        public void Initialize(string fileExtension)
        {
            var extension = Path.GetExtension(_path);

            // Path.GetExtension includes the dot, so fileExtension must be passed with its dot,
            // such as ".ext". The comparison ignores case, and a path without an extension is
            // rejected.
            if (string.IsNullOrEmpty(extension) || !extension.Equals(fileExtension, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception(Resources.ErrorMessage_InvalidFormat + ": " + extension);
            }

            _byteArraysInImportFile = Vision_FkpFile.GetImportFileParts(_path).ToList();
        }

        /// <summary>
        /// Returns true when nothing differs or the dialog is confirmed, and false otherwise. Only
        /// objects active on the device now are examined, so numbers that appear only in the import
        /// produce no row.
        /// </summary>
        public bool CheckImportDifference(Dictionary<uint, ComObjectInfo> newComObjectsToRelease)
        {
            bool confirmed = false;

            diff_New_ActiveComObjects = new Dictionary<uint, ETS_Diff_Object>();

            Dictionary<uint, ComObjectInfo> old_ActiveComObjects = _device.GetActiveComObjects();

            foreach (KeyValuePair<uint, ComObjectInfo> active_com_objects in old_ActiveComObjects)
            {
                ComObjectInfo old_comObject = active_com_objects.Value;

                // new_comObject stays null when the import has no object with this number, which
                // selects the Deleted branch below.
                newComObjectsToRelease.TryGetValue(active_com_objects.Key, out ComObjectInfo new_comObject);

                if (new_comObject != null)
                {
                    // Type text is the DPT, a dot and the subtype padded to three digits. DPT 1
                    // with subtype 1 gives "1.001", and a missing subtype gives "1.000".
                    string old_dpst = old_comObject.DptNumber.ToString() + "." + string.Format("{0:000}", old_comObject.DpstNumber.HasValue ? old_comObject.DpstNumber : 0);
                    string new_dpst = new_comObject.DptNumber.ToString() + "." + string.Format("{0:000}", new_comObject.DpstNumber.HasValue ? new_comObject.DpstNumber : 0);
                    ETS_Diff_Object _diffObject = new ETS_Diff_Object(active_com_objects.Key,
                                                                      old_comObject.Name,
                                                                      old_dpst,
                                                                      new_comObject.Name,
                                                                      new_dpst,
                                                                      old_comObject.DpAddress,
                                                                      true,
                                                                      false);

                    // When the main type is the same, a name change records NameChanged. A subtype
                    // change overrides it with DPTmismatch when the new subtype is set and the old
                    // one is not 0; a null old subtype also passes that test. Rows whose text
                    // stays empty are not added.
                    if (old_comObject.Name != new_comObject.Name || old_comObject.DpstNumber != new_comObject.DpstNumber)
                    {
                        if (old_comObject.DptNumber == new_comObject.DptNumber)
                        {
                            if (old_comObject.Name != new_comObject.Name)
                            {
                                _diffObject.type_of_Change = Resources.NameChanged;
                            }
                            if (old_comObject.DpstNumber != new_comObject.DpstNumber && (old_comObject.DpstNumber != 0 && new_comObject.DpstNumber.HasValue))
                                _diffObject.type_of_Change = Resources.DPTmismatch;

                            if (_diffObject.type_of_Change.Length > 0) diff_New_ActiveComObjects.Add(active_com_objects.Key, _diffObject);
                        }
                    }

                    // A different main type switches the flags to enable false, unlink true and
                    // adds the row with DPTmismatchUnlinked. The block above only adds rows when
                    // the main types match, so each key is added once.
                    if (old_comObject.DptNumber != new_comObject.DptNumber)
                    {
                        _diffObject.flag_EnableUnlinkDP = false;
                        _diffObject.flag_UnlinkDP = true;
                        _diffObject.type_of_Change = Resources.DPTmismatchUnlinked;

                        diff_New_ActiveComObjects.Add(active_com_objects.Key, _diffObject);
                    }
                }
                else
                {
                    // An object missing from the import is marked Deleted, with the same enable
                    // false, unlink true flags.
                    string old_dpst = old_comObject.DptNumber.ToString() + "." + string.Format("{0:000}", old_comObject.DpstNumber.HasValue ? old_comObject.DpstNumber : 0);

                    var _diffObject = new ETS_Diff_Object(active_com_objects.Key,
                                                          old_comObject.Name,
                                                          old_dpst,
                                                          null,
                                                          null,
                                                          null,
                                                          true,
                                                          true);
                    _diffObject.flag_EnableUnlinkDP = false;
                    _diffObject.flag_UnlinkDP = true;
                    _diffObject.type_of_Change = Resources.Deleted;
                    diff_New_ActiveComObjects.Add(active_com_objects.Key, _diffObject);
                }
            }

            // If no dialog service is registered, confirmed stays false, so any difference
            // cancels the import.
            if (diff_New_ActiveComObjects.Count() > 0)
            {
                var service = ServiceProvider.GetService<IDialogService>(_serviceProvider);
                if (service != null)
                {
                    // Import runs inside a Task, so the modal dialog is created and shown on the
                    // application's UI thread through its Dispatcher. Invoke blocks until the
                    // dialog closes, and then confirmed holds its result.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var Dialog = new DifferenceOverviewDialog(diff_New_ActiveComObjects); 
                        confirmed = (bool)Dialog.ShowDialog();
                    });
                }
                if (confirmed == false)
                    return false;
            }

            return true;
        }

        public Task ImportAsync(CancellationToken cancel,  Action<int, string> progress, Action<List<string>> onImportError = null)
        {
            // The returned task is not started, so the caller must call Start. Exceptions thrown
            // by Import surface through the task.
            return new Task(() => Import(cancel, progress), cancel);
        }

        private void Import(CancellationToken cancel, Action<int, string> progress)
        {
            Vision_Version vision_Version = new Vision_Version();
            Vision_Version vision_file_Version = new Vision_Version();
            Vision_ExtensionInfo extension_Info = new Vision_ExtensionInfo();
            Vision_DeviceInfo additionalDeviceInfo = new Vision_DeviceInfo();

            Vision_ObjectItems importedComObjects = new Vision_ObjectItems();
            Vision_FunctionTextInfo text_file_info = new Vision_FunctionTextInfo();

            // Compatibility check of Version-info
            try
            {
                // Each of the four checks catches a failure, shows its message in a message box
                // when a dialog service is present, and ends the import before anything is
                // written. The resource text is used only if the message is null. The version
                // returned here is later packed into P-1_R-1.
                vision_Version = vision_file_Version.CheckVersion(_byteArraysInImportFile, _logger);
            }
            catch (Exception e)
            {
                var service = ServiceProvider.GetService<IDialogService>(_serviceProvider);
                if (service != null)
                {
                    service.ShowMessageBox(e.Message ?? Resources.ErrorMessage_InvalidVisionVersion, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                }
                return;
            }

            // Format and Manufacturer check of Extensionsinfos
            try
            {
                extension_Info.CheckFileExtensionAndManufacturer(_byteArraysInImportFile, _path, _knxManufacturerId, _logger);
            }
            catch (Exception e)
            {
                var service = ServiceProvider.GetService<IDialogService>(_serviceProvider);
                if (service != null)
                {
                    service.ShowMessageBox(e.Message ?? Resources.ErrorMessage_InvalidFormat, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                }
                return;
            }

            // Format and well-know of additional DeviceInfo
            try
            {
                additionalDeviceInfo.CheckAdditionalDeviceInfo(_byteArraysInImportFile, _logger);
            }
            catch (Exception e)
            {
                var service = ServiceProvider.GetService<IDialogService>(_serviceProvider);
                if (service != null)
                {
                    service.ShowMessageBox(e.Message ?? Resources.ErrorMessage_InvalidFormat, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                }
                return;
            }

            // Format and well-know of functionTexts
            try
            {
                // Passes the project's product language as a two-letter code. The returned index
                // selects the part written to FunctionTexts later.
                _index_functionTextbyteArraysInImportFile = text_file_info.CheckFunctionTextInfo(_byteArraysInImportFile, _project.Root.ProductLanguage.TwoLetterISOLanguageName, _logger);
            }
            catch (Exception e)
            {
                var service = ServiceProvider.GetService<IDialogService>(_serviceProvider);
                if (service != null)
                {
                    service.ShowMessageBox(e.Message ?? Resources.ErrorMessage_InvalidFormat, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                }
                return;
            }

            // Receives text_file_info, the same object that CheckFunctionTextInfo was just called
            // on.
            _newObjectItems = importedComObjects.DecodeObjectItems(_byteArraysInImportFile, text_file_info, _logger);

            Dictionary<uint, ComObjectInfo> newComObjectsToRelease = ComObjectsToRelease.Retrieve(_newObjectItems, _project.Root.ProductLanguage.TwoLetterISOLanguageName, _logger, cancel, progress);


            // Returning here leaves the device untouched, because no value has been written yet.
            bool b_CheckImportDifference = CheckImportDifference(newComObjectsToRelease);

            if (b_CheckImportDifference == false)
                return;

            Dictionary<string, uint> dptNameToLengthDictionary = _device.GetDictionaryDPTypeIdToLengthInBits();
            Dictionary<string, uint> parameterIdToValue = ComObjectsToRelease.GetParameterIdToValue(newComObjectsToRelease, dptNameToLengthDictionary);

            //File-access - Start
            Utils.CheckETSFileAccess(_project, _logger);
            //File-access - End

            //An undo-container is started.
            using (var undoMarker = _project.UndoManager.OpenMarker("Import"))
            {
                try
                {
                    CompletionStatus? currentCompletionStatus = null;
                    // An incomplete device is marked Complete while values are written, and its
                    // old status is restored only after the whole write succeeds.
                    if (_device.CompletionStatus == CompletionStatus.ApplicationIncomplete
                        || _device.CompletionStatus == CompletionStatus.ParameterIncomplete)
                    {
                        currentCompletionStatus = _device.CompletionStatus;
                        _device.CompletionStatus = CompletionStatus.Complete;
                    }
                    // A cancel here throws inside the try, so the catch below logs it, discards
                    // the marker and rethrows.
                    cancel.ThrowIfCancellationRequested();

                    _device.SetBinaryData("FunctionTexts", _byteArraysInImportFile[_index_functionTextbyteArraysInImportFile]);

                    // P-1_R-1 holds the imported file's version packed into one number.
                    var parameterIdToVersion = new Dictionary<string, uint> { { "P-1_R-1", vision_file_Version.Convert2UShort(vision_Version) } };
                    _device.SetParameterValues(parameterIdToVersion);


                    Dictionary<string, uint> parameterIdToValueSet = new Dictionary<string, uint>();
                    // Flush all ObjectVisibility-parameters, TxFlag of all ComObjects is not changed 
                    progress?.Invoke(0, Resources.ProgressText_UpdateDevice);

                    int i = 0;
                    foreach (var comObject_Nr in _device.GetActiveComObjectNumbers())
                    {
                        progress?.Invoke(80 * i / _device.GetActiveComObjectNumbers().Count(), Resources.ProgressText_UpdateDevice);
                        // Active objects that are absent from the import get both parameters
                        // zeroed before the new values are written. For example, object 5 sets
                        // P-24_R-24 and P-25_R-25 to 0.
                        if (!(newComObjectsToRelease.ContainsKey(comObject_Nr)))
                        {
                            parameterIdToValueSet.Add(string.Format("P-{0}_R-{0}", 2 * comObject_Nr + 14), 0);
                            parameterIdToValueSet.Add(string.Format("P-{0}_R-{0}", 2 * comObject_Nr + 15), 0);
                            i++;
                        }
                    }

                    // Skipped when no object was dropped, so no empty update is sent.
                    if (parameterIdToValueSet.Any()) _device.SetParameterValues(parameterIdToValueSet);

                    progress?.Invoke(80, Resources.ProgressText_UpdateDevice);
                    _device.SetParameterValues(parameterIdToValue);

                    // Parts 1 to 3 hold the blobs the export wrote in that order, and an empty
                    // part leaves the device's current blob in place. The list must hold at least
                    // four parts, or indexing throws.
                    if (_byteArraysInImportFile[1].Length != 0)
                    {
                        _device.SetParameterBlobValue("P-2_R-2", _byteArraysInImportFile[1]);
                    }
                    if (_byteArraysInImportFile[2].Length != 0)
                    {
                        _device.SetParameterBlobValue("P-3_R-3", _byteArraysInImportFile[2]);
                    }
                    if (_byteArraysInImportFile[3].Length != 0)
                    {
                        _device.SetParameterBlobValue("P-4_R-4", _byteArraysInImportFile[3]);
                    }

                    // Receives the difference map built by CheckImportDifference along with the
                    // new objects.
                    _device.UpdateCommunicationObjects(newComObjectsToRelease, diff_New_ActiveComObjects);
                    progress?.Invoke(100, Resources.ProgressText_UpdateDevice);

                    if (currentCompletionStatus != null)
                    {
                        _device.CompletionStatus = (CompletionStatus)currentCompletionStatus;
                    }

                    undoMarker?.Commit();
                }
                catch (Exception e)
                {
                    // Any failure after the marker opens is logged, discards the marker and is
                    // rethrown. The completion status is restored only on the success path.
                    _logger.ErrorFormat("Error setting values for parameter {0}: {1}", _device.DisplayName, e);
                    undoMarker?.Discard();
                    throw;
                }
            }

        }
    }
}
