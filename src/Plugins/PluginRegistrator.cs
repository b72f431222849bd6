/*
 * When the plugin is loaded, registers the socket-based document retriever and application status
 * provider with the host's service registry.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.Plugins;

namespace Plugins.Socket
{
	[Plugin]
	public class PluginRegistrator
	{
		public PluginRegistrator(IServiceRegistry serviceRegistry)
		{
			serviceRegistry.RegisterInstance<IDocumentRetreiver>(new SocketDocumentRetreiver());
			serviceRegistry.RegisterInstance<IApplicationStatusProvider>(new SocketStatusProvider());
		}		
	}
}
