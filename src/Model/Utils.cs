/*
 * Helper routines for the import: string cleanup, extraction of the trailing reference part from
 * an underscore-separated id, a guard against read-only projects, and a comparison of two decoded
 * object maps. GetDifferences classifies each current object item as removed, unchanged or changed
 * against the new map. It then asks the device which group addresses are connected to the affected
 * object numbers, so only objects that still have connections produce a user-facing message.
 */
using Knx.Ets.Sdk;
using Knx.Ets.Sdk.Project;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Ixmebex.KnxPanel.Model
{
    public class Utils
    {
        public static string RemoveInvalidCharacters(string input)
        {
            if (string.IsNullOrEmpty(input))
                return null;

            // Remove Invalid Characters
            string output = "";
            // Each match is a run of characters outside the set , : . ; # ' < > \ / * ? " |, so
            // joining the runs drops those characters: "a:b/c" gives "abc". Input made only of
            // such characters returns an empty string, while null or empty input returns null.
            for (Match m = Regex.Match(input, @"[^,:.;#\'<>\\/*?\""|]+", RegexOptions.IgnoreCase); m.Success; m = m.NextMatch())
            {
                // The pattern has no capture groups, so Groups holds only the whole match and each
                // run is appended once.
                output = m.Groups.Cast<object>().Aggregate(output, (current, matchItem) => current + matchItem);
            }

            return output;
        }

        internal static string GetParameterRefUniquePart(string p)
        {
            if (string.IsNullOrEmpty(p))
                return null;

            string[] splitted = p.Split('_');

            // The last segment is never a candidate for j, because both branches look at a later
            // segment.
            for (var j = 0; j < (splitted.Length - 1); j++)
            {
                // For a given j this case is tried before the pair case, but an earlier P-/UP- and
                // R- pair still returns first: "A_MD-1_P-2_R-3" gives "MD-1_P-2_R-3", while
                // "P-1_R-2_MD-3_P-4_R-5" gives "P-1_R-2".
                if ((splitted[j].StartsWith("MD-")) && ((splitted[splitted.Length - 2].StartsWith("P-")) || (splitted[splitted.Length - 2].StartsWith("UP-"))) && (splitted[splitted.Length - 1].StartsWith("R-")))
                {
                    var sb = new StringBuilder();
                    for (var i = j; i < splitted.Length - 1; i++)
                    {
                        sb.AppendFormat("{0}_", splitted[i]);
                    }

                    sb.Append(splitted[splitted.Length - 1]);
                    return sb.ToString();
                }
                else if (((splitted[j].StartsWith("P-")) || (splitted[j].StartsWith("UP-"))) && (splitted[j + 1].StartsWith("R-")))
                {
                    return string.Format("{0}_{1}", splitted[j], splitted[j + 1]);
                }
            }

            // Reached for a single segment or when no segment fits either pattern.
            return null;
        }

        /// <summary>
        /// Throws when the project accepts no changes, so nothing is written to it.
        /// </summary>
        internal static void CheckETSFileAccess(Project project, Logger logger)
        {
            if (project.IsReadOnly)
            {
                string msg = string.Format("Project {0} is read-only: the device can't be changed", project.Name);
                logger?.Error(msg);
                throw new Exception(msg);
            }
        }

        /// <summary>
        /// Only keys of currentObjectItems are visited; items that appear only in newObjectItems
        /// produce nothing. Status and Command hold numeric object numbers that are sorted into the
        /// three lists.
        /// </summary>
        internal static List<string> GetDifferences(Dictionary<uint, ObjectItem> currentObjectItems,
            Dictionary<uint, ObjectItem> newObjectItems, DeviceWrapper device, Logger logger, out List<uint> comObjectUnchanged)
        {
            List<string> differences = new List<string>();

            List<uint> comObjectIDsChanged = new List<uint>();
            List<uint> comObjectIDsDeleted = new List<uint>();
            comObjectUnchanged = new List<uint>();
            ObjectItem newItem;

            foreach (var itemCur in currentObjectItems)
            {
                // When the key is missing, TryGetValue sets newItem to null, so a value from the
                // previous iteration never carries over.
                newObjectItems.TryGetValue(itemCur.Key, out newItem);
                try
                {
                    if (newItem == null)
                    {
                        logger?.InfoFormat(string.Format("Id {0} not used in new configuration", itemCur.Key));
                        if (!string.IsNullOrEmpty(itemCur.Value.Status))
                            comObjectIDsDeleted.Add(Convert.ToUInt16(itemCur.Value.Status));

                        if (!string.IsNullOrEmpty(itemCur.Value.Command))
                            comObjectIDsDeleted.Add(Convert.ToUInt16(itemCur.Value.Command));

                    }
                    else
                    {
                        if (itemCur.Value.IsEqual(newItem))
                        {
                            if (!string.IsNullOrEmpty(itemCur.Value.Status))
                                comObjectUnchanged.Add(Convert.ToUInt16(itemCur.Value.Status));

                            if (!string.IsNullOrEmpty(itemCur.Value.Command))
                                comObjectUnchanged.Add(Convert.ToUInt16(itemCur.Value.Command));

                            logger?.InfoFormat(string.Format("No differences for Id {0} in current and in new configuration", itemCur.Key));
                        }
                        else
                        {
                            logger?.InfoFormat(string.Format("Differences for Id {0} in current {1} and in new configuration {2}", itemCur.Key, itemCur, newItem));
                            if (!string.IsNullOrEmpty(itemCur.Value.Status))
                                comObjectIDsChanged.Add(Convert.ToUInt16(itemCur.Value.Status));

                            if (!string.IsNullOrEmpty(itemCur.Value.Command))
                                comObjectIDsChanged.Add(Convert.ToUInt16(itemCur.Value.Command));
                        }
                    }
                }
                catch (Exception e)
                {
                    // A Status or Command that is not a number from 0 to 65535 makes
                    // Convert.ToUInt16 throw. The item is then logged with both versions and
                    // skipped, and any number already added for it stays in its list.
                    logger?.WarnFormat(string.Format("Id {0} got error {1}", itemCur.Key, e.Message));
                    string jsonCurrent = JsonConvert.SerializeObject(itemCur, Formatting.Indented);
                    logger?.WarnFormat("Current item with Id {0} : {1}", itemCur.Key, jsonCurrent);

                    string jsonNew = JsonConvert.SerializeObject(newItem, Formatting.Indented);
                    logger?.WarnFormat("New item with Id {0} : {1}", itemCur.Key, jsonNew);
                }
            }

            // Changed objects are reported before deleted ones, each group in ascending number; an
            // object with no connected group address gives no message.
            foreach (var o in comObjectIDsChanged.OrderBy(b => b))
            {
                IEnumerable<string> gas = device.GetConnectedGroupAddresses(o);
                string connections = string.Join(", ", gas);
                if (!string.IsNullOrEmpty(connections))
                    differences.Add(string.Format(Properties.Resources.Text_GroupObjectWithConnections_Change, o, connections));
            }

            foreach (var o in comObjectIDsDeleted.OrderBy(b => b))
            {
                IEnumerable<string> gas = device.GetConnectedGroupAddresses(o);
                string connections = string.Join(", ", gas);
                if (!string.IsNullOrEmpty(connections))
                    differences.Add(string.Format(Properties.Resources.Text_GroupObjectWithConnections_Delete, o, connections));
            }

            foreach(var d in differences)
            {
                logger?.Info(d);
            }

            return differences;
        }
    }
}
