using System;

namespace EvleDor
{
    /// <summary>
    /// A decoded status frame of the machine; Program is 1-based, 0 for none.
    /// </summary>
    public class DeviceFrame
    {
        public TimeSpan Time { get; set; }
        public int Speed { get; set; }
        public int Temperature { get; set; }
        public int Power { get; set; }
        public int Program { get; set; }
        public MachineStatus Status { get; set; }
    }
}
