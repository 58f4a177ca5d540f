// Stand-in for the ETS SDK's project model (Knx.Ets.Sdk.Project): a project, its buildings, devices,
// parameters and communication objects, all held in memory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Knx.Ets.Common.Types.Enumerations;
using Knx.Ets.Sdk.MasterData;
using Knx.Ets.Sdk.Product;

namespace Knx.Ets.Sdk.Project
{
    public class Project
    {
        public Project(string name, ProjectRoot root)
        {
            Name = name;
            Root = root;
        }

        public string Name { get; set; }

        public ProjectRoot Root { get; }

        public Installation DefaultInstallation { get; } = new Installation();

        public UndoManager UndoManager { get; } = new UndoManager();

        /// <summary>
        /// Data that add-ins store with the project, by name.
        /// </summary>
        public Dictionary<string, byte[]> AddinData { get; } = new Dictionary<string, byte[]>();

        /// <summary>
        /// True while the host does not accept changes to the project, e.g. when it is opened read-only.
        /// </summary>
        public bool IsReadOnly { get; set; }
    }

    /// <summary>
    /// What a project and its devices share: the product language and the master data.
    /// </summary>
    public class ProjectRoot
    {
        public ProjectRoot(CultureInfo productLanguage, KnxMasterData knxMasterData)
        {
            ProductLanguage = productLanguage;
            KnxMasterData = knxMasterData;
        }

        public CultureInfo ProductLanguage { get; }

        public KnxMasterData KnxMasterData { get; }
    }

    public class Installation
    {
        public List<BuildingPart> Buildings { get; } = new List<BuildingPart>();
    }

    public class BuildingPart
    {
        public BuildingPart(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public List<BuildingPart> BuildingParts { get; } = new List<BuildingPart>();
    }

    public class UndoManager
    {
        public UndoMarker OpenMarker(string name) => new UndoMarker(name);
    }

    /// <summary>
    /// Groups the changes made while it is open into one undo step. This stand-in keeps no history: it
    /// logs how the step ended.
    /// </summary>
    public sealed class UndoMarker : IDisposable
    {
        private readonly string _name;
        private bool _closed;

        internal UndoMarker(string name)
        {
            _name = name;
        }

        public void Commit() => Close("committed");

        public void Discard() => Close("discarded");

        public void Dispose() => Close("closed without commit");

        private void Close(string how)
        {
            if (_closed)
                return;
            _closed = true;
            Trace.WriteLine($"Undo marker '{_name}' {how}");
        }
    }

    public class Device : INotifyPropertyChanged
    {
        private CompletionStatus _completionStatus;

        public Device(Project parentProject, string name)
        {
            ParentProject = parentProject;
            Name = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Project ParentProject { get; }

        public ProjectRoot Root => ParentProject.Root;

        public string Name { get; set; }

        public ushort? IndividualAddress { get; set; }

        /// <summary>
        /// The device's number within its line, the last part of the individual address.
        /// </summary>
        public ushort? Address => (ushort?)(IndividualAddress & 0xFF);

        public string IndividualAddressString => IndividualAddress is ushort a ? $"{a >> 12}.{(a >> 8) & 0xF}.{a & 0xFF}" : string.Empty;

        public BuildingPart Building { get; set; }

        public CompletionStatus CompletionStatus
        {
            get => _completionStatus;
            set
            {
                if (_completionStatus == value)
                    return;
                _completionStatus = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompletionStatus)));
            }
        }

        public List<ParameterInstanceRef> ParameterInstanceRefs { get; } = new List<ParameterInstanceRef>();

        public List<ComObjectInstanceRef> ActiveComObjectInstanceRefs { get; } = new List<ComObjectInstanceRef>();

        public DeviceBinaryDataCollection BinaryDatas { get; } = new DeviceBinaryDataCollection();

