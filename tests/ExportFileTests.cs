/*
 * Builds the seven parts of an export file in memory, merges them into a temporary file with
 * MergeExportFileParts, reads them back with GetImportFileParts and runs the import checks on
 * them. One test expects the version, extension, manufacturer and device info checks to pass, and
 * expects each part to come back byte for byte. A theory breaks one thing in each case and expects
 * the invalid-format message. Each test deletes its temporary file once the parts are read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ixmebex.KnxPanel.Model;
using Ixmebex.KnxPanel.Properties;
using Knx.Ets.Sdk;
using Newtonsoft.Json;
using Xunit;

namespace Ixmebex.KnxPanel.Tests
{
    /// <summary>
    /// The export file as ExportConfiguration lays it out and as ImportConfiguration reads and checks it.
    /// </summary>
    public class ExportFileTests
    {
        /// <summary>
        /// Written into the extension info part and passed to the manufacturer check; the
        /// manufacturer case passes one more than this so that the check fails.
        /// </summary>
        private const ushort ManufacturerId = 525;
        private static readonly Logger Logger = new Logger("tests");

        /// <summary>
        /// Compresses the ASCII bytes of a JSON text with the export's own zlib helper; ImportTests
        /// also uses it through a static import.
        /// </summary>
        internal static byte[] Zlib(string json) => Vision_FkpFile.ZlibCompressed(Encoding.ASCII.GetBytes(json));

        /// <summary>
        /// The seven parts in ExportConfiguration's order: versions, three blobs (one unset), device
        /// info, function texts, extension info.
        /// </summary>
        private static List<byte[]> ExportParts(Vision_DeviceInfo deviceInfo)
        {
            // The versions part carries the assembly's own major, minor and build, which
            // CheckVersion must hand back, while the device and configurator versions stay empty.
            var version = typeof(VersionsInfo).Assembly.GetName().Version;
            var versions = new VersionsInfo();
            versions.ixmebex.major = version.Major.ToString();
            versions.ixmebex.minor = version.Minor.ToString();
            versions.ixmebex.revision = version.Build.ToString();
            versions.device.major = versions.device.minor = versions.device.revision = "";
            versions.configurator.major = versions.configurator.minor = versions.configurator.revision = "";

            return new List<byte[]>
            {
                Zlib(JsonConvert.SerializeObject(versions, Formatting.Indented)),
                Zlib("{\"elements\":{\"objects_list\":{}},\"items\":{\"objects_list\":{}}}"),
                null,
                new byte[] { 1, 2, 3 },
                Encoding.ASCII.GetBytes(deviceInfo.identifier).Concat(Zlib(JsonConvert.SerializeObject(deviceInfo))).ToArray(),
                Zlib("{\"en\":{}}"),
                Encoding.ASCII.GetBytes(new Vision_ExtensionInfo(ManufacturerId, "etskiq").ExtensionInfoAsString() + '\0')
            };
        }

        /// <summary>
        /// A new GUID on each call gives every test its own file in the temp folder.
        /// </summary>
        private static string TempPath(string extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);

        [Fact]
        public void ExportedFilePassesTheImportChecksAndGivesThePartsBack()
        {
            var deviceInfo = new Vision_DeviceInfo { project = "Home", address = "1.1.5", location = "Hall", name = "Panel", rooms = new[] { "House", "Hall" } };
            var parts = ExportParts(deviceInfo);
            var path = TempPath(".etskiq");
            Vision_FkpFile.MergeExportFileParts(parts, path);

            // The file is deleted right after its parts are read, so the checks below work on the
            // bytes in memory and only receive the path as a name.
            var read = Vision_FkpFile.GetImportFileParts(path);
            File.Delete(path);

            var version = typeof(VersionsInfo).Assembly.GetName().Version;
            // CheckVersion returns the version read from the file as strings, which must equal the
            // assembly version written by ExportParts.
            var fileVersion = new Vision_Version().CheckVersion(read, Logger);
            Assert.Equal(new[] { version.Major, version.Minor, version.Build }.Select(v => v.ToString()), new[] { fileVersion.major, fileVersion.minor, fileVersion.revision });
            new Vision_ExtensionInfo().CheckFileExtensionAndManufacturer(read, path, ManufacturerId, Logger);
            var readInfo = new Vision_DeviceInfo();
            readInfo.CheckAdditionalDeviceInfo(read, Logger);
            // Comparing the two JSON serializations checks every serialized field of the device
            // info without needing equality on Vision_DeviceInfo.
            Assert.Equal(JsonConvert.SerializeObject(deviceInfo), JsonConvert.SerializeObject(readInfo));
            // The null blob comes back as an empty array, so it is swapped for one before the
            // comparison, which also checks the count and order of the parts.
            Assert.Equal(parts.Select(p => p ?? new byte[0]), read);
        }

        [Theory]
        [InlineData("file cut inside a part")]
        [InlineData("another manufacturer")]
        [InlineData("another extension")]
        [InlineData("device info without identifier")]
        public void ImportChecksRejectAFileThatIsNotThisExport(string fault)
        {
            var deviceInfo = new Vision_DeviceInfo { name = "Panel", rooms = new string[0] };
            var parts = ExportParts(deviceInfo);
            // Replaces the identifier prefix with the same number of X characters, so the part
            // keeps its length and layout and only the identifier's content is wrong.
            if (fault == "device info without identifier")
                parts[4] = Encoding.ASCII.GetBytes(new string('X', deviceInfo.identifier.Length)).Concat(Zlib(JsonConvert.SerializeObject(deviceInfo))).ToArray();
            var path = TempPath(".etskiq");
            Vision_FkpFile.MergeExportFileParts(parts, path);
            // Drops the last three bytes, which cuts into the final part, so in this case
            // GetImportFileParts itself has to throw.
            if (fault == "file cut inside a part")
                File.WriteAllBytes(path, File.ReadAllBytes(path).Take((int)new FileInfo(path).Length - 3).ToArray());

            var error = Assert.ThrowsAny<Exception>(() =>
            {
                try
                {
                    var read = Vision_FkpFile.GetImportFileParts(path);
                    // Returning here without an exception in the cut case makes ThrowsAny fail the
                    // test.
                    if (fault == "file cut inside a part")
                        return;
                    // Each case changes one input of the checks, either the path's extension or
                    // the expected manufacturer, and the identifier case passes correct inputs
                    // with a changed file.
                    var checkedPath = fault == "another extension" ? Path.ChangeExtension(path, ".json") : path;
                    var manufacturer = fault == "another manufacturer" ? (ushort)(ManufacturerId + 1) : ManufacturerId;
                    new Vision_ExtensionInfo().CheckFileExtensionAndManufacturer(read, checkedPath, manufacturer, Logger);
                    new Vision_DeviceInfo().CheckAdditionalDeviceInfo(read, Logger);
                }
                finally
                {
                    // The finally block deletes the file whether or not a step threw.
                    File.Delete(path);
                }
            });
            // Every case must fail with the same invalid-format message, whichever step throws.
            Assert.Equal(Resources.ErrorMessage_InvalidFormat, error.Message);
        }
    }
}
