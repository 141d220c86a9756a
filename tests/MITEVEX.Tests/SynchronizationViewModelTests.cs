/*
 * Empties the phone's local instrument tables, runs a full forced synchronisation on the main
 * thread, then checks that it ended with success, refilled at least one instrument and caused no
 * crash. The main-thread work hands its instrument count, or its exception, back to the test
 * thread through a task completion source.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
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
            using (var phone = new Phone())
            {
                var host = phone.Host;
                phone.LogIn();
                // The phone has lost its instruments since the login's synchronisation.
                using (var database = phone.Database())
                {
                    database.Execute("DELETE FROM InstrumentUser");
                    database.Execute("DELETE FROM Instrument");
                }

                // Starts as Pending, so if the end event never fires, the Succeed assertion fails.
                var status = SynchronisationStatus.Pending;
                var done = new TaskCompletionSource<int>();
                // The view model and services run on the main thread, while the test thread only
                // waits for the outcome.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        var viewModel = AppContainer.Container.Resolve<SynchronizationViewModel>(new NamedParameter("userLogin", LoggedUser.user.Login));
                        viewModel.StepConfig = SynchronizationStep.Step__all;
                        viewModel.Force = true;
                        // Attached before the run starts, so the final status is captured.
                        viewModel.OnSynchronizationEnd += endStatus => status = endStatus;
                        viewModel.RegisterEvents();
                        await viewModel.StartSynchronization();
                        viewModel.UnregisterEvents();
                        // Counted with no filtering criteria.
                        done.SetResult(await AppContainer.Container.Resolve<IInstrumentService>()
                            .GetInstrumentsCountAsync(LoggedUser.user, new List<IFilteringCriteria>()));
                    }
                    catch (Exception e)
                    {
                        // Passes the failure on, so the waiting test fails with it instead of
                        // timing out.
                        done.SetException(e);
                    }
                });
                host.WaitIdle();

                // Caps the wait at 60 seconds, so a stuck run fails instead of hanging.
                Assert.True(done.Task.Wait(TimeSpan.FromSeconds(60)), "the synchronisation did not end");
                Assert.Equal(SynchronisationStatus.Succeed, status);
                Assert.True(done.Task.Result > 0, "no local instrument after the synchronisation");
                Assert.Empty(host.Crashes);
            }
        }
    }
}
