/*
 * Decodes the zlib-packed JSON of an import into ObjectItem records keyed by object number.
 * DecodeObjectItems first walks elements.objects_list and builds an index from each object number
 * named in an element's function_map to that element's id, class and function key. For class
 * psoe_thermo_logic, it also indexes fields of the thermo.objects_list entry named by thermo_id.
 * It then copies the non-excluded top-level sections for system text lookups, and turns every
 * entry of items.objects_list into an ObjectItem, joined with the index, with decoded flag bits
 * and localized texts. Any failure in the parse is logged and replaced by the invalid-format
 * message.
 */
using Knx.Ets.Sdk;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ixmebex.KnxPanel.Model
{
    public class Vision_ObjectItems
    {
        /// <summary>
        /// Top-level sections left out of the object handed to GetSystemLocalizedText.
        /// </summary>
        static List<string> list_object_remove = new List<string>()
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

        /// <summary>
        /// Expects the list to have at least two entries: slot 1 holds the object data, while slot
        /// 0 is the version block read by Vision_Version.CheckVersion.
        /// </summary>
        public Dictionary<uint, ObjectItem> DecodeObjectItems(List<byte[]> _byteArraysInImportFile, Vision_FunctionTextInfo _functionText, Logger logger)
        {
            Dictionary<uint, ObjectItem> dict = new Dictionary<uint, ObjectItem>();
            // Index from object number to the element whose map names it; each number may appear
            // only once across all elements.
            Dictionary<uint, ObjectElement> objectElements = new Dictionary<uint, ObjectElement>();
            byte[] objArray = _byteArraysInImportFile[1];
            if (objArray != null && objArray.Length != 0)
            {
                byte[] decompressedBytes = Vision_FkpFile.ZlibUncompress(objArray);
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
                                JObject visionItemsObject = JObject.Parse(json);
                                // A missing "elements" or "objects_list" makes this line or the
                                // loop below throw, which ends as an invalid-format error.
                                JObject objectList = visionItemsObject["elements"]["objects_list"] as JObject;

                                // Elements are visited in document order, and each adds one index
                                // entry per non-empty value in its maps.
                                foreach (JProperty prop in objectList.AsJEnumerable())
                                {
                                    List<JObject> functionMapList = new List<JObject>();
                                    string elementId = prop.Name;
                                    // prop.First is the element's value object; its "@class"
                                    // selects the extra thermo handling below.
                                    string className = (string)prop.First["@class"];

                                    JObject functionMap = (JObject)prop.First["function_map"];
                                    functionMapList.Add(functionMap);

                                    // Second map from function key to object number. It stays
                                    // empty for every class other than psoe_thermo_logic, so the
                                    // second pass then adds nothing.
                                    JObject functionMapObject2 = new JObject();

                                    if (className == "psoe_thermo_logic")
                                    {
                                        string id = "";
                                        string thermoId = (string)prop.First["thermo_id"];
                                        if (!string.IsNullOrEmpty(thermoId))
                                        {
                                            // The thermo_id must name an entry in
                                            // thermo.objects_list; a missing section or entry
                                            // leads to a null dereference and an invalid-format
                                            // error.
                                            JObject thermoList = visionItemsObject["thermo"]["objects_list"] as JObject;
                                            JObject thermos = thermoList.Value<JObject>(thermoId);

                                            JObject thermoItem = thermos["thermo"] as JObject;

                                            string keyThermo = "idactual";
                                            string valueThermo = thermoItem.Value<string>(keyThermo);
                                            if (!string.IsNullOrEmpty(valueThermo))
                                            { 
                                                // JObject.Add throws when the name already exists,
                                                // so an "items" entry also called "idactual" or
                                                // "id_win" aborts the decode.
                                                functionMapObject2.Add(keyThermo, valueThermo);
                                            }

                                            // Every non-empty value under the thermo entry's
                                            // "items" is added under its own name.
                                            JObject thermoFunctionMap = thermoItem.Value<JObject>("items");

                                            foreach (JProperty keyTermostat in thermoFunctionMap.AsJEnumerable())
                                            {
                                                keyThermo = keyTermostat.Name;
                                                valueThermo = (string)keyTermostat.Value;
                                                if (!string.IsNullOrEmpty(valueThermo))
                                                {
                                                    functionMapObject2.Add(keyThermo, valueThermo);
                                                }
                                            }

                                            // The win_enable flag is read from the inner thermo
                                            // object, but the id_win value comes from the outer
                                            // entry.
                                            if (thermoItem.ContainsKey("win_enable"))
                                            {
                                                bool win_enable = thermoItem.Value<bool>("win_enable");
                                                if (win_enable == true)
                                                {
                                                    if (thermos.ContainsKey("id_win"))
                                                    {
                                                        id = (string)thermos["id_win"];
                                                        if (!string.IsNullOrEmpty(id))
                                                        {
                                                            functionMapObject2.Add("id_win", id);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    functionMapList.Add(functionMapObject2);

                                    // The element's own function_map is processed first, then the
                                    // thermo map, so a number used in both counts as a duplicate.
                                    foreach (var functionMapObject in functionMapList)
                                    {
                                        foreach (JProperty funMap in functionMapObject.AsJEnumerable())
                                        {
                                            string functionKey = funMap.Name;
                                            string objectId = (string)funMap.Value;
                                            // An unassigned function has an empty object id and
                                            // links no object.
                                            if (string.IsNullOrEmpty(objectId))
                                                continue;

                                            // Object numbers must be decimal text from 0 to 65535,
                                            // or Convert.ToUInt16 throws. A repeated number throws
                                            // here, but the catch below turns it into the generic
                                            // invalid-format error, so the Double Key text only
                                            // reaches the log.
                                            if (objectElements.ContainsKey(Convert.ToUInt16(objectId)))
                                            {
                                                string msg = string.Format("Double Key: {0} in FunctionMap {1}", objectId, functionMap);
                                                logger?.Error(msg);
                                                throw new Exception(msg);
                                            }

                                            ObjectElement objElem = new ObjectElement()
                                            {
                                                ElementId = elementId,
                                                Class = className,
                                                FunctionKey = functionKey,
                                                Id = objectId
                                            };
                                            // The ushort key widens to the dictionary's uint key.
                                            objectElements.Add(Convert.ToUInt16(objectId), objElem);
                                        }
                                    }
                                }

                                JObject itemList = visionItemsObject["items"]["objects_list"] as JObject;
                                JObject newVisionItemsObject = new JObject();

                                // Keeps every top-level section whose name is not excluded; the
                                // result is passed on unchanged for system text lookups.
                                foreach (KeyValuePair<string, JToken> property in visionItemsObject)
                                {
                                    if (!list_object_remove.Contains(property.Key))
                                    {
                                        newVisionItemsObject.Add(property.Key, property.Value);
                                    }
                                }

                                foreach (JProperty prop in itemList.AsJEnumerable())
                                {
                                    string objectKey = prop.Name;
                                    // Each item value supplies feedback, status, command, name,
                                    // type and typeformat as strings; a missing one gives null.
                                    string statusFeedback = (string)prop.First["feedback"];
                                    string statusObjRef = (string)prop.First["status"];
                                    string controlObjRef = (string)prop.First["command"];
                                    string name = (string)prop.First["name"];
                                    string type = (string)prop.First["type"];
                                    string typeFormat = (string)prop.First["typeformat"];
                                    // The uint cast throws when "flags" is missing or not numeric,
                                    // which fails the decode.
                                    uint flags = (uint)prop.First["flags"];

                                    Decode_Flags(flags, out string command, out string status);

                                    // An item that no element refers to gets null ElementId, Class
                                    // and FunctionKey and empty texts, unless its name marks it as
                                    // a system item.
                                    objectElements.TryGetValue(Convert.ToUInt16(objectKey), out ObjectElement objElement);
                                    string command_funtionTextInfo = "";
                                    string status_funtionTextInfo = "";

                                    if (objElement?.Class != null)
                                    {
                                        command_funtionTextInfo = _functionText.GetPsoeLocalizedText(objElement?.Class, objElement?.FunctionKey, "command");
                                        status_funtionTextInfo = _functionText.GetPsoeLocalizedText(objElement?.Class, objElement?.FunctionKey, "status");
                                    }

                                    // A name containing SYSTEM replaces any element-based texts
                                    // with system texts, even when the item is linked to an
                                    // element. A null name throws here.
                                    if (name.Contains("SYSTEM"))
                                    {
                                        command_funtionTextInfo = _functionText.GetSystemLocalizedText(objectKey, newVisionItemsObject, "command");
                                        status_funtionTextInfo = _functionText.GetSystemLocalizedText(objectKey, newVisionItemsObject, "status");
                                    }

                                    // Keys are compared after numeric conversion, so items named
                                    // "7" and "07" both become 7 and the second Add throws,
                                    // failing the decode.
                                    dict.Add(Convert.ToUInt16(objectKey), new ObjectItem()
                                    {
                                        Id = objectKey,
                                        Command = controlObjRef,
                                        Command_Flags = command,
                                        Command_FunctionTextInfo = command_funtionTextInfo,
                                        Feedback = statusFeedback,
                                        Status = statusObjRef,
                                        Status_Flags = status,
                                        Status_FunctionTextInfo = status_funtionTextInfo,
                                        Name = name,
                                        Type = type,
                                        TypeFormat = typeFormat,
                                        //logical function
                                        ElementId = objElement?.ElementId,
                                        Class = objElement?.Class,
                                        FunctionKey = objElement?.FunctionKey,
                                    });
                                }
                            }
                            catch (Exception e)
                            {
                                // Every failure in the block, including the duplicate checks
                                // above, reaches the caller only as this resource message; the
                                // details stay in the log.
                                logger?.ErrorFormat("Error parsing packed json file: {0}", e);
                                throw new Exception(Properties.Resources.ErrorMessage_InvalidFormat);
                            }
                        }
                    }
                }                
            }
            
            // A null or empty slot, or data that unpacks to nothing, returns an empty dictionary.
            return dict;
        }

        /// <summary>
        /// Splits one flag word into two letter strings: even bits 2 to 12 go to the command and
        /// odd bits 3 to 13 to the status, with letters in the order C, T, U, R, W, I. For example,
        /// 1036 sets bits 2, 3 and 10, giving command "CW" and status "C". Bits 0, 1 and above 13
        /// are ignored.
        /// </summary>
        private void Decode_Flags(uint value, out string command_flags, out string status_flags)
        {
            command_flags = "";
            status_flags = "";
            // flag communication object activated C
            if (IsBitSet(value, 2) == true)
            {
                // Inserting at the current length appends the letter.
                command_flags = command_flags.Insert(command_flags.Length, "C");
            }

            if (IsBitSet(value, 3) == true)
            {
                status_flags = status_flags.Insert(status_flags.Length, "C");
            }
            // flag transmit command T
            if (IsBitSet(value, 4) == true)
            {
                command_flags = command_flags.Insert(command_flags.Length, "T");
            }

            if (IsBitSet(value, 5) == true)
            {
                status_flags = status_flags.Insert(status_flags.Length, "T");
            }
            // update command U
            if (IsBitSet(value, 6) == true)
            {
                command_flags = command_flags.Insert(command_flags.Length, "U");
            }

            if (IsBitSet(value, 7) == true)
            {
                status_flags = status_flags.Insert(status_flags.Length, "U");
            }
            // read R
            if (IsBitSet(value, 8) == true)
            {
                command_flags = command_flags.Insert(command_flags.Length, "R");
            }

            if (IsBitSet(value, 9) == true)
            {
                status_flags = status_flags.Insert(status_flags.Length, "R");
            }
            // write W
            if (IsBitSet(value, 10) == true)
            {
                command_flags = command_flags.Insert(command_flags.Length, "W");
            }

            if (IsBitSet(value, 11) == true)
            {
                status_flags = status_flags.Insert(status_flags.Length, "W");
            }
            // read on init I
            if (IsBitSet(value, 12) == true)
            {
                command_flags = command_flags.Insert(command_flags.Length, "I");
            }

            if (IsBitSet(value, 13) == true)
            {
                status_flags = status_flags.Insert(status_flags.Length, "I");
            }
        }

        /// <summary>
        /// Tests bit pos of b, counting from 0 at the least significant bit; callers use positions
        /// 2 to 13.
        /// </summary>
        private bool IsBitSet(uint b, int pos)
        {
            return ((b & (1 << pos)) != 0);
        }
    }
}
