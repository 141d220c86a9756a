using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using AndroidHost;
using Autofac;
using MITEVEX.Droid;
using MITEVEX.Models;
using MITEVEX.Services;
using MITEVEX.ViewModels;
using MITEVEX.ViewModels.Filtering;
using Xamarin.Forms;
using Xunit;

namespace MITEVEX.Tests
{
    /// <summary>
    /// A synchronisation run through the view model of the synchronisation popup, against the
    /// replacement server.
    /// </summary>
    public class SynchronizationViewModelTests
    {
        [Fact]
        public void SynchronizationEndsWithSuccessAndFillsTheLocalInstruments()
        {
            string data = Path.Combine(Path.GetTempPath(), "mitevex-sync-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MITEVEX_DATA_DIR", data);
            try
            {
                using (var host = new Host(() => new MainActivity()))
                {
                    host.Start();
                    // The user logs in online, on a phone whose local database is empty.
                    host.Back();
                    host.Type(1, "jdupont");
                    host.Type(2, "dupont123");
                    host.Tap("md-done");

                    var status = SynchronisationStatus.Pending;
                    var done = new TaskCompletionSource<int>();
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            var viewModel = AppContainer.Container.Resolve<SynchronizationViewModel>(new NamedParameter("userLogin", LoggedUser.user.Login));
                            viewModel.StepConfig = SynchronizationStep.Step__all;
                            viewModel.Force = true;
                            viewModel.OnSynchronizationEnd += endStatus => status = endStatus;
                            viewModel.RegisterEvents();
                            await viewModel.StartSynchronization();
                            viewModel.UnregisterEvents();
                            done.SetResult(await AppContainer.Container.Resolve<IInstrumentService>()
                                .GetInstrumentsCountAsync(LoggedUser.user, new List<IFilteringCriteria>()));
                        }
                        catch (Exception e)
                        {
                            done.SetException(e);
                        }
                    });
                    host.WaitIdle();

                    Assert.True(done.Task.Wait(TimeSpan.FromSeconds(60)), "the synchronisation did not end");
                    Assert.Equal(SynchronisationStatus.Succeed, status);
                    Assert.True(done.Task.Result > 0, "no local instrument after the synchronisation");
                    Assert.Empty(host.Crashes);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MITEVEX_DATA_DIR", null);
                SQLite.SQLiteAsyncConnection.ResetPool();
                Directory.Delete(data, true);
            }
        }
    }
}
