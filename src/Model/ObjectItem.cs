namespace Ixmebex.KnxPanel.Model
{
    /// <summary>
    /// One item of the objects section of an import: its status and command object numbers with
    /// their flags and function texts, its type, and the element function that uses it.
    /// </summary>
    public class ObjectItem
    {
        public string Id { get; set; }
        public string Command { get; set; }
        public string Command_Flags { get; set; }
        public string Command_FunctionTextInfo { get; set; }
        public string Feedback { get; set; }
        public string Status { get; set; }
        public string Status_Flags { get; set; }
        public string Status_FunctionTextInfo { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string TypeFormat { get; set; }
        public string ElementId { get; set; }
        public string Class { get; set; }
        public string FunctionKey { get; set; }

        /// <summary>
        /// True when every property of both items is equal.
        /// </summary>
        public bool IsEqual(ObjectItem other)
        {
            return other != null
                && Id == other.Id
                && Command == other.Command
                && Command_Flags == other.Command_Flags
                && Command_FunctionTextInfo == other.Command_FunctionTextInfo
                && Feedback == other.Feedback
                && Status == other.Status
                && Status_Flags == other.Status_Flags
                && Status_FunctionTextInfo == other.Status_FunctionTextInfo
                && Name == other.Name
                && Type == other.Type
                && TypeFormat == other.TypeFormat
                && ElementId == other.ElementId
                && Class == other.Class
                && FunctionKey == other.FunctionKey;
        }
    }
}
