// Stands in for ManicTime: loads the plug-in and asks it for the document and status of each typed process.
using System;
using System.Reflection;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

// Plug-in constructors register their services in this registry; Resolve below throws if a type
// was never registered, since the registry's dictionary indexer throws on an unknown key.
var registry = new ServiceRegistry();
// Builds every class in the plug-in's assembly that carries PluginAttribute, passing the registry
// as the only constructor argument, so each such class needs a constructor that takes it.
foreach (var type in typeof(Plugins.Socket.PluginRegistrator).Assembly.GetTypes())
	if (type.GetCustomAttribute<PluginAttribute>() != null)
		Activator.CreateInstance(type, registry);

var documents = registry.Resolve<IDocumentRetreiver>();
var statuses = registry.Resolve<IApplicationStatusProvider>();

string line;
// Each input line holds a process name and id, such as "firefox 1234"; ReadLine gives null at end
// of input, which ends the loop.
while ((line = Console.ReadLine()) != null)
{
	var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
	var processName = parts[0];
	// A line with fewer than two words or a non-numeric id throws here and stops the program.
	var processId = int.Parse(parts[1]);
	var document = documents.GetDocument(new ApplicationInfo { ProcessName = processName, ProcessId = processId });
	var status = statuses.GetApplicationStatus(new ActiveProcess { ProcessName = processName, ProcessId = processId }, IntPtr.Zero);
	// A null status prints as nothing after the last bar.
	Console.WriteLine(document == null
		? $"no document | {status}"
		: $"{document.Title} | {document.DocumentName} | {document.DocumentGroupName} | {document.DocumentType} | {status}");
}
