// Stand-in for ManicTime's Finkit.ManicTime.Shared.Plugins assembly: the plug-in attribute and the host's service registry.
using System;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared.Plugins
{
	[AttributeUsage(AttributeTargets.Class)]
	public class PluginAttribute : Attribute
	{
	}

	public interface IServiceRegistry
	{
		void RegisterInstance<T>(T instance);
	}

	public class ServiceRegistry : IServiceRegistry
	{
		readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

		public void RegisterInstance<T>(T instance)
		{
			_instances[typeof(T)] = instance;
		}

		public T Resolve<T>()
		{
			return (T)_instances[typeof(T)];
		}
	}
}
