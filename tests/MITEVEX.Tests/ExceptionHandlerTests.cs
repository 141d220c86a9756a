/*
 * Drives one handled exception through a running app: its user message must reach the screen, a
 * new log file holding the technical text must appear, and the error-log synchronisation step must
 * then send that text to the server's bug list and leave the log directory empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using MITEVEX.Exceptions;
using MITEVEX.Models;
using MITEVEX.Services;
using Xunit;

namespace MITEVEX.Tests
{
    public class ExceptionHandlerTests
    {
        [Fact]
        public async Task A_handled_exception_shows_its_message_and_leaves_a_log_the_synchronisation_sends_then_deletes()
        {
            using var _app = new Phone();
            // The files already present are recorded so that Except can single out the one this
            // exception writes, whatever earlier runs left behind.
            var logsBefore = await App.FileHelper.GetFilesFromDirectory(ExceptionHandler.DirectoryLogFiles);

            ExceptionHandler.HandleException(new CustomException("technical text", "Le texte pour l'utilisateur"));

            _app.Host.WaitIdle();
            Assert.Contains("Le texte pour l'utilisateur", _app.Host.Screen());
            List<string> logs = null;
            // The log appears some time later, so this polls every 50 ms, up to 100 times (about
            // five seconds), until the count grows; if it never grows, Single below fails.
            for (int i = 0; i < 100 && (logs == null || logs.Count == logsBefore.Count); i++)
            {
                await Task.Delay(50);
                logs = await App.FileHelper.GetFilesFromDirectory(ExceptionHandler.DirectoryLogFiles);
            }
            string log = await App.FileHelper.GetFileContentFromDirectory(logs.Except(logsBefore).Single(), ExceptionHandler.DirectoryLogFiles);
            Assert.Contains("technical text", log);

            await AppContainer.Container.Resolve<ISynchronisationService>().Synchronize("jdupont", SynchronizationStep.Step__sync_error_log);

            Assert.Empty(await App.FileHelper.GetFilesFromDirectory(ExceptionHandler.DirectoryLogFiles));
            Assert.Contains(_app.Server.Bugs, bug => bug.ToString().Contains("technical text"));
        }
    }
}
