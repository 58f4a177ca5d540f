/*
 * Turns decoded import items into communication-object records keyed by object number, then into
 * the parameter values that describe each object to the device. Retrieve runs first and can create
 * a status entry and a command entry for each item. GetParameterIdToValue then maps every entry to
 * two numbered parameters. It uses GetObjectLengthInBits to look up the bit length of each entry's
 * type.
 */
using Ixmebex.KnxPanel.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Policy;
using Knx.Ets.Sdk;

namespace Ixmebex.KnxPanel.Model
{
    public class ComObjectsToRelease
    {
        public static Dictionary<uint, ComObjectInfo> Retrieve(Dictionary<uint, ObjectItem> newObjectItems,
                                                               string languageIdentifier,
                                                               Logger logger,
                                                               System.Threading.CancellationToken cancel,
                                                               Action<int, string> progress)
        {
            logger?.InfoFormat("Language identifier = {0}", languageIdentifier);

            var comObjectInfos = new Dictionary<uint, ComObjectInfo>();

            uint step = 0;
            foreach (ObjectItem item in newObjectItems.Values)
            {
                var typeStr = item.Type;
                var typeFormatStr = item.TypeFormat;
                var statusStr = item.Status;
                var name = item.Name;
                var commandStr = item.Command;
                var status_FunctionText = item.Status_FunctionTextInfo;
                var command_FunctionText = item.Command_FunctionTextInfo;
                // Strips a dtp_ or dpt_ prefix, so "dpt_9" becomes "9". A missing type becomes
                // "0".
                if (!string.IsNullOrEmpty(typeStr))
                    typeStr = typeStr.Replace("dtp_", "").Replace("dpt_", "");
                if (string.IsNullOrEmpty(typeStr))
                    typeStr = "0";
                try
                {
                    // Convert.ToUInt16 throws on non-digit text or values above 65535. The catch
                    // below then logs the item and skips any entry it had not yet added.
                    var dpt = Convert.ToUInt16(typeStr);
                    uint? dpst = null;
                    if (!string.IsNullOrEmpty(typeFormatStr))
                        dpst = Convert.ToUInt16(typeFormatStr);

                    if (!string.IsNullOrEmpty(statusStr))
                    {
                        var status = Convert.ToUInt16(statusStr);
                        // Only an exact empty string falls back to the CTUW flags; a null flag
                        // string is kept as null.
                        var comObjectFlags = item.Status_Flags != "" ? item.Status_Flags : "CTUW";
                        // Keyed by the status object number. Dictionary.Add throws if another
                        // entry already uses that number, and the catch turns that into a logged
                        // error. The status entry gets the " Status" suffix, while the command
                        // entry keeps the plain name.
                        comObjectInfos.Add(status, new ComObjectInfo($"{name} Status", dpt, dpst, comObjectFlags, status_FunctionText));
                    }
                    if (!string.IsNullOrEmpty(commandStr))
                    {
                        var command = Convert.ToUInt16(commandStr);
                        var comObjectFlags = item.Command_Flags != "" ? item.Command_Flags : "CTUW";
                        comObjectInfos.Add(command, new ComObjectInfo(name, dpt, dpst, comObjectFlags, command_FunctionText));
                    }
                }
                catch (Exception e)
                {
                    Debug.Assert(false);
                    logger?.ErrorFormat("Error interpreting item {0} : {1}", item, e);
                }

                step++;
                // Progress is the share of items done, so item 3 of 12 reports 25. With an empty
                // input the loop body never runs, so Count is never used as a zero divisor.
                if (progress != null)
                    progress((int)((100 * step) / newObjectItems.Count), Resources.ProgressText_DeterminateParameterValues);
            }
            return comObjectInfos;
        }

        public static Dictionary<string, uint> GetParameterIdToValue(Dictionary<uint, ComObjectInfo> newComObjectsToRelease,
            Dictionary<string, uint> dptNameToLengthDictionary)
        {
            var parameterIdValue = new Dictionary<string, uint>();
            foreach (KeyValuePair<uint, ComObjectInfo> comObjectKeyValue in newComObjectsToRelease)
            {
                var comObject = comObjectKeyValue.Value;
                // Called without a subtype, so the length comes from the plain DPT-n key.
                var objectLength = GetObjectLengthInBits(dptNameToLengthDictionary, comObject.DptNumber);
                // Object number n owns two parameters: 2n+14 holds the bit length and 2n+15 the
                // DPT number. Object 3 therefore writes P-20_R-20 and P-21_R-21. Import zeroes the
                // same pair for dropped objects.
                parameterIdValue.Add(string.Format("P-{0}_R-{0}", 2 * comObjectKeyValue.Key + 14), objectLength);
                parameterIdValue.Add(string.Format("P-{0}_R-{0}", 2 * comObjectKeyValue.Key + 15), comObject.DptNumber);
            }

            return parameterIdValue;
        }

        /// <summary>
        /// Returns 0 when no key matches. It tries the exact key with a hash lookup first, then a
        /// linear case-insensitive scan, so a key spelled dpt-9 still matches DPT-9.
        /// </summary>
        private static uint GetObjectLengthInBits(Dictionary<string, uint> dptNameToLengthDictionary, uint dptNumber, uint dpstNumber = 0)
        {
            uint result = 0;
            string key;

            if (dpstNumber == 0)
            {
                if (dptNameToLengthDictionary.TryGetValue($"DPT-{dptNumber}", out result))
                    return result;

                key = dptNameToLengthDictionary.Keys.FirstOrDefault(b => b.Equals($"DPT-{dptNumber}", StringComparison.OrdinalIgnoreCase));
                if (key != null)
                    dptNameToLengthDictionary.TryGetValue(key, out result);
                return result;
            }

            // With a subtype the key takes the form DPST-9-1 for type 9, subtype 1, and is
            // searched the same two ways.
            if (dptNameToLengthDictionary.TryGetValue($"DPST-{dptNumber}-{dpstNumber}", out result))
                return result;

            key = dptNameToLengthDictionary.Keys
                .FirstOrDefault(b => b.Equals($"DPST-{dptNumber}-{dpstNumber}", StringComparison.OrdinalIgnoreCase));
            if (key != null)
                dptNameToLengthDictionary.TryGetValue(key, out result);
            return result;
        }

    }
}
