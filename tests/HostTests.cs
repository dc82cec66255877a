using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Panacea.Controls;
using PanaceaLib;
using PanaceaLib.Implementations.ServerCommunication;
using PanaceaLib.Services;
using Xunit;

namespace Panacea.Tests
{
    [Collection("server")]
    public class HostTests
    {
        private readonly StandInServer _server;

        public HostTests(StandInServer server)
        {
            _server = server;
            Host.HospitalServer = new ServerCommunicator(server.Url);
            Host.SetUser(null).Wait();
        }

        internal static async Task<string> Login(string email, string password)
        {
            string error = null;
            await Host.LoginUserWithCredentials(email, password, () => { }, e => error = e);
            return error;
        }

        [Fact]
        public async Task AnonymousStartRegistersAnAnonymousUser()
        {
            var result = await Host.HospitalServer.GetObject<RegisterResponse>("register_user/",
                AccountTests.Fields("is_anonymous", "1"));
            await Host.SetUser(new User { ID = result.Result.Id, IsAnonymous = true });

            Assert.True(result.Success);
            Assert.NotNull(Host.User.ID);
            Assert.True((await Host.HospitalServer.GetObject<List<Service>>("billing/get_user_services/")).Success);
            var credentials = await Host.HospitalServer.GetObject<User>("update_credentials/", AccountTests.Fields(
                "old_password", "", "e_mail", Guid.NewGuid().ToString("N") + "@example.org", "password", "975310"));
            Assert.True(credentials.Success, credentials.Error);
        }

        [Fact]
        public async Task SignInByEmailOrDateOfBirthAndRefuseAWrongPassword()
        {
            User signedIn = null;
            EventHandler<User> loggedIn = (sender, user) => signedIn = user;
            Host.UserLoggedIn += loggedIn;
            Assert.Null(await Login("maria@example.org", "482913"));
            Host.UserLoggedIn -= loggedIn;
            Assert.Equal("1001", signedIn.ID);
            Assert.Contains(signedIn.ActiveServices, s => s.Plugin == "Television");

            await Host.LogoutUser();
            var called = false;
            await Host.LoginUserWithCredentials(new DateTime(1980, 5, 14), "482913", () => called = true, null);
            Assert.True(called);
            Assert.Equal("maria@example.org", Host.User.Email);

            await Host.LogoutUser();
            Assert.NotNull(await Login("maria@example.org", "000000"));
            Assert.Null(Host.User.ID);
        }

        [Fact]
        public async Task ChangePasswordAnswersTheNewPassword()
        {
            var registered = await Host.HospitalServer.GetObject<RegisterResponse>("register_user/", AccountTests.Fields(
                "first_name", "Anna", "last_name", "Test", "date_of_birth", "1991-02-03",
                "e_mail", "anna.change@example.org", "telephone", "1",
                "security_question", "What is the name of your first pet?", "security_answer", "Max"));
            Assert.Null(await Login("anna.change@example.org", registered.Result.Password));

            dynamic hash = await Host.HospitalServer.GetObject("change_password/", AccountTests.Fields(
                "e_mail", Host.User.Email, "date_of_birth", Host.User.DateOfBirth.ToString("yyyy-MM-dd")), true, cacheResult: true);
            string password = hash.password.Value;

            await Host.LogoutUser();
            Assert.NotNull(await Login("anna.change@example.org", registered.Result.Password));
            Assert.Null(await Login("anna.change@example.org", password));
        }

        [Fact]
        public async Task AccountPageGetsTheUsersServicesAndHistory()
        {
            await Login("maria@example.org", "482913");

            var services = await Host.HospitalServer.GetObject<List<Service>>("billing/get_user_services/");
            Host.User.Services = services.Result;
            var history = await Host.HospitalServer.GetObject<List<Ledger>>("billing/get_payment_history/");

            Assert.Contains(Host.User.Services, s => s.Name == "Phone");
            Assert.DoesNotContain(Host.User.ActiveServices, s => s.Name == "Phone");
            Assert.Contains(Host.User.ActiveServices, s => s.Name == "TV");
            Assert.Contains(history.Result, l => l.PackageItem == null && l.Services.Any(s => s.Name == "Phone"));
        }

        [Fact]
        public async Task ServerRefusesWithItsMessage()
        {
            var response = await Host.HospitalServer.GetObject<List<Service>>("billing/get_user_services/");

            Assert.False(response.Success);
            Assert.False(string.IsNullOrEmpty(response.Error));
            await Assert.ThrowsAsync<InvalidOperationException>(() => Host.HospitalServer.GetObject("billing/get_user_services/"));
        }

        [Fact]
        public async Task UnreachableServerUsesTheCacheOnlyWhenAllowed()
        {
            var other = new StandInServer();
            var communicator = Host.HospitalServer;
            Assert.True((await communicator.GetObject<object>("get_terminal_info/", null, null, true)).Success);
            other.Dispose();

            Assert.True((await communicator.GetObject<object>("get_terminal_info/", null, true)).Success);
            await Assert.ThrowsAsync<HttpRequestException>(() => communicator.GetObject<object>("get_terminal_info/"));
            string error = null;
            await Host.LoginUserWithCredentials("maria@example.org", "482913", null, e => error = e);
            Assert.NotNull(error);
            Assert.Null(Host.User.ID);
        }

        [Fact]
        public async Task UserFileIsWrittenAndReadBack()
        {
            await Host.SetUser(new User { ID = "42", Email = "saved@example.org" });
            var saved = File.ReadAllText(Host.UserFile);
            await Host.SetUser(null);
            Assert.False(File.Exists(Host.UserFile));

            File.WriteAllText(Host.UserFile, saved);
            await Host.RestoreUserFile();

            Assert.Equal("42", Host.User.ID);
            Assert.Equal("saved@example.org", Host.User.Email);
        }
    }
}
