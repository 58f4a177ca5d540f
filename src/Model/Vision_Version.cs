/*
 * Holds a version as three numeric strings and converts it to and from a packed 16-bit form.
 * CheckVersion reads the import's version block through VersionsInfo and accepts at most one of
 * the three records. It picks that record, requires its major number to match the running
 * assembly's major version, and returns it. The helper methods act on the instance passed to them
 * rather than on this one.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Knx.Ets.Sdk;
using System.Collections.Generic;
using System.Reflection;

namespace Ixmebex.KnxPanel.Model
{
    public class Vision_Version
    {
        public string major  { get; set; }
        public string minor { get; set; }
        public string revision{ get; set; }

        public ushort Convert2UShort(Vision_Version versionInfo)
        {            
            // Empty fields count as 0; text that is not a number from 0 to 255 makes
            // Convert.ToByte throw.
            byte major = String.IsNullOrEmpty(versionInfo.major) ? Convert.ToByte(0) : Convert.ToByte(versionInfo.major);
            byte minor = String.IsNullOrEmpty(versionInfo.minor) ? Convert.ToByte(0) : Convert.ToByte(versionInfo.minor);
            byte revision = String.IsNullOrEmpty(versionInfo.revision) ? Convert.ToByte(0) : Convert.ToByte(versionInfo.revision);

            // Major fills bits 11 to 15, minor bits 6 to 10 and revision bits 0 to 5, with higher
            // bits masked off: 2.3.4 packs to 4096 + 192 + 4 = 4292, and a major of 33 keeps only
            // 1.
            ushort output = (ushort)(((major & 0x1f) << 11) | ((minor & 0x1f) << 6) | (revision & 0x3f));

            return output;
        }

        public Vision_Version Convert2Vision_Version(ushort version)
        {
            Vision_Version visionVersion = new Vision_Version();
            // Reverses the packing: 4292 gives major 2, minor 67 & 31 = 3 and revision 4292 & 63 =
            // 4.
            visionVersion.major = string.Format("{0}", ((byte)((version >> 11) & 0x1f)));
            visionVersion.minor = string.Format("{0}",(byte)((version >> 6) & 0x1f));
            visionVersion.revision = string.Format("{0}", (byte)((version >> 0) & 0x3f));
            return visionVersion;
        }

        public int GetVersionMajor(Vision_Version versionInfo)
        {          
            return String.IsNullOrEmpty(versionInfo.major) ? Convert.ToByte(0): Convert.ToByte(versionInfo.major);         
        }

        public bool IsEmpty(Vision_Version versionInfo)
        {
            // Only major decides emptiness; a record with a minor or revision but no major counts
            // as empty.
            if (String.IsNullOrEmpty(versionInfo.major))
                return true;
            else
                return false;
        }

        /// <summary>
        /// At most one of the ixmebex, device or configurator versions may be present; its major
        /// number must equal this assembly's major version.
        /// </summary>
        public Vision_Version CheckVersion(List<byte[]> _byteArraysInImportFile, Logger _logger)
        {
            VersionsInfo versions = new VersionsInfo();            
            versions.ReadVersionsInfo(_byteArraysInImportFile[0], _logger);

            if(!IsEmpty(versions.ixmebex) && !IsEmpty(versions.configurator))
                throw new Exception(Properties.Resources.ErrorMessage_InvalidVisionVersion);

            if (!IsEmpty(versions.device) && !IsEmpty(versions.configurator))
                throw new Exception(Properties.Resources.ErrorMessage_InvalidVisionVersion);

            if (!IsEmpty(versions.ixmebex) && !IsEmpty(versions.device))
                throw new Exception(Properties.Resources.ErrorMessage_InvalidVisionVersion);

            // When no record is present the empty version stays and its major reads as 0, so the
            // check below fails unless the assembly's major version is 0.
            Vision_Version version = new Vision_Version();
            if (!IsEmpty(versions.ixmebex))
                version = versions.ixmebex;

            if (!IsEmpty(versions.device))
                version = versions.device;

            if (!IsEmpty(versions.configurator))
                version = versions.configurator;

            Version _assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
            int _majorAssemblyVersion = _assemblyVersion.Major;
            int _majorVisionVersion = GetVersionMajor(version);
            if (_majorVisionVersion != _majorAssemblyVersion)
            {
                throw new Exception(String.Format(Properties.Resources.ErrorMessage_DifferentMajorVersion, version.major, _majorAssemblyVersion));
            }

            return version;
        }
    }
}
