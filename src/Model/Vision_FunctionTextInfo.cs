using System;
using System.Collections.Generic;
using System.Text;
using Ixmebex.KnxPanel.Model.Vision_Object;
using Knx.Ets.Sdk;
using Newtonsoft.Json.Linq;

namespace Ixmebex.KnxPanel.Model
{
    /// <summary>
    /// The function texts of one language, from the compressed JSON
    /// { "&lt;language&gt;": { "&lt;element class&gt;": { "&lt;function key&gt;": { "command": "…", "status": "…" } },
    /// "system": { "&lt;path of a system setting&gt;": { "command": "…", "status": "…" } } } }.
    /// </summary>
    public class Vision_FunctionTextInfo
    {
        /// <summary>
        /// Index of the function texts part in the export file.
        /// </summary>
        private const int FunctionTextIndex = 5;

        private JObject _texts = new JObject();

        /// <summary>
        /// Keeps the texts of the language; an empty part, or one without the language, gives none.
        /// Returns the index of the function texts part.
        /// </summary>
        public int CheckFunctionTextInfo(List<byte[]> _byteArraysInImportFile, string language, Logger logger)
        {
            _texts = new JObject();
            byte[] functionTexts = _byteArraysInImportFile[FunctionTextIndex];
            if (functionTexts.Length != 0)
            {
                try
                {
                    JObject allTexts = JObject.Parse(Encoding.UTF8.GetString(Vision_FkpFile.ZlibUncompress(functionTexts)));
                    _texts = allTexts[language] as JObject ?? new JObject();
                }
                catch (Exception e)
                {
                    logger?.ErrorFormat("Error parsing function texts: {0}", e);
                    throw new Exception(Properties.Resources.ErrorMessage_InvalidFormat);
                }
            }

            logger?.InfoFormat("Import: {0} function text sections for language {1}", _texts.Count, language);
            return FunctionTextIndex;
        }

        /// <summary>
        /// The "command" or "status" text of an element class's function key; "" when absent.
        /// </summary>
        public string GetPsoeLocalizedText(string className, string functionKey, string textType)
        {
            return GetText(_texts[className], functionKey, textType);
        }

        /// <summary>
        /// The "command" or "status" text of the system setting whose value is objectKey, looked up by
        /// that setting's path (e.g. "clock.id_time"); "" when absent.
        /// </summary>
        public string GetSystemLocalizedText(string objectKey, JObject systemSections, string textType)
        {
            List<JToken> paths = systemSections.FindTokens(objectKey);
            return paths.Count == 0 ? "" : GetText(_texts["system"], (string)paths[0], textType);
        }

        private static string GetText(JToken section, string key, string textType)
        {
            return ((section as JObject)?[key] as JObject)?[textType] is JValue text ? (string)text ?? "" : "";
        }
    }
}
