namespace EvleDor
{
    /// <summary>
    /// A machine found by a scan, or the one connected; Address is its identity.
    /// </summary>
    public class TorratecDevice
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public bool IsPaired { get; set; }

        public string FullName => string.IsNullOrEmpty(Name) ? Address : $"{Name} ({Address})";
    }
}
