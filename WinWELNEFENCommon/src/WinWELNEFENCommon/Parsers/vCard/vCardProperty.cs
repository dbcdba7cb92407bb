namespace WinWELNEFENCommon.Parsers.vCard
{
    /// <summary>
    /// A line of a contact card that has no member of its own on vCard (URL, LABEL, NOTE...): its
    /// name without group prefix, and its value unescaped.
    /// </summary>
    public class vCardProperty
    {
        public vCardProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }
}