        public override string ToString() => $"{IndividualAddressString} {Name}".Trim();
    }

    /// <summary>
    /// Named blocks of bytes that a device keeps with the project.
    /// </summary>
    public class DeviceBinaryDataCollection : Collection<DeviceBinaryData>
    {
        public DeviceBinaryData Add(string name)
        {
            var binaryData = new DeviceBinaryData(name);
            Add(binaryData);
            return binaryData;
        }
    }

    public class DeviceBinaryData
    {
        internal DeviceBinaryData(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public byte[] Data { get; set; }
    }

    public class ParameterInstanceRef
    {
        public ParameterInstanceRef(string id, ParameterRef parameterRef, object value)
        {
            Id = id;
            ParameterRef = parameterRef;
            Value = value;
        }

        public string Id { get; }

        public ParameterRef ParameterRef { get; }

        public bool IsActive { get; set; } = true;

        public object Value { get; set; }
    }

    public class ComObjectInstanceRef
    {
        public ComObjectInstanceRef(uint number, string text, string objectSize, ComObjectRef comObjectRef)
        {
            Number = number;
            Text = text;
            ObjectSize = objectSize;
            ComObjectRef = comObjectRef;
            FunctionText = comObjectRef.FunctionText;
        }

        public uint Number { get; }

        public string ChannelId { get; set; }

        public string Text { get; set; }

        public string FunctionText { get; set; }

        /// <summary>
        /// Written as <see cref="DatapointType.ObjectSize"/> writes it.
        /// </summary>
        public string ObjectSize { get; }

        /// <summary>
        /// The object as the product data defines it.
        /// </summary>
        public ComObjectRef ComObjectRef { get; }

        public bool CommunicationFlag { get; set; }
        public bool ReadFlag { get; set; }
        public bool WriteFlag { get; set; }
        public bool TransmitFlag { get; set; }
        public bool UpdateFlag { get; set; }
        public bool ReadOnInitFlag { get; set; }

        public DatapointTypeCollection DatapointTypes { get; } = new DatapointTypeCollection();

        public List<Connector> Connectors { get; } = new List<Connector>();

        /// <summary>
        /// Removes the links to the given group addresses.
        /// </summary>
        public void Unlink(IEnumerable<GroupAddress> groupAddresses)
        {
            var unlinked = new HashSet<GroupAddress>(groupAddresses);
            Connectors.RemoveAll(c => unlinked.Contains(c.GroupAddress));
        }
    }

    public class ComObjectRef
    {
        public ComObjectRef(string functionText)
        {
            FunctionText = functionText;
        }

        public string FunctionText { get; }
    }

    /// <summary>
    /// The datapoint types and subtypes given to a communication object.
    /// </summary>
    public class DatapointTypeCollection : ObservableCollection<DomObject>
    {
        public void AddDatapointType(DatapointType datapointType) => AddOnce(datapointType);

        public void AddDatapointSubType(DatapointSubtype datapointSubtype) => AddOnce(datapointSubtype);

        public void RemoveDatapointTypes(IEnumerable<DatapointType> datapointTypes) => RemoveAll(datapointTypes);

        public void RemoveDatapointSubtypes(IEnumerable<DatapointSubtype> datapointSubtypes) => RemoveAll(datapointSubtypes);

        private void AddOnce(DomObject datapoint)
        {
            if (!Contains(datapoint))
                Add(datapoint);
        }

        private void RemoveAll(IEnumerable<DomObject> datapoints)
        {
            foreach (var datapoint in datapoints.ToList())
                Remove(datapoint);
        }
    }

    /// <summary>
    /// The link of a communication object to a group address.
    /// </summary>
    public class Connector
    {
        public Connector(GroupAddress groupAddress)
        {
            GroupAddress = groupAddress;
        }

        public GroupAddress GroupAddress { get; }
    }

    public class GroupAddress
    {
        public GroupAddress(ushort address)
        {
            Address = address;
        }

        public ushort Address { get; }

        /// <summary>
        /// Three-level form main/middle/sub, e.g. 1/2/3.
        /// </summary>
        public override string ToString() => $"{Address >> 11}/{(Address >> 8) & 0x7}/{Address & 0xFF}";
    }
}
