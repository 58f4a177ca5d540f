/*
 * Presents one datapoint type or subtype as a checkable item for a group object instance, keeping
 * IsSelected equal to whether that object's DatapointTypes collection holds it. Setting IsSelected
 * writes through to the collection. A CollectionChanged handler picks up changes made anywhere
 * else, so Dispose must run to detach it.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Knx.Ets.Sdk;
using Knx.Ets.Sdk.MasterData;
using Knx.Ets.Sdk.Project;

namespace Ixmebex.KnxPanel.ViewModel
{
    public class DataPointWrapper : ViewModelBase
    {
        private bool _isSelected;
        private bool _disposed;

        public DataPointWrapper(ComObjectInstanceRef parentInstanceRef, DomObject datapoint)
        {
            ComObjectInstance = parentInstanceRef;
            DataPointType = datapoint;
            // The initial state is read once; later changes arrive only through the handler
            // subscribed below.
            _isSelected = parentInstanceRef.DatapointTypes.Contains(datapoint);
            parentInstanceRef.DatapointTypes.CollectionChanged += DatapointTypesOnCollectionChanged;
        }

        private void DatapointTypesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only adds and removes that name this exact object matter; a Reset event carries
            // neither list and is ignored.
            if (args.NewItems != null && args.NewItems.Contains(DataPointType))
            {
                _isSelected = true;
                OnPropertyChanged(nameof(IsSelected));
            }
            else if (args.OldItems != null && args.OldItems.Contains(DataPointType))
            {
                _isSelected = false;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        private ComObjectInstanceRef ComObjectInstance { get; set; }
        private DomObject DataPointType { get; set; }

        public bool HasCorrectLength
        {
            get
            {
                // A type is compared by its own ObjectSize and a subtype by its parent type's; any
                // other object yields false.
                if (DataPointType is DatapointType dpt)
                {
                    return dpt.ObjectSize == ComObjectInstance.ObjectSize;
                }
                if (DataPointType is DatapointSubtype sdpt)
                {
                    return sdpt.Parent.ObjectSize == ComObjectInstance.ObjectSize;
                }
                return false;
            }
        }

        public string Text => DataPointType != null ? DataPointType.ToString() : string.Empty;

        public bool IsSubType => DataPointType != null && DataPointType is DatapointSubtype;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The field is updated before the write-through, and the setter raises no
                // notification itself. IsSelected's change is reported only if the collection's
                // event names this item.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    if (value)
                    {
                        // Anything that is not a DatapointSubtype is cast to DatapointType here.
                        if (IsSubType)
                        {
                            AddDatapointSubtypeToComObject((DatapointSubtype)DataPointType);
                        }
                        else
                        {
                            AddDatapointTypeToComObject((DatapointType)DataPointType);
                        }
                    }
                    else
                    {
                        if (IsSubType)
                        {
                            RemoveDatapointSubtypeFromComObject((DatapointSubtype)DataPointType);
                        }
                        else
                        {
                            RemoveDatapointTypeFromComObject((DatapointType)DataPointType);
                        }
                    }
                }
            }
        }

        public void AddDatapointTypeToComObject(DatapointType dpt)
        {
            // This is null after Dispose, so these calls do nothing on a disposed wrapper.
            if (ComObjectInstance != null)
            {
                ComObjectInstance.DatapointTypes.AddDatapointType(dpt);
            }
        }

        public void AddDatapointSubtypeToComObject(DatapointSubtype dpt)
        {
            if (ComObjectInstance != null)
            {
                ComObjectInstance.DatapointTypes.AddDatapointSubType(dpt);
            }
        }

        public void RemoveDatapointTypeFromComObject(DatapointType dpt)
        {
            if (ComObjectInstance != null)
            {
                ComObjectInstance.DatapointTypes.RemoveDatapointTypes(new[] {dpt});
            }
        }

        public void RemoveDatapointSubtypeFromComObject(DatapointSubtype dpt)
        {
            if (ComObjectInstance != null)
            {
                ComObjectInstance.DatapointTypes.RemoveDatapointSubtypes(new [] {dpt});
            }
        }

        public override void Dispose()
        {
            // Guarded because a second call would find ComObjectInstance already null.
            if (!_disposed)
            {
                base.Dispose();
                // Detaching the handler releases the collection's reference to this wrapper.
                ComObjectInstance.DatapointTypes.CollectionChanged -= DatapointTypesOnCollectionChanged;
                ComObjectInstance = null;

                DataPointType = null;

                _disposed = true;
            }
        }
    }
}
