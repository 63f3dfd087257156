using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;

using QuaneRen.Globals.Service;


namespace QuaneRen.Globals.Remoting.Sink
{
	internal sealed class ServiceProviderFactory
	{
		private static Hashtable serverCachedServices = new Hashtable();
		private static Hashtable clientCachedServices = new Hashtable();

		private ServiceProviderFactory() { }

		public static IServiceProviderBase CreateServerCachedService(string serviceID)
		{
			lock (serverCachedServices.SyncRoot)
			{
				if (!serverCachedServices.ContainsKey(serviceID))
				{
					IServiceProviderBase service = LoadService(serviceID, true);
					serverCachedServices.Add(serviceID, service.GetType());
					return service;
				}
				return (IServiceProviderBase)Activator.CreateInstance((Type)serverCachedServices[serviceID]);
			}
		}

		public static IServiceProviderBase CreateClientCachedService(string serviceID)
		{
			lock (clientCachedServices.SyncRoot)
			{
				if (!clientCachedServices.ContainsKey(serviceID))
				{
					IServiceProviderBase service = LoadService(serviceID, false);
					clientCachedServices.Add(serviceID, service.GetType());
					return service;
				}
				return (IServiceProviderBase)Activator.CreateInstance((Type)clientCachedServices[serviceID]);
			}
		}

		private static IServiceProviderBase[] LoadAllServices()
		{
			return FactoryBase.LoadByInterface<IServiceProviderBase>();
		}

		private static IServiceProviderBase LoadService(string serviceID, bool needServerChannelService)
		{
			List<IServiceProviderBase> services = new List<IServiceProviderBase>();
			foreach (IServiceProviderBase service in LoadAllServices())
			{
				if (service.ProviderID == serviceID)
				{
					ServiceTypeAttribute serviceTypeAttribute = (ServiceTypeAttribute)Attribute.GetCustomAttribute(service.GetType(), typeof(ServiceTypeAttribute), false);
					if (!needServerChannelService || serviceTypeAttribute != null && serviceTypeAttribute.ServiceType == ServiceType.ServerChannelService)
					{
						if (needServerChannelService || serviceTypeAttribute != null && serviceTypeAttribute.ServiceType == ServiceType.ClientChannelService)
						{
							if (services.Count == 1) { throw new TypeLoadException(string.Format(CultureStrings.FoundSeveralServicesByID, serviceID)); }
							services.Add(service);
						}
					}
				}
			}
			if (services.Count == 0) { throw new TypeLoadException(string.Format(CultureStrings.ServiceNotFound, serviceID)); }
			return services[0];
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), System.Diagnostics.DebuggerNonUserCodeAttribute()]
	internal class CultureStrings
	{
		private static System.Resources.ResourceManager resourceMan;
		private static System.Globalization.CultureInfo resourceCulture;

		internal CultureStrings() { }

		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if ((resourceMan == null))
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("QuaneRen.Globals.Remoting.Sink.CultureStrings", typeof(CultureStrings).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static string CompressProviderLoadError
		{
			get
			{
				return ResourceManager.GetString("CompressProviderLoadError", resourceCulture);
			}
		}

		internal static string CompressProviderMismatch
		{
			get
			{
				return ResourceManager.GetString("CompressProviderMismatch", resourceCulture);
			}
		}

		internal static string CompressProviderNotFound
		{
			get
			{
				return ResourceManager.GetString("CompressProviderNotFound", resourceCulture);
			}
		}

		internal static string EncryptionProviderNameNotCorrect
		{
			get
			{
				return ResourceManager.GetString("EncryptionProviderNameNotCorrect", resourceCulture);
			}
		}

		internal static string EncryptionProviderNotFound
		{
			get
			{
				return ResourceManager.GetString("EncryptionProviderNotFound", resourceCulture);
			}
		}

		internal static string FoundSeveralServicesByID
		{
			get
			{
				return ResourceManager.GetString("FoundSeveralServicesByID", resourceCulture);
			}
		}

		internal static string ServiceNotFound
		{
			get
			{
				return ResourceManager.GetString("ServiceNotFound", resourceCulture);
			}
		}

		internal static string TransportHeaderInitializationVectorNotFound
		{
			get
			{
				return ResourceManager.GetString("TransportHeaderInitializationVectorNotFound", resourceCulture);
			}
		}

		internal static string TransportHeaderSessionKeyNotFound
		{
			get
			{
				return ResourceManager.GetString("TransportHeaderSessionKeyNotFound", resourceCulture);
			}
		}
	}
}
