using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Knx.Ets.Sdk;
using Newtonsoft.Json;

namespace Ixmebex.KnxPanel.Model
{
    /// <summary>
    /// Where the exported device stands: project, address, location, name and the project's rooms.
    /// </summary>
    public class Vision_DeviceInfo
    {
        public string project { get; set; }
        public string address { get; set; }
        public string location { get; set; }
        public string name { get; set; }
        public string[] rooms { get; set; }

        /// <summary>
        /// ASCII tag in front of the compressed JSON of the device info part.
        /// </summary>
        [JsonIgnore]
        public string identifier => "DEVICEINFO";

        /// <summary>
        /// Index 4 is the device info part; it must start with the identifier, and the rest must be
        /// compressed JSON of this class, which is read into this instance.
        /// </summary>
        public void CheckAdditionalDeviceInfo(List<byte[]> _byteArraysInImportFile, Logger logger)
        {
            try
            {
                byte[] deviceInfoBytes = _byteArraysInImportFile[4];
                byte[] identifierBytes = Encoding.ASCII.GetBytes(identifier);
                if (!deviceInfoBytes.Take(identifierBytes.Length).SequenceEqual(identifierBytes))
                    throw new Exception("Device info does not start with " + identifier);

                byte[] json = Vision_FkpFile.ZlibUncompress(deviceInfoBytes.Skip(identifierBytes.Length).ToArray());
                JsonConvert.PopulateObject(Encoding.UTF8.GetString(json), this);
                logger?.InfoFormat("Import: device {0} {1} of project {2}", address, name, project);
            }
            catch (Exception e)
            {
                logger?.ErrorFormat("Error reading device info: {0}", e);
                throw new Exception(Properties.Resources.ErrorMessage_InvalidFormat);
            }
        }
    }
}
