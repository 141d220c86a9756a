/*
 * Connectivity statuses, plus a checker that returns a status, a web-service probe result, or a
 * bool.
 */
namespace MITEVEX.Helpers
{
	public enum ConnectivityCheckerStatus
	{
			ONLINE,
			OFFLINE,
			WEBSERVER_UNAVAILABLE,
			UNDEFINED
	}
	public interface IConnectivityChecker
	{
		ConnectivityCheckerStatus GetStatus();
		ConnectivityCheckerStatus CheckWebserviceAccess ();
		bool IsConnected();
	}
}
