// Does the tracker's part for the script plug-in: loads it, creates its document retriever and status
// provider, asks them about the process named on the command line and prints the answers.
using System.Reflection;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: ScriptPluginExample PROCESS_NAME");
    return 2;
}

var plugin = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "PluginsScript.dll"));
var dir = Path.GetDirectoryName(plugin.Location)!;
var retriever = plugin.GetTypes()
    .Where(t => t.GetCustomAttribute<DocumentRetreiverAttribute>() != null && typeof(IDocumentRetreiver).IsAssignableFrom(t))
    .Select(t => (IDocumentRetreiver)Activator.CreateInstance(t, dir)!)
    .Single();
var statusProvider = plugin.GetTypes()
    .Where(t => typeof(IApplicationStatusProvider).IsAssignableFrom(t))
    .Select(t => (IApplicationStatusProvider)Activator.CreateInstance(t)!)
    .Single();

var document = retriever.GetDocument(new ApplicationInfo(args[0]));
Console.WriteLine(document == null ? "no document" : $"document: {document.Name} ({document.PathOrUrl})");
Console.WriteLine($"status: {statusProvider.GetApplicationStatus(new ActiveProcess(args[0]), 0)}");
return 0;
