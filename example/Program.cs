// Example host: does the host's part for the plug-in, on the stand-ins of stubs/.
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.DiagnosticResults;
using Torritix.TechHub.Plugins;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Example
{
    /// <summary>
    /// Loads the plug-in, lists its items and runs the diagnostic type and items given on the
    /// command line, e.g. Usb UsbStatus_0.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var pluginType = typeof(PcieUsbStatusDiagnosticInfo).Assembly.GetTypes()
                .Single(type => type.GetCustomAttribute<PluginAttribute>() != null);
            var plugin = pluginType.GetCustomAttribute<PluginAttribute>()!;
            Console.WriteLine($"Plug-in {plugin.Id} {plugin.Name} {plugin.Version}");

            var diagnostic = (BaseDiagnosticPlugin)Activator.CreateInstance(pluginType, new ExampleAgent())!;

            foreach (var item in diagnostic.CollectData(CancellationToken.None))
            {
                Console.WriteLine($"Item {item.DeviceItemId} ({item.Description}): {string.Join(", ", diagnostic.GetSupportedDiagnosticTypes(item.DeviceItemId!))}");
            }

            if (args.Length == 0)
            {
                Console.WriteLine("Usage: Example <Pcie|Usb> <item id>...");
                return 1;
            }

            var method = pluginType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Single(info => info.GetCustomAttribute<BaseDiagnostic.DiagnosticMethodAttribute>() != null);
            var arguments = new PcieUsbStatusDiagnosticArguments { DiagnosticType = args[0] };
            var run = (Task<List<DiagnosticsDatatypeItem<PcieUsbStatusDiagnosticResult>>>)method.Invoke(diagnostic,
                new object[] { args.Skip(1).ToList(), arguments, new ConsoleProgress(), CancellationToken.None })!;

            foreach (var result in await run)
            {
                Console.WriteLine($"Result {result.ItemId} {result.Data.DiagnosticType}: {result.Data.OverallResult?.ResultString}");
            }

            return 0;
        }

        /// <summary>
        /// The agent the example host hands the plug-in.
        /// </summary>
        private class ExampleAgent : IAgent
        {
        }

        /// <summary>
        /// Prints each update as it is reported.
        /// </summary>
        private class ConsoleProgress : IProgress<ProgressUpdate>
        {
            /// <summary>
            /// Prints one update.
            /// </summary>
            public void Report(ProgressUpdate value)
            {
                Console.WriteLine($"Progress {value.DeviceId}: {value.Result} {value.Progress}% overall {value.OverallProgress}% completed {value.IsDiagnosticCompleted}");
            }
        }
    }
}
