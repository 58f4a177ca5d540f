// Stand-in for the ETS SDK's product data (Knx.Ets.Sdk.Product): the types of a device's parameters.
using Knx.Ets.Common.Types.Enumerations;

namespace Knx.Ets.Sdk.Product
{
    public class ParameterRef
    {
        public ParameterRef(Parameter parameter)
        {
            Parameter = parameter;
        }

        public Parameter Parameter { get; }
    }

    public class Parameter
    {
        public Parameter(ParameterType parameterType)
        {
            ParameterType = parameterType;
        }

        public ParameterType ParameterType { get; }
    }

    public abstract class ParameterType
    {
    }

    public class ParameterTypeNumber : ParameterType
    {
        public ParameterTypeNumber(NumberTypes numberType)
        {
            NumberType = numberType;
        }

        public NumberTypes NumberType { get; }
    }

    public class ParameterTypeRestriction : ParameterType
    {
    }

    /// <summary>
    /// A parameter whose value is a block of bytes.
    /// </summary>
    public class ParameterTypeBinary : ParameterType
    {
    }
}
