/*
 * Wraps an ETS SDK device so a WPF panel can bind to it and bulk-import or export its settings.
 * The constructor subscribes to the device and to the communication-object view. Whenever the
 * current object in that view changes, the DatapointTypes list is rebuilt from master data.
 * Dispose removes these subscriptions and disposes the last built list. GetActiveComObjects
 * exports objects as ComObjectInfo records whose flag string uses the letters C, T, U, R, W and I.
 * UpdateCommunicationObjects reads those same letters back. The parameter methods locate refs
 * either by the key from Utils.GetParameterRefUniquePart or by an Id suffix.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Ixmebex.KnxPanel.ViewModel;
using Knx.Ets.Common.Types.Enumerations;
using Knx.Ets.Sdk;
using Knx.Ets.Sdk.MasterData;
using Knx.Ets.Sdk.Project;
using Knx.Ets.Sdk.Product;
using CompletionStatus = Knx.Ets.Common.Types.Enumerations.CompletionStatus;
using Ixmebex.KnxPanel.Model.Vision_Object;

// ReSharper disable InconsistentNaming
namespace Ixmebex.KnxPanel.Model
{
    /// <summary>
    /// Wrapper class for <see cref="Device"/>
    /// </summary>
    public class DeviceWrapper : AsyncViewModelBase
    {
        /// <summary>
        /// The wrapped device; its PropertyChanged event is subscribed in the constructor and
        /// released in Dispose.
        /// </summary>
        private readonly Device _device;
        /// <summary>
        /// View over every parameter instance ref; the Filter handler keeps only active ones.
        /// </summary>
        private readonly CollectionViewSource _parameterRefViewSource;
        /// <summary>
        /// View over active com objects, grouped by channel and sorted by number; its current item
        /// drives DatapointTypes.
        /// </summary>
        private readonly CollectionViewSource _comObjectSource;
        /// <summary>
        /// Backing list for DatapointTypes; its wrappers are disposed whenever the list is
        /// replaced.
        /// </summary>
        private IEnumerable<DataPointWrapper> _dataPointTypes;
        /// <summary>
        /// Dispatcher of the thread that constructed this wrapper.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// May be null; every use below goes through ?.
        /// </summary>
        private Knx.Ets.Sdk.Logger _logger = null;
        
        
        /// <summary>
        /// _device must be assigned before the view sources are built, because they read its
        /// collections.
        /// </summary>
        public DeviceWrapper(Device device, Knx.Ets.Sdk.Logger logger)
        {
            _logger = logger;
            
            _dispatcher = Dispatcher.CurrentDispatcher;
            _device = device;
            _device.PropertyChanged += DeviceOnPropertyChanged;

            _parameterRefViewSource = new CollectionViewSource {Source = _device.ParameterInstanceRefs};
            _parameterRefViewSource.Filter += OnParameterRefViewSourceOnFilter;

            _comObjectSource = new CollectionViewSource {Source = _device.ActiveComObjectInstanceRefs};
            // Groups objects by ChannelId; within each group, objects are ordered by ascending
            // Number.
            _comObjectSource.GroupDescriptions.Add(new PropertyGroupDescription(nameof(ComObjectInstanceRef.ChannelId)));
            _comObjectSource.SortDescriptions.Add(new SortDescription(nameof(ComObjectInstanceRef.Number), ListSortDirection.Ascending));
            _comObjectSource.View.CurrentChanged += ActiveComObjectRefChanged;
            // CurrentChanged fires only on later moves, so this direct call fills DatapointTypes
            // for the item that is current at construction.
            ActiveComObjectRefChanged(_comObjectSource.View, EventArgs.Empty);
        }

        /// <summary>
        /// Only a CompletionStatus change is forwarded. OverwriteCustomerAdjustableParameters is
        /// raised with it because its getter is computed from CompletionStatus.
        /// </summary>
        private void DeviceOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == nameof(DeviceWrapper.CompletionStatus))
            {
                OnPropertyChanged(nameof(DeviceWrapper.CompletionStatus));
                OnPropertyChanged(nameof(DeviceWrapper.OverwriteCustomerAdjustableParameters));
            }
        }

        /// <summary>
        /// If the current item is not a ComObjectInstanceRef (for example, nothing is selected),
        /// DatapointTypes keeps its previous list.
        /// </summary>
        private void ActiveComObjectRefChanged(object sender, EventArgs eventArgs)
        {
            if (ActiveComObjects.CurrentItem is ComObjectInstanceRef coInstance)
            {
                // Builds one wrapper per master-data type and per subtype, each paired with the
                // current object. ToList fixes the set so the setter can later dispose exactly
                // these wrappers.
                DatapointTypes = _device.Root.KnxMasterData.DatapointTypes
                    .SelectMany(GetDataPointTypes)
                    .Select(dpst => new DataPointWrapper(coInstance, dpst)).ToList();
                // The filter is set on the new list's default view, so bound controls show only
                // wrappers whose HasCorrectLength is true.
                CollectionViewSource.GetDefaultView(DatapointTypes).Filter = o => ((DataPointWrapper) o).HasCorrectLength;
            }
        }

        /// <summary>
        /// Flattens a type and its subtypes, type first; a type with three subtypes yields four
        /// items.
        /// </summary>
        private IEnumerable<DomObject> GetDataPointTypes(DatapointType dpt)
        {
            yield return dpt;
            foreach (var dpst in dpt.DatapointSubtypes)
            {
                yield return dpst;
            }
        }

        /// <summary>
        /// Returns an empty string rather than null when the device's ToString gives null.
        /// </summary>
        public string DisplayName => _device?.ToString() ?? string.Empty;

        public CompletionStatus CompletionStatus
        {
            // The getter falls back to the enum's default value. The setter writes straight to the
            // device, and notifications reach listeners only through DeviceOnPropertyChanged.
            get => _device?.CompletionStatus ?? default(CompletionStatus);
            set => _device.CompletionStatus = value;
        }

        /// <summary>
        /// True unless the status is PreConfiguredNotUsed or DoNotEdit.
        /// </summary>
        public bool OverwriteCustomerAdjustableParameters
        {
            get => CompletionStatus != CompletionStatus.PreConfiguredNotUsed && CompletionStatus != CompletionStatus.DoNotEdit;
            set
            {
                // Setting true moves only those two blocking states to NotEdited and leaves any
                // other state unchanged. Setting false always forces DoNotEdit.
                if (value)
                {
                    if (CompletionStatus == CompletionStatus.PreConfiguredNotUsed)
                        CompletionStatus = CompletionStatus.NotEdited;
                    else if (CompletionStatus == CompletionStatus.DoNotEdit)
                        CompletionStatus = CompletionStatus.NotEdited;
                }
                else
                {
                    CompletionStatus = CompletionStatus.DoNotEdit;
                }

                // This is raised even when nothing changed, and it may also arrive via
                // DeviceOnPropertyChanged, so listeners can see it twice.
                OnPropertyChanged(nameof(OverwriteCustomerAdjustableParameters));
            }
        }

        /// <summary>
        /// Items are cast without a check, so the source must hold only ParameterInstanceRef
        /// objects.
        /// </summary>
        private void OnParameterRefViewSourceOnFilter(object sender, FilterEventArgs args)
        {
            var item = (ParameterInstanceRef) args.Item;
            args.Accepted = item.IsActive;
        }

        /// <summary>
        /// Filtered view of all active parameters.
        /// </summary>
        public ICollectionView ParameterRef => _parameterRefViewSource?.View;

        /// <summary>
        /// Filtered view of all active ComObjInstances.
        /// </summary>
        public ICollectionView ActiveComObjects => _comObjectSource?.View;

        /// <summary>
        /// Exports every active com object keyed by its Number. A conversion failure logs a warning
        /// and leaves that field at its default, without skipping the object.
        /// </summary>
        public Dictionary<uint, ComObjectInfo> GetActiveComObjects()
        {
            // Matches only the full DPST-number-number form, such as DPST-5-1.
            Regex regDatapoint = new Regex("^DPST-\\d+-\\d+$");

            var dic = new Dictionary<uint, ComObjectInfo>();
            foreach (ComObjectInstanceRef co in this._device.ActiveComObjectInstanceRefs)
            {
                // Defaults kept when a step fails or has no data: empty flags, type and subtype 0,
                // and no addresses.
                string flag = "";
                uint dpt = 0;
                uint dpst = 0;
                string address = "";

                try
                {
                    // Letters are always appended in the order C, T, U, R, W, I. An object with
                    // communication, read and write set gives "CRW".
                    flag =
                        (co.CommunicationFlag ? "C" : "") +
                        (co.TransmitFlag ? "T" : "") +
                        (co.UpdateFlag ? "U" : "") +
                        (co.ReadFlag ? "R" : "") +
                        (co.WriteFlag ? "W" : "") +
                        (co.ReadOnInitFlag ? "I" : "");
                }
                catch (Exception)
                {
                    // Only logs; flag stays empty because the concatenation was not assigned.
                    this._logger?.WarnFormat("Problem to convert the FLags of the item: {0}, {1}", co.Number, co.Text);
                }

                // Reads only the first datapoint type; an object with no types keeps type and
                // subtype at 0.
                if (co.DatapointTypes.Count > 0 && co.DatapointTypes[0].Id != null)
                {
                    try
                    {
                        if (regDatapoint.IsMatch(co.DatapointTypes[0].Id))
                        {
                            // For DPST-5-1 the split gives parts DPST, 5 and 1, so dpt is 5 and
                            // dpst is 1. Convert.ToUInt16 throws on non-digits or values above
                            // 65535, which the catch below handles.
                            dpt = Convert.ToUInt16(co.DatapointTypes[0].Id.Split('-')[1]);
                            dpst = Convert.ToUInt16(co.DatapointTypes[0].Id.Split('-')[2]);
                        }
                        else
                        {
                            // Any other id with at least one dash, such as DPT-9, gives type 9 and
                            // subtype 0. An id with no dash throws IndexOutOfRangeException and is
                            // caught below.
                            dpt = Convert.ToUInt16(co.DatapointTypes[0].Id.Split('-')[1]);
                            dpst = 0;
                        }
                    }
                    catch (Exception)
                    {
                        this._logger?.WarnFormat("Problem to convert the DataPoint type of the item: {0}, {1}", co.Number,
                            co.Text);
                    }
                }

                if (co.Connectors.Count > 0)
                {
                    foreach (Connector connector in co.Connectors)
                    {
                        // Each group address is followed by a space, so a non-empty result always
                        // ends with a trailing space.
                        address += connector.GroupAddress + " ";
                    }
                }

                // Argument order: name, address string, type, subtype, flags, function text.
                ComObjectInfo m = new ComObjectInfo(co.Text, address, dpt, dpst, flag, co.FunctionText);

                // Dictionary.Add throws if two active objects share a Number, which aborts the
                // whole export.
                dic.Add(co.Number, m);
            }

            return dic;
        }

        /// <summary>
        /// The setter disposes every wrapper of the old sequence, so a sequence passed in must not
        /// be used elsewhere after it is replaced. Assigning the same reference again does nothing.
        /// </summary>
        public IEnumerable<DataPointWrapper> DatapointTypes
        {
            get => _dataPointTypes;
            set
            {
                if (_dataPointTypes != value)
                {
                    if (_dataPointTypes != null)
                    {
                        foreach (var dataPointWrapper in _dataPointTypes)
                            dataPointWrapper.Dispose();
                    }

                    _dataPointTypes = value;
                    OnPropertyChanged(nameof(DatapointTypes));
                }
            }
        }

        /// <summary>
        /// Detaches the handlers attached in the constructor. Setting DatapointTypes to null
        /// disposes the current wrappers and raises a change before the base class is disposed.
        /// </summary>
        public override void Dispose()
        {
            _comObjectSource.View.CurrentChanged -= ActiveComObjectRefChanged;
            _parameterRefViewSource.Filter -= OnParameterRefViewSourceOnFilter;
            _device.PropertyChanged -= DeviceOnPropertyChanged;
            DatapointTypes = null;
            base.Dispose();
        }

        /// <summary>
        /// Writes numeric parameter values keyed by the unique Id part. Each entry has its own
        /// try/catch, so one failing entry is logged and the rest are still applied.
        /// </summary>
        public void SetParameterValues(Dictionary<string, uint> parameterRefId2Value)
        {
            Stopwatch _watch = new Stopwatch();
            _watch.Start();

            // This lookup is built outside the try. If two refs produce the same unique part,
            // ToDictionary throws and no value is set.
            var dict = _device.ParameterInstanceRefs.Cast<ParameterInstanceRef>()
                .ToDictionary(b => Utils.GetParameterRefUniquePart(b.Id));
            foreach (KeyValuePair<string, uint> keyValuePair in parameterRefId2Value)
            {
                try
                {
                    // TryGetValue leaves the out value null for an unknown key, which leads to the
                    // "no found" warning.
                    dict.TryGetValue(keyValuePair.Key, out var parameterInstanceRef);
                    if (parameterInstanceRef != null)
                    {
                        ParameterType type = parameterInstanceRef.ParameterRef.Parameter.ParameterType;

                        // A ParameterTypeNumber whose NumberType is neither Signed nor Unsigned is
                        // skipped without any log entry.
                        if (type is ParameterTypeNumber number)
                        {
                            if (number.NumberType == NumberTypes.Signed)
                            {
                                // A value above int.MaxValue, such as 3000000000, makes
                                // Convert.ToInt32 throw OverflowException. It is caught and logged
                                // as an error.
                                var value = Convert.ToInt32(keyValuePair.Value);
                                this._logger?.DebugFormat("Parameter {0} with ParameterTypeNumber is set to {1}",
                                    keyValuePair.Key, value);
                                // Writes only when the value is unset or different, so repeated
                                // imports leave equal values alone.
                                if (parameterInstanceRef.Value == null ||
                                    Convert.ToInt32(parameterInstanceRef.Value) != value)
                                    parameterInstanceRef.Value = value;
                            }
                            else if (number.NumberType == NumberTypes.Unsigned)
                            {
                                var value = Convert.ToUInt32(keyValuePair.Value);
                                this._logger?.DebugFormat("Parameter {0} with ParameterTypeNumber is set to {1}",
                                    keyValuePair.Key, value);
                                if (parameterInstanceRef.Value == null ||
                                    Convert.ToUInt32(parameterInstanceRef.Value) != value)
                                    parameterInstanceRef.Value = value;
                            }
                        }
                        else if (type is ParameterTypeRestriction)
                        {
                            // Restriction (enumeration) parameters are stored as unsigned values,
                            // with the same write-only-if-different rule.
                            var value = Convert.ToUInt32(keyValuePair.Value);
                            this._logger?.DebugFormat("Parameter {0} with ParameterTypeRestriction is set to {1}",
                                keyValuePair.Key, value);
                            if (parameterInstanceRef.Value == null ||
                                Convert.ToUInt32(parameterInstanceRef.Value) != value)
                                parameterInstanceRef.Value = value;
                        }
                        else
                        {
                            this._logger?.WarnFormat("ParameterType {0} not supported", type);
                        }
                    }
                    else
                    {
                        this._logger?.WarnFormat("Parameter {0} no found", keyValuePair.Key);
                    }
                }
                catch (Exception ex)
                {
                    this._logger?.ErrorFormat("Parameter {0} error setting value {1}: {2}", keyValuePair.Key,
                        keyValuePair.Value, ex);
                }
            }

            // The logged count is the number of input entries, not the number of values actually
            // written.
            this._logger?.InfoFormat("Set {0} ParameterValues in {1} Millisecs", parameterRefId2Value.Count,
                _watch.ElapsedMilliseconds);
            _watch.Stop();
        }

        /// <summary>
        /// Takes the first ref, in collection order and active or not, whose Id ends with the given
        /// text. If none matches, nothing is written.
        /// </summary>
        public void SetParameterBlobValue(string parameterRefId, byte[] blobArray)
        {
            var parameterInstanceRef = _device.ParameterInstanceRefs.Cast<ParameterInstanceRef>()
                .FirstOrDefault(b => b.Id.EndsWith(parameterRefId));

            if (parameterInstanceRef != null)
                parameterInstanceRef.Value = blobArray;
        }

        /// <summary>
        /// Returns null when no ref matches or its value is not a byte array.
        /// </summary>
        public byte[] GetParameterBlobValue(string parameterRefId)
        {
            var parameterInstanceRef = _device.ParameterInstanceRefs.Cast<ParameterInstanceRef>()
                .FirstOrDefault(b => b.Id.EndsWith(parameterRefId));

            if (parameterInstanceRef != null && parameterInstanceRef.Value is byte[] byteCode)
            {
                return byteCode;
            }
            else
                return null;
        }

        /// <summary>
        /// Uses the same suffix match. An unmatched ref or a null value throws "Parameter not
        /// active". Convert.ToUInt32 can also throw, for example on a negative value.
        /// </summary>
        public uint GetParameterValue(string parameterRefId)
        {
            var parameterInstanceRef = _device.ParameterInstanceRefs.Cast<ParameterInstanceRef>()
                .FirstOrDefault(b => b.Id.EndsWith(parameterRefId));

            if (parameterInstanceRef != null && parameterInstanceRef.Value != null)
            {
                return Convert.ToUInt32(parameterInstanceRef.Value);
            }
            else
                throw (new Exception("Parameter not active"));
        }

        /// <summary>
        /// Objects in the input that are not active on the device are skipped silently. A DptNumber
        /// of 0, or one missing from the master data, leaves the object's type, flags and function
        /// text untouched; only its name is set.
        /// </summary>
        public void UpdateCommunicationObjects(Dictionary<uint, ComObjectInfo> number2ComObjectInfo,
            Dictionary<uint, ETS_Diff_Object> diff_New_ActiveComObjects)
        {
            // The stopwatch only feeds the timing figure in the final log line.
            Stopwatch _watch = new Stopwatch();
            _watch.Start();

            // Keyed by Number; ToDictionary throws if two active objects share a number.
            var dictComObjRef = _device.ActiveComObjectInstanceRefs.Cast<ComObjectInstanceRef>()
                .ToDictionary(b => b.Number);
            foreach (KeyValuePair<uint, ComObjectInfo> numberNameKeyValuePair in number2ComObjectInfo)
            {
                if (dictComObjRef.TryGetValue(numberNameKeyValuePair.Key, out var comObjectInstanceRef))
                {
                    var comObjectInfo = numberNameKeyValuePair.Value;
                    // The name is written before any type lookup, so it sticks even when the
                    // object is skipped later.
                    comObjectInstanceRef.Text = comObjectInfo.Name;
                    if (comObjectInfo.DptNumber != 0)
                    {
                        // DptNumber 9 gives "DPT-9", which is compared case-insensitively against
                        // master-data type ids.
                        var dptId = $"DPT-{comObjectInfo.DptNumber}";

                        var datapointType = _device.ParentProject.Root.KnxMasterData.DatapointTypes
                            .Cast<DatapointType>()
                            .FirstOrDefault(b => b.Id.Equals(dptId, StringComparison.OrdinalIgnoreCase));

                        if (datapointType == null)
                        {
                            this._logger?.ErrorFormat("Datapoint type with {0}: not found.", dptId);
                            // continue skips the subtype, flags and function-text steps for this
                            // object.
                            continue;
                        }
                        else
                        {
                            // Only objects listed in the diff map are considered for unlinking.
                            if (diff_New_ActiveComObjects.TryGetValue(numberNameKeyValuePair.Key,
                                out ETS_Diff_Object ETS_diff_tmp))
                            {
                                List<GroupAddress> comObjectInstanceGAs = new List<GroupAddress>();

                                foreach (Connector connector in comObjectInstanceRef.Connectors)
                                {
                                    comObjectInstanceGAs.Add(connector.GroupAddress);
                                }

                                // Group addresses are unlinked only when the object has
                                // connections and the diff entry sets flag_UnlinkDP.
                                if ( comObjectInstanceGAs.Any() && ETS_diff_tmp.flag_UnlinkDP == true )
                                    comObjectInstanceRef.Unlink(comObjectInstanceGAs);
                                comObjectInstanceRef.DatapointTypes.Clear();
                            }
                        }

                        // Clears existing types for every object, so the type set below replaces
                        // the old one instead of adding to it.
                        comObjectInstanceRef.DatapointTypes.Clear();

                        // A null subtype means only the main type is assigned.
                        if (comObjectInfo.DpstNumber != null)
                        {
                            var dpstId = $"DPST-{comObjectInfo.DptNumber}-{comObjectInfo.DpstNumber}";

                            // Type 232 with any subtype, and type 251 with subtype 699, are both
                            // redirected to subtype 600. For example, 232 with subtype 3 becomes
                            // DPST-232-600; any other pair keeps the id built above.
                            if (comObjectInfo.DptNumber == 232 ||
                                (comObjectInfo.DptNumber == 251 && comObjectInfo.DpstNumber == 699))
                            {
                                dpstId = $"DPST-{comObjectInfo.DptNumber}-600";
                            }
                            else
                            {
                                dpstId = $"DPST-{comObjectInfo.DptNumber}-{comObjectInfo.DpstNumber}";
                            }

                            // The subtype is searched only among the subtypes of the type found
                            // above.
                            var datapointSubtype = datapointType.DatapointSubtypes
                                .Cast<DatapointSubtype>()
                                .FirstOrDefault(b => b.Id.Equals(dpstId, StringComparison.OrdinalIgnoreCase));
                            if (datapointSubtype != null)
                            {
                                comObjectInstanceRef.DatapointTypes.AddDatapointSubType(datapointSubtype);
                                this._logger?.DebugFormat("Object#{0} {1}: Set Datapoint subtype {2}",
                                    numberNameKeyValuePair.Key, comObjectInfo.Name, dpstId);
                            }
                            else
                            {
                                // A missing subtype logs an error and opens a modal message box
                                // per object, blocking the loop until it is closed. The main type
                                // is then assigned as a fallback.
                                string msg =
                                    $"Error decoding datapoint subtype for the Group Object:\n\n   {comObjectInstanceRef.Number}. {comObjectInstanceRef.Text} with DTST = {comObjectInfo.DptNumber}.{comObjectInfo.DpstNumber}" +
                                    $"\n\nFor solve this problem it will be applied the datapoint type but not the subtype";
                                _logger?.ErrorFormat(msg);
                                MessageBox.Show(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error,
                                    MessageBoxResult.Yes);

                                comObjectInstanceRef.DatapointTypes.AddDatapointType(datapointType);
                            }
                        }
                        else
                        {
                            comObjectInstanceRef.DatapointTypes.AddDatapointType(datapointType);
                            this._logger?.DebugFormat("Object#{0} {1}: Set Datapoint type {2}",
                                numberNameKeyValuePair.Key, comObjectInfo.Name, dptId);
                        }

                        // Each flag is set from whether its letter is present, matched
                        // case-sensitively. "CW" sets C and W and clears R, U, T and I. An empty
                        // or null string leaves every flag as it was.
                        if (!string.IsNullOrEmpty(comObjectInfo.Flags))
                        {
                            comObjectInstanceRef.CommunicationFlag = comObjectInfo.Flags.Contains("C");
                            comObjectInstanceRef.ReadFlag = comObjectInfo.Flags.Contains("R");
                            comObjectInstanceRef.WriteFlag = comObjectInfo.Flags.Contains("W");
                            comObjectInstanceRef.UpdateFlag = comObjectInfo.Flags.Contains("U");
                            comObjectInstanceRef.TransmitFlag = comObjectInfo.Flags.Contains("T");
                            comObjectInstanceRef.ReadOnInitFlag = comObjectInfo.Flags.Contains("I");
                            this._logger?.DebugFormat("Object#{0} {1}: Set Flags {2}", numberNameKeyValuePair.Key,
                                comObjectInfo.Name, comObjectInfo.Flags);
                        }
                        else
                        {
                            this._logger?.DebugFormat("Object#{0} {1}: let Flags unchanged",
                                numberNameKeyValuePair.Key, comObjectInfo.Name);
                        }


                        // An empty function text resets the object to the product's ComObjectRef
                        // text instead of keeping its current one.
                        if (!string.IsNullOrEmpty(comObjectInfo.FunctionText))
                        {
                            comObjectInstanceRef.FunctionText = comObjectInfo.FunctionText;
                            this._logger?.DebugFormat("Object#{0} {1}: Set FunctionText {2}",
                                numberNameKeyValuePair.Key, comObjectInfo.Name, comObjectInfo.FunctionText);
                        }
                        else
                        {
                            comObjectInstanceRef.FunctionText = comObjectInstanceRef.ComObjectRef.FunctionText;
                            this._logger?.DebugFormat("Object#{0} {1}: Set FunctionText {2} from product data",
                                numberNameKeyValuePair.Key, comObjectInfo.Name, comObjectInstanceRef.FunctionText);
                        }
                    }
                }
            }


            // The logged count is the size of the input, including entries that were skipped.
            this._logger?.InfoFormat("Update {0} ComObjects in {1} Millisecs", number2ComObjectInfo.Count,
                _watch.ElapsedMilliseconds);
            _watch.Stop();
        }

        /// <summary>
        /// Lazy iterator: the device's collection is read anew each time the result is enumerated.
        /// </summary>
        public IEnumerable<uint> GetActiveComObjectNumbers()
        {
            foreach (ComObjectInstanceRef comObject in this._device.ActiveComObjectInstanceRefs)
            {
                yield return comObject.Number;
            }
        }

        /// <summary>
        /// Yields nothing when no active object has this number; only the first match is used.
        /// </summary>
        public IEnumerable<string> GetConnectedGroupAddresses(uint number)
        {
            var comObject = _device.ActiveComObjectInstanceRefs.Cast<ComObjectInstanceRef>()
                .FirstOrDefault(b => b.Number == number);
            if (comObject != null)
                foreach (Connector connector in comObject.Connectors.Cast<Connector>())
                {
                    yield return connector.GroupAddress.ToString();
                }
        }

        public ushort? IndividualAddress => this._device.IndividualAddress;

        public ushort? Address => this._device.Address;

        public string DisplayText => this._device.ToString();

        public string Name => this._device.Name;

        public string IndividualAddressString => this._device.IndividualAddressString;

        /// <summary>
        /// Null when the device has no Building.
        /// </summary>
        public string Location => this._device.Building?.Name;

        /// <summary>
        /// Reuses the entry with this name or adds a new one. ToArray stores a copy, so later edits
        /// to the caller's array do not reach the device.
        /// </summary>
        public void SetBinaryData(string name, byte[] binaryDataBytes)
        {
            var binaryData =
                this._device.BinaryDatas.Cast<DeviceBinaryData>().FirstOrDefault(b => b.Name == name) ??
                this._device.BinaryDatas.Add(name);

            if (binaryData != null)
            {
                binaryData.Data = binaryDataBytes.ToArray();
            }
        }

        /// <summary>
        /// Returns an empty array rather than null when no entry has this name.
        /// </summary>
        public byte[] GetBinaryData(string name)
        {
            var binaryData = this._device.BinaryDatas.Cast<DeviceBinaryData>().FirstOrDefault(b => b.Name == name);

            if (binaryData != null)
            {
                return binaryData.Data;
            }
            else
                return new byte[0];
        }

        /// <summary>
        /// Maps every type id and subtype id to a size. A subtype takes its parent's SizeInBit, so
        /// all subtypes of a 16-bit type map to 16. Add throws if an id occurs twice.
        /// </summary>
        public Dictionary<string, uint> GetDictionaryDPTypeIdToLengthInBits()
        {
            var dict = new Dictionary<string, uint>();
            foreach (DatapointType datapointType in this._device.Root.KnxMasterData.DatapointTypes)
            {
                dict.Add(datapointType.Id, datapointType.SizeInBit);
                foreach (DatapointSubtype datapointSubtype in datapointType.DatapointSubtypes)
                {
                    dict.Add(datapointSubtype.Id, datapointType.SizeInBit);
                }
            }

            return dict;
        }
    }
}
