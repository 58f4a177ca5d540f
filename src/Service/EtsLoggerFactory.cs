using System.ComponentModel;

namespace Ixmebex.KnxPanel.Service
{
    /// <summary>
    /// Custom logger adapted to ets logging mechanism {Knx.Ets.Sdk.Logger}.
    /// </summary>
    sealed internal class EtsLoggerFactory : ILoggerFactory
    {
        /// <summary>
        /// Every logger name gets the "KNX_IQ_IXMEBEX." prefix, so add-in entries share one namespace
        /// in the ETS log.
        /// </summary>
        public ILogger GetLogger([Localizable(false)] string name)
        {
            return new EtsLogger(new Knx.Ets.Sdk.Logger("KNX_IQ_IXMEBEX." + name));
        }
    }
}
