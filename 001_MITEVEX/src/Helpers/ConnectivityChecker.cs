/*
 * Reports whether the app can reach its server by combining the device's network state with a
 * reachability probe of the configured server host. GetStatus probes the server at most once every
 * five seconds and otherwise reuses the last result. On the first call, or whenever the status
 * changes, it broadcasts the new status through MessagingCenter under "NetworkStatus".
 */
using System;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity;
using MITEVEX.Constants;
using Xamarin.Forms;


namespace MITEVEX.Helpers
{
	public class ConnectivityChecker : IConnectivityChecker
	{
		private static ConnectivityChecker _instance;
		private ConnectivityCheckerStatus _previousStatus = ConnectivityCheckerStatus.UNDEFINED;
		/// <summary>
		/// Starting at 1970 makes the first GetStatus call always probe.
		/// </summary>
		private DateTime _lastCheckWebserviceOnline = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		/// <summary>
		/// Number of seconds a probe result is reused.
		/// </summary>
		private readonly int _statusValidity = 5;

		private ConnectivityChecker()
		{
			
		}

		public static ConnectivityChecker Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new ConnectivityChecker();
				}
				return _instance;
			}
		}
		
		public ConnectivityCheckerStatus GetStatus()
		{
			ConnectivityCheckerStatus status;
			if (!CrossConnectivity.IsSupported)
			{
				// Platforms without the plugin are treated as online.
				status = ConnectivityCheckerStatus.ONLINE;
			}
			else if (!CrossConnectivity.Current.IsConnected)
			{
				status = ConnectivityCheckerStatus.OFFLINE;
			}
			else if (_lastCheckWebserviceOnline.AddSeconds(_statusValidity) < DateTime.UtcNow)
			{
				status = CheckWebserviceAccess();
				_lastCheckWebserviceOnline = DateTime.UtcNow;
			}
			else
			{
				status = _previousStatus;
			}

			if (ConnectivityCheckerStatus.UNDEFINED.Equals(_previousStatus) || !_previousStatus.Equals(status))
			{
				MessagingCenter.Send(Instance, "NetworkStatus", status);
				_previousStatus = status;
			}

			return status;
		}

		public ConnectivityCheckerStatus CheckWebserviceAccess()
		{
			string hostUrl = EnvironmentConstants.SERVER_URL;
			var port = 443;
			hostUrl = hostUrl.Replace("/v2", String.Empty);

			if (hostUrl.Contains("3000"))
			{
				var parts = hostUrl.Replace("http://", String.Empty).Split(':');
				hostUrl = parts[0];
				port = int.Parse(parts[1]);
			}

			var result = Task.Run(async () =>
			{
				// The probe times out after 5000 ms.
				return await CrossConnectivity.Current.IsRemoteReachable(hostUrl, port, 5000);
			});
			result.Wait();
			if (!result.Result)
			{
				return ConnectivityCheckerStatus.WEBSERVER_UNAVAILABLE;
			}
			return ConnectivityCheckerStatus.ONLINE;
		}

		public bool IsConnected()
		{
			return ConnectivityCheckerStatus.ONLINE.Equals(GetStatus());
		}
	}
}
