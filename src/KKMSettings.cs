/*
 * Bundles five string values for one named device configuration into a serializable record, with
 * each value editable afterward through its setter.
 */
using System;

namespace LorreTra
{
    /// <summary>
    /// Lets runtime serializers that require this attribute persist the object.
    /// </summary>
    [Serializable]
    class KKMSettings
    {
        public string Name { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string Firmware { get; set; }
        public string Settings { get; set; }

        /// <summary>
        /// Stores each argument exactly as given, with no null or format checks. There is no
        /// parameterless constructor.
        /// </summary>
        public KKMSettings(string Name, string Model, string SerialNumber, string Firmware, string Settings)
        {
            this.Name = Name;
            this.Model = Model;
            this.SerialNumber = SerialNumber;
            this.Firmware = Firmware;
            this.Settings = Settings;
        }
    }
}
