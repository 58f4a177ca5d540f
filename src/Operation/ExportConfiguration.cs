/*
 * Writes the device's configuration to an export file of seven byte parts in a fixed order, which
 * ImportConfiguration reads back by position. ExportAsync and the public Export both lead into the
 * private Export. That method stores the project and device in fields and builds a compressed
 * version record, a device record listing the project's room names and an extension record. It
 * then adds three parameter blobs and the function-text data, and hands the list to
 * Vision_FkpFile.MergeExportFileParts. AllBuildingPartNames reads the stored project, so it works
 * only after Export has assigned it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixmebex.KnxPanel.Model;
using Ixmebex.KnxPanel.Properties;
using Knx.Ets.Sdk;
using Knx.Ets.Sdk.Project;

namespace Ixmebex.KnxPanel.Operation
{
    internal class ExportConfiguration
    {
        private Project _project;
        private DeviceWrapper _device;
        private Logger _logger;
        private ushort _knxManufacturerId;
        private string _fileExtension;

        public ExportConfiguration(Logger logger, ushort knxManufacturerId, string fileExtension)
        {
            _logger = logger;
            _knxManufacturerId = knxManufacturerId;
            _fileExtension = fileExtension;
        }

        public Task ExportAsync(Project project, DeviceWrapper device, string path, CancellationToken cancel, Action<int, string> progress, Action<string> onExportError = null)
        {

            // The returned task is not started, so the caller must call Start. The same token is
            // also checked at several points inside Export.
            return new Task(() => Export(project, device, path, cancel, progress, onExportError), cancel);
        }

        /// <summary>
        /// Runs on the caller's thread with no cancellation and no progress reports.
        /// </summary>
        public void Export(Project project, DeviceWrapper device, string path, Action<string> onExportError = null)
        {
            Export(project, device, path, CancellationToken.None, null, onExportError);
        }

        private void Export(Project project, DeviceWrapper device, string path, CancellationToken cancel, Action<int, string> progress, Action<string> onExportError)
        {
            _project = project;
            _device = device;

            progress?.Invoke(25, Resources.ProgressText_CollectDataForExport);


            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            _logger.InfoFormat("Assembly = {0}, IXMEBEX Version = {1}", System.Reflection.Assembly.GetExecutingAssembly().GetName(), version);

            VersionsInfo versionInfo = new VersionsInfo();
            versionInfo.ixmebex.major = string.Format("{0}", version.Major);
            versionInfo.ixmebex.minor = string.Format("{0}", version.Minor);
            versionInfo.ixmebex.revision = string.Format("{0}", version.Build);
            versionInfo.device.major = "";
            versionInfo.device.minor = "";
            versionInfo.device.revision = "";
            versionInfo.configurator.major = "";
            versionInfo.configurator.minor = "";
            versionInfo.configurator.revision = "";
            var jsonVersionInfo = Newtonsoft.Json.JsonConvert.SerializeObject(versionInfo, Newtonsoft.Json.Formatting.Indented);
            _logger.InfoFormat("Export Version Info: {0}", jsonVersionInfo);
            var byte_jsonVersionInfo = Encoding.ASCII.GetBytes(jsonVersionInfo);

            cancel.ThrowIfCancellationRequested();

            progress?.Invoke(50, Resources.ProgressText_CollectDataForExport);

            cancel.ThrowIfCancellationRequested();

            progress?.Invoke(75, Resources.ProgressText_CollectDataForExport);


            Vision_DeviceInfo device_info = new Vision_DeviceInfo
            {
                project = Utils.RemoveInvalidCharacters(_project.Name),
                address = _device.IndividualAddressString,
                location = _device.Location,
                name = _device.Name,
                rooms = AllBuildingPartNames.ToArray()

            };

            var jsonDeviceInfo = Newtonsoft.Json.JsonConvert.SerializeObject(device_info, Newtonsoft.Json.Formatting.Indented);
            var compressedInformation = Vision_FkpFile.ZlibCompressed(Encoding.UTF8.GetBytes(jsonDeviceInfo));

            var identifier = Encoding.ASCII.GetBytes(device_info.identifier);
            // The device part is the ASCII identifier followed directly by the zlib-compressed
            // UTF-8 JSON, with no separator or length between them.
            var byte_device_info = new byte[identifier.Length + compressedInformation.Length];
            Buffer.BlockCopy(identifier, 0, byte_device_info, 0, identifier.Length);
            Buffer.BlockCopy(compressedInformation, 0, byte_device_info, identifier.Length, compressedInformation.Length);


            // Substring(1) drops the first character of the extension, so ".ext" is stored as
            // "ext". An empty extension string throws here.
            Vision_ExtensionInfo extension_info = new Vision_ExtensionInfo(_knxManufacturerId, _fileExtension.Substring(1));
            // A trailing NUL byte ends the extension text.
            var byte_extensionInfo = Encoding.ASCII.GetBytes(extension_info.ExtensionInfoAsString() + '\0');

            cancel.ThrowIfCancellationRequested();

            progress?.Invoke(90, Resources.ProgressText_Exporting);
            try
            {
                // Import relies on this order. Index 0 is the version, 1 to 3 are the P-2, P-3 and
                // P-4 blobs that ImportConfiguration writes back from the same indexes, 4 is the
                // device record, 5 the function texts and 6 the extension info.
                List<byte[]> parts = new List<byte[]>();
                parts.Insert(0, Vision_FkpFile.ZlibCompressed(byte_jsonVersionInfo));
                parts.Insert(1, _device.GetParameterBlobValue("P-2_R-2"));
                parts.Insert(2, _device.GetParameterBlobValue("P-3_R-3"));
                parts.Insert(3, _device.GetParameterBlobValue("P-4_R-4"));
                parts.Insert(4, byte_device_info);
                parts.Insert(5, _device.GetBinaryData("FunctionTexts"));
                parts.Insert(6, byte_extensionInfo);


                Vision_FkpFile.MergeExportFileParts(parts, path);
            }
                catch (Exception e)
            {
                // Only assembling the parts and merging them are wrapped here. Failures in that
                // step are logged with the path and rethrown unchanged.
                _logger.ErrorFormat("Error creating file {0}: {1}", path, e);
                throw;
            }
        }


        /// <summary>
        /// Rebuilt on each read and returned as a new array.
        /// </summary>
        public ICollection<string> AllBuildingPartNames => GetAllBuildingPartNames().ToArray();


        /// <summary>
        /// Lists names depth-first, each building followed by all of its descendants. Building A
        /// with floor F holding room R yields A, F, R. A null Buildings collection yields an empty
        /// list.
        /// </summary>
        private List<string> GetAllBuildingPartNames()
        {
            var result = new List<string>();
            if (_project.DefaultInstallation.Buildings == null)
                return result;

            foreach (var buildingPart in _project.DefaultInstallation.Buildings)
            {
                result.Add(buildingPart.Name);
                result.AddRange(GetAllChildBuildingPartNames(buildingPart));
            }

            return result;
        }

        /// <summary>
        /// Recurses into each child before moving to its next sibling. A null BuildingParts
        /// collection ends that branch.
        /// </summary>
        private List<string> GetAllChildBuildingPartNames(BuildingPart buildingPart)
        {
            var result = new List<string>();
            if (buildingPart.BuildingParts == null)
                return result;

            foreach (var child in buildingPart.BuildingParts)
            {
                result.Add(child.Name);
                result.AddRange(GetAllChildBuildingPartNames(child));

            }

            return result;
        }

    }
}
