using System;


namespace QuaneRen.Globals.Service
{
	public enum ServiceType
	{
		ServerChannelService,
		ClientChannelService
	}

	/// <summary>
	/// Marks the side of the channel a service is for; a service without it is found by no lookup.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ServiceTypeAttribute : Attribute
	{
		private ServiceType serviceType;

		public ServiceTypeAttribute(ServiceType serviceType)
		{
			this.serviceType = serviceType;
		}

		public ServiceType ServiceType { get { return this.serviceType; } }
	}
}
