/*
 * Turns a zlib-packed JSON document into a dictionary of simple key/value pairs.
 * SystemItems.RetrieveSystemItems unpacks and parses the bytes, then keeps every top-level
 * property whose name is not in its exclusion list, each as a SystemItem whose key and value come
 * from that property. Null or empty input, or input that unpacks to nothing, gives an empty
 * dictionary; a parse failure is logged and surfaces as the invalid-format resource message.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Knx.Ets.Sdk;
using System.IO;


namespace Ixmebex.KnxPanel.Model
{
    public class SystemItem
    {
        public SystemItem(string key, string value)
        {
            this.key = key;
            this.value = value;
        }
        public string key { get; set; }
        public string value { get; set; }
        /// <summary>
        /// RetrieveSystemItems never fills this, so items built there leave it null.
        /// </summary>
        public string[] id_item { get; set; }
    }

    public class SystemItems
    {
        /// <summary>
        /// Top-level section names skipped when collecting pairs; Vision_ObjectItems keeps the same
        /// list.
        /// </summary>
        static readonly List<string> list_object_remove = new List<string>()
        {
            "information",
            "items",
            "elements",
            "general",
            "notify",
            "rules",
            "scenary",
            "scheduler",
            "users",
            "versions"
        };

        public Dictionary<string, SystemItem> RetrieveSystemItems(byte[] dbParameterBytes, Logger logger)
        {
            Dictionary<string, SystemItem> dict = new Dictionary<string, SystemItem>();
            if (dbParameterBytes != null && dbParameterBytes.Length != 0)
            {
                byte[] decompressedBytes = Vision_FkpFile.ZlibUncompress(dbParameterBytes);
                if (decompressedBytes.Length != 0)
                {
                    using (MemoryStream stream = new MemoryStream(decompressedBytes))
                    {
                        stream.Position = 0;
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            string json = sr.ReadToEnd();
                            try
                            {
                                JObject systemItemsObject = JObject.Parse(json);
                                // A document without an "elements" object fails here with a null
                                // dereference and is reported as invalid format.
                                JObject objectList = systemItemsObject["elements"]["objects_list"] as JObject;

                                foreach (KeyValuePair<string, JToken> property in systemItemsObject)
                                {
                                    if (!list_object_remove.Contains(property.Key))
                                    {
                                        // The cast to string works only for scalar values; a kept
                                        // property holding an object or array throws, and the
                                        // whole call fails. Keys cannot collide because JObject
                                        // property names are unique.
                                        dict.Add(property.Key, new SystemItem(property.Key, (string)property.Value));
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                logger?.ErrorFormat("Error parsing packed json file: {0}", e);
                                throw new Exception(Properties.Resources.ErrorMessage_InvalidFormat);
                            }
                        }
                    }
                }
            }

            return dict;
        }
    }
}
