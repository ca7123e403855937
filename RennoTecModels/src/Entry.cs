namespace RennoTec.Models
{
    /// <summary>
    /// An entry for a store item, sent by EntrySender.
    /// </summary>
    public class Entry
    {
        public Entry(string provider, string item, string name, string mail)
        {
            Provider = provider;
            Item = item;
            Name = name;
            Mail = mail;
        }

        public string Provider { get; }
        public string Item { get; }
        public string Name { get; }
        public string Mail { get; }
    }
}
