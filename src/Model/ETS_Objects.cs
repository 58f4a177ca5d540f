/*
 * Bundles the project, device, service provider, file path, logger and manufacturer id, plus a
 * title callback, into one object. ImportConfiguration's constructor copies these into its own
 * fields, except the callback. Every member is a settable property.
 */
using System;
using Knx.Ets.Sdk;
using Knx.Ets.Sdk.Project;

namespace Ixmebex.KnxPanel.Model
{
    class ETS_Objects
    {
        public ETS_Objects(Func<string> _getTitle,
            Project _project,
            DeviceWrapper _device,
            IServiceProvider _serviceProvider,
            string _path,
            Logger _logger,
            ushort _knxManufacturerId  )
        {
            this.getTitle = _getTitle;
            this.project = _project;
            this.device = _device;
            this.serviceProvider = _serviceProvider;
            this.path = _path;
            this.logger = _logger;
            this.knxManufacturerId = _knxManufacturerId;
        }


        public Func<string> getTitle{ get; set; }
        public Project project { get; set; }
        public DeviceWrapper device { get; set; }
        public IServiceProvider serviceProvider { get; set; }
        public string path { get; set; }
        public Logger logger { get; set; }
        /// <summary>
        /// Passed to CheckFileExtensionAndManufacturer during import.
        /// </summary>
        public ushort knxManufacturerId { get; set; }
    }
}
