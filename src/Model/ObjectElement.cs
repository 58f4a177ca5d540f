namespace Ixmebex.KnxPanel.Model
{
    /// <summary>
    /// Links an object id to the element and function key whose function map names it.
    /// </summary>
    public class ObjectElement
    {
        public string ElementId { get; set; }
        public string Class { get; set; }
        public string FunctionKey { get; set; }
        public string Id { get; set; }
    }
}
