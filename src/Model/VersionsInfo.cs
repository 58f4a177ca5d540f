/*
 * Holds the three version records found in the import's version block. The constructor gives each
 * one an empty Vision_Version, and ReadVersionsInfo replaces only those that the zlib-packed JSON
 * contains as objects. Callers such as Vision_Version.CheckVersion can therefore test each record
 * with IsEmpty without null checks.
 */
using Ixmebex.KnxPanel.Model;
using Knx.Ets.Sdk;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

namespace Ixmebex.KnxPanel.Model
{
    public class VersionsInfo
    {

        public VersionsInfo()
        {
            ixmebex = new Vision_Version();
            configurator = new Vision_Version();
            device = new Vision_Version();
        }

        public Vision_Version ixmebex { get; set; }
        public Vision_Version configurator { get; set; }
        public Vision_Version device { get; set; }
        public void ReadVersionsInfo(byte[] versionInfoBytes, Logger _logger)
        {
            // Empty input leaves all three records empty; unlike the other decoders here, a JSON
            // parse error is not caught and reaches the caller as is.
            if (versionInfoBytes.Length != 0)
            {
                byte[] decompressedBytes = Vision_FkpFile.ZlibUncompress(versionInfoBytes);
                if (decompressedBytes.Length != 0)
                {
                    using (MemoryStream stream = new MemoryStream(decompressedBytes))
                    {
                        stream.Position = 0;
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            string json = sr.ReadToEnd();

                            JObject versionInfoObject = JObject.Parse(json);
                            // Logs the entire parsed version document.
                            _logger?.InfoFormat("Import: version {0}", versionInfoObject);

                            // A missing key, or one holding a non-object value, yields null
                            // through the as-cast and keeps the default record.
                            JObject deviceVersion = versionInfoObject["device"] as JObject;
                            if (deviceVersion != null)
                            {
                                // Each present record is round-tripped through its text into
                                // Vision_Version; fields absent from it stay null.
                                this.device = JsonConvert.DeserializeObject<Vision_Version>(deviceVersion.ToString());
                            }

                            JObject ixmebexVersion = versionInfoObject["ixmebex"] as JObject;
                            if (ixmebexVersion != null)
                            {
                                this.ixmebex = JsonConvert.DeserializeObject<Vision_Version>(ixmebexVersion.ToString());
                            }

                            JObject configuratorVersion = versionInfoObject["configurator"] as JObject;
                            if (configuratorVersion != null)
                            {
                                this.configurator = JsonConvert.DeserializeObject<Vision_Version>(configuratorVersion.ToString());
                            }
                        }
                    }
                }
            }
        }
    }
}
