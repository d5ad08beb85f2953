// Stand-in for the host's SDK and the machine's device manager: the devices are read from the
// file that the environment variable DEVICE_LIST names, one a line:
// DeviceKey<TAB>PnPClass<TAB>ProblemCode<TAB>Name
using System;
using System.Collections.Generic;
using System.IO;

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers
{
    /// <summary>
    /// Lists the machine's devices.
    /// </summary>
    public static class DeviceEnumeration
    {
        /// <summary>
        /// One device of the machine.
        /// </summary>
        public class DeviceInformation
        {
            /// <summary>
            /// The device's name.
            /// </summary>
            public string? Name { get; set; }

            /// <summary>
            /// The device's setup class, e.g. USB, Net or Bluetooth.
            /// </summary>
            public string? PnPClass { get; set; }

            /// <summary>
            /// The device's problem code; 0 when it works.
            /// </summary>
            public int ProblemCode { get; set; }
        }

        /// <summary>
        /// Adds each device of the enumerator (e.g. PCI or USB) to the dictionary, keyed by its
        /// instance id; adds nothing when DEVICE_LIST names no file.
        /// </summary>
        public static void GetAllDevInfoForEnumerator(string enumerator, Dictionary<string, DeviceInformation> devices)
        {
            var path = Environment.GetEnvironmentVariable("DEVICE_LIST");

            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return;
            }

            foreach (var line in File.ReadLines(path))
            {
                var fields = line.Split('\t', 4);

                if (fields.Length == 4 && fields[0].StartsWith(enumerator + "\\", StringComparison.OrdinalIgnoreCase))
                {
                    devices[fields[0]] = new DeviceInformation { PnPClass = fields[1], ProblemCode = int.Parse(fields[2]), Name = fields[3] };
                }
            }
        }
    }
}
