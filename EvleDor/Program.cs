using System;
using Xamarin.Forms;

namespace EvleDor
{
    /// <summary>
    /// A cooking program preset; its place in SmartCookService.Programs gives its device number.
    /// </summary>
    public class Program
    {
        public string Name { get; set; }
        public string Details { get; set; }
        public ImageSource Image { get; set; }
        public int DefaultPower { get; set; }
        public int DefaultSpeed { get; set; }
        public int DefaultTemperature { get; set; }
        public TimeSpan DefaultTimer { get; set; }
        public bool IsPowerAdjustable { get; set; }
        public bool IsTemperatureAdjustable { get; set; }
        public bool IsSpeedAdjustable { get; set; }
        public bool IsTimerAdjutable { get; set; }
        /// <summary>
        /// Plain bounds with no checks here: nothing in this class keeps the defaults within them
        /// or MinTimer below MaxTimer.
        /// </summary>
        public TimeSpan MinTimer { get; set; }
        public TimeSpan MaxTimer { get; set; }
        public int MinSpeed { get; set; }
        public int MaxSpeed { get; set; }
        public int MinTemperature { get; set; }
        public int MaxTemperature { get; set; }
    }
}
