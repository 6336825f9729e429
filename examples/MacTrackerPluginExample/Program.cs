// Does the tracker's part for the Mac tracker plug-in: loads it, creates its (internal) idle monitor with
// a logger, and prints whether an assertion keeps the display awake.
// The stand-in's state: MACOS_STANDIN_PREVENT_DISPLAY_SLEEP=1|0|unavailable.
using System.Reflection;
using ManicTime.Client.Tracker.EventTracking.Publishers.ComputerUsageTracking.InactivityTracking;
using Microsoft.Extensions.Logging.Abstractions;

var plugin = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "PluginsMacMacTracker.dll"));
var type = plugin.GetTypes().Single(t => t.IsClass && typeof(IPreventIdleMonitor).IsAssignableFrom(t));
var logger = typeof(NullLogger<>).MakeGenericType(type).GetField("Instance")!.GetValue(null);
var monitor = (IPreventIdleMonitor)Activator.CreateInstance(type, logger)!;

Console.WriteLine($"display kept awake: {(monitor.GetPreventDisplayOff() ? "yes" : "no")}");
