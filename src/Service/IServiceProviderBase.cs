namespace QuaneRen.Globals.Service
{
	/// <summary>
	/// A service that ServiceProviderFactory can find by its id among the loaded classes.
	/// </summary>
	public interface IServiceProviderBase
	{
		string ProviderID { get; }
	}
}
