/*
 * Holds one communication object's data: display name, optional address, main type number,
 * optional subtype, flag letters and function text. Both constructors copy their arguments
 * straight into properties. Only FunctionText can be changed afterwards.
 */
using System.Diagnostics;

namespace Ixmebex.KnxPanel.Model
{
    [DebuggerDisplay("{" + nameof(Name) + "} {" + nameof(DptNumber) + "} {" + nameof(Flags) + "} {" + nameof(FunctionText) + "}")]

    public class ComObjectInfo
    {
        /// <summary>
        /// Leaves DpAddress null. ComObjectsToRelease.Retrieve builds its entries with this form.
        /// </summary>
        public ComObjectInfo(string name, uint dptNumber, uint? dpstNumber, string flags, string functionText)
        {
            Name = name;
            Flags = flags;
            DptNumber = dptNumber;
            DpstNumber = dpstNumber;
            FunctionText = functionText;
        }

        public ComObjectInfo(string name, string dpAddress, uint dptNumber, uint? dpstNumber, string flags, string functionText)
        {
            Name = name;
            Flags = flags;
            DpAddress = dpAddress;
            DptNumber = dptNumber;
            DpstNumber = dpstNumber;
            FunctionText = functionText;
        }

        public string Name { get; }

        public string DpAddress { get; }

        public uint DptNumber { get; }

        public uint? DpstNumber { get; }

        public string Flags { get; }

        public string FunctionText { get; set; }

    }
}
