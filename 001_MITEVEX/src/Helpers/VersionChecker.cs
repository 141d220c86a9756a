/*
 * Asks a resolved version service whether the app version is current. When the response code is
 * "ko", it shows a popup with the new version on the main thread and runs the callback after the
 * popup is dismissed. Any other code runs the callback at once. Exceptions are passed to
 * ExceptionHandler.
 */
using System;
using System.Threading.Tasks;

using MITEVEX.Exceptions;
using MITEVEX.Services;
using MITEVEX.Views.Version;

using Autofac;

using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms;

namespace MITEVEX.Helpers
{
	public class VersionChecker
	{
		private const string UPTODATE_KEY_RESPONSE = "ok";
		private const string OUTOFDATE_KEY_REPONSE = "ko";

		public static async Task Check(Func<Task> onPopupDismiss)
		{
			try
			{
				var version	= AppResources.APP_VERSION;
				using (var container = AppContainer.Container.BeginLifetimeScope())
				{
					var versionService	= container.Resolve<IVersionCheckerService>();
					var response		= await versionService.CheckAppVersion(version);
					var code			= response["code"];
					var reponseNewVersion = response["newversion"];

					if (OUTOFDATE_KEY_REPONSE.Equals(code))
					{
						// This is queued to the UI thread without being awaited, so Check returns
						// and the lifetime scope is disposed before the popup appears.
						Device.BeginInvokeOnMainThread(async () =>
						{
							var popup		= new VersionPopupPage(reponseNewVersion);
							popup.OnPageDismiss		+= async () =>
							{
								// Awaited here, as the catch below no longer runs by then.
								try
								{
									await onPopupDismiss.Invoke();
								}
								catch (Exception ex)
								{
									ExceptionHandler.HandleException(ex);
								}
							};
							await Application.Current.MainPage.Navigation.PushPopupAsync(popup, false);
						});
					}
					else
					{
						await onPopupDismiss();
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}
	}
}
