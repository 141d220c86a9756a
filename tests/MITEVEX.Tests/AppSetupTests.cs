using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using Autofac.Core;
using MITEVEX.Models;
using Xamarin.Forms;
using Xunit;

namespace MITEVEX.Tests
{
    public class AppSetupTests
    {
        [Fact]
        public void The_start_builds_the_container_and_the_database_and_every_registered_type_resolves()
        {
            using var _app = new Phone();
            List<string> tables;
            using (var connection = _app.Database())
            {
                tables = connection.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = 'table'");
            }
            foreach (string table in Phone.Tables)
            {
                Assert.Contains(table, tables);
            }
            // A started app leaves "6" in database.version next to the database.
            Assert.Equal("6", File.ReadAllText(Path.Combine(_app.DataFolder, "database.version")));

            // Screen models are made for a logged user.
            LoggedUser.user = new User { Login = "jdupont", FirstName = "Jean", LastName = "DUPONT", Roles = new List<Role>() };
            // The values the pages pass when they resolve (their navigation, the instrument shown...).
            var pageValues = new ResolvedParameter(
                (parameter, context) => !context.IsRegistered(parameter.ParameterType),
                (parameter, context) => parameter.ParameterType == typeof(INavigation) ? new NavigationPage(new ContentPage()).Navigation
                    : parameter.ParameterType == typeof(string) ? "" : Activator.CreateInstance(parameter.ParameterType));
            // Every typed service registered, each type once, however many registrations expose
            // it.
            var services = AppContainer.Container.ComponentRegistry.Registrations
                .SelectMany(r => r.Services).OfType<TypedService>().Select(s => s.ServiceType).Distinct().ToList();
            // Guards against a near-empty container, where the loop below would pass with almost
            // nothing checked.
            Assert.True(services.Count > 40);
            foreach (var service in services)
            {
                // pageValues fills only parameters whose type the container itself cannot provide.
                Assert.NotNull(AppContainer.Container.Resolve(service, pageValues));
            }
        }
    }
}
