using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Knx.Ets.Sdk;

namespace Ixmebex.KnxPanel.Model
{
    /// <summary>
    /// Names the file extension and the KNX manufacturer that an export file was written for.
    /// </summary>
    public class Vision_ExtensionInfo
    {
        private ushort _knxManufacturerId;
        private string _extension;

        public Vision_ExtensionInfo()
        {
        }

        /// <param name="extension">The extension without its dot.</param>
        public Vision_ExtensionInfo(ushort knxManufacturerId, string extension)
        {
            _knxManufacturerId = knxManufacturerId;
            _extension = extension;
        }

        /// <summary>
        /// One line, "&lt;extension&gt;;&lt;manufacturer id&gt;", e.g. "etskiq;525".
        /// </summary>
        public string ExtensionInfoAsString()
        {
            return string.Format("{0};{1}", _extension, _knxManufacturerId);
        }

        /// <summary>
        /// Index 6 is the extension info part, read up to its NUL. Its extension must be the one of
        /// path, ignoring case, and its manufacturer must be knxManufacturerId.
        /// </summary>
        public void CheckFileExtensionAndManufacturer(List<byte[]> _byteArraysInImportFile, string path, ushort knxManufacturerId, Logger logger)
        {
            try
            {
                string[] fields = Encoding.ASCII.GetString(_byteArraysInImportFile[6]).Split('\0')[0].Split(';');
                _extension = fields[0];
                _knxManufacturerId = Convert.ToUInt16(fields[1]);

                string fileExtension = Path.GetExtension(path).TrimStart('.');
                if (!_extension.Equals(fileExtension, StringComparison.OrdinalIgnoreCase) || _knxManufacturerId != knxManufacturerId)
                    throw new Exception(string.Format("File {0} of manufacturer {1} holds {2}", path, knxManufacturerId, ExtensionInfoAsString()));
            }
            catch (Exception e)
            {
                logger?.ErrorFormat("Error checking extension info: {0}", e);
                throw new Exception(Properties.Resources.ErrorMessage_InvalidFormat);
            }
        }
    }
}
