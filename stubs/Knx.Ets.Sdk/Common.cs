// Stand-in for the ETS SDK's common types (Knx.Ets.Common.*): enumerations and the host's image resources.
using System.Windows.Media;
using Knx.Ets.Common.Resources.Enumerations;

namespace Knx.Ets.Common.Types.Enumerations
{
    public enum CompletionStatus
    {
        NotEdited,
        Complete,
        ApplicationIncomplete,
        ParameterIncomplete,
        PreConfiguredNotUsed,
        DoNotEdit
    }

    public enum NumberTypes
    {
        Signed,
        Unsigned
    }
}

namespace Knx.Ets.Common.Resources
{
    /// <summary>
    /// The images that the host offers to add-ins.
    /// </summary>
    public interface IEtsResources
    {
        ImageSource GetImage(EtsImageResource resource);
    }
}

namespace Knx.Ets.Common.Resources.Enumerations
{
    public enum EtsImageResource
    {
        IxmebexArea16,
        IxmebexLine16,
        ImportIcon16,
        Device16
    }
}
