using System;
using System.Runtime.Serialization;

namespace WDOrionAPI.Serializable
{
    /// <summary>
    /// Model, serial number, name and firmware version of the device.
    /// </summary>
    [DataContract]
    public class SystemInformation
    {
        [DataMember(Name = "model_name")]
        public string ModelName { get; set; }

        [DataMember(Name = "serial_number")]
        public string SerialNumber { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "firmware_version")]
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Reads a firmware version text by its first four numbers, so "04.01.02-417" is 4.1.2.417;
        /// false for a text that gives no version.
        /// </summary>
        public static bool TryParseVersion(string text, out Version version)
        {
            string[] numbers = (text ?? string.Empty).Split(new char[] { '.', '-' }, StringSplitOptions.RemoveEmptyEntries);
            if (numbers.Length >= 4)
            {
                text = string.Format("{0}.{1}.{2}.{3}", numbers[0], numbers[1], numbers[2], numbers[3]);
            }
            return Version.TryParse(text, out version);
        }
    }
}
