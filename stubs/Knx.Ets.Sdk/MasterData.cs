// Stand-in for the ETS SDK's master data (Knx.Ets.Sdk.MasterData): the datapoint types of the KNX standard.
using System.Collections.Generic;

namespace Knx.Ets.Sdk.MasterData
{
    public class KnxMasterData
    {
        public List<DatapointType> DatapointTypes { get; } = new List<DatapointType>();
    }

    /// <summary>
    /// A main type such as DPT-5, with its subtypes such as DPST-5-1.
    /// </summary>
    public class DatapointType : DomObject
    {
        public DatapointType(uint number, string name, uint sizeInBit)
            : base($"DPT-{number}", name)
        {
            SizeInBit = sizeInBit;
        }

        public uint SizeInBit { get; }

        /// <summary>
        /// The size a communication object needs to carry this type, e.g. "1 Bit" or "2 Bytes".
        /// </summary>
        public string ObjectSize => SizeInBit < 8 ? $"{SizeInBit} Bit" : SizeInBit == 8 ? "1 Byte" : $"{SizeInBit / 8} Bytes";

        public List<DatapointSubtype> DatapointSubtypes { get; } = new List<DatapointSubtype>();

        /// <summary>
        /// Creates the subtype DPST-&lt;type&gt;-&lt;number&gt; and adds it to this type.
        /// </summary>
        public DatapointSubtype AddSubtype(uint number, string name)
        {
            var subtype = new DatapointSubtype(this, number, name);
            DatapointSubtypes.Add(subtype);
            return subtype;
        }
    }

    public class DatapointSubtype : DomObject
    {
        internal DatapointSubtype(DatapointType parent, uint number, string name)
            : base($"DPST-{parent.Id.Substring(4)}-{number}", name)
        {
            Parent = parent;
        }

        public DatapointType Parent { get; }
    }
}
