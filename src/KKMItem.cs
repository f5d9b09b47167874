/*
 * Holds one cash register's driver handle together with the descriptive and status fields that get
 * written to JSON.
 */
using Atol.Drivers10.Fptr;
using System;
using Newtonsoft.Json;

namespace LorreTra
{
    class KKMItem
    {
        /// <summary>
        /// Keeps the live driver object out of JSON output.
        /// </summary>
        [JsonIgnore]
        public IFptr KKM { get; set; }
        public string Name { get; set; }
        public int Model { get; set; }
        public string ModelName { get; set; }
        public string SerialNumber { get; set; }
        public string Key { get; set; }
        public int Index { get; set; }
        public bool IsConnectedToKIO { get; set; }
        public DateTime StatusUpdated { get; set; }

        public string AppVersion { get; set; }
        public string DriverVersion { get; set; }
        public string DriverFullVersion { get; set; }

        /// <summary>
        /// New items start as not connected, with a default DateTime.
        /// </summary>
        public KKMItem(IFptr KKM)
        {
            this.KKM = KKM;
            this.IsConnectedToKIO = false;
            this.StatusUpdated = new DateTime();
        }
    }
}
