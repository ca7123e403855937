namespace RennoTec.Models
{
    /// <summary>
    /// A device registered to the account.
    /// </summary>
    public class Device
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
