using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Panacea.Controls;
using PanaceaLib;
using Xunit;

namespace Panacea.Tests
{
    /// <summary>
    ///     The calls of RegisterControl, ForgotPassword, UpdateAccountPage and UpdateUserCredentials, with their fields.
    /// </summary>
    [Collection("server")]
    public class AccountTests
    {
        internal static List<KeyValuePair<string, string>> Fields(params string[] pairs)
        {
            return Enumerable.Range(0, pairs.Length / 2)
                .Select(i => new KeyValuePair<string, string>(pairs[2 * i], pairs[2 * i + 1])).ToList();
        }

        internal static async Task SignIn(string email, string password)
        {
            Assert.Null(await HostTests.Login(email, password));
        }

        private static async Task<RegisterResponse> Register(string email)
        {
            var response = await Host.HospitalServer.GetObject<RegisterResponse>("register_user/", Fields(
                "first_name", "Eleni", "last_name", "Test", "date_of_birth", "1990-02-03", "e_mail", email,
                "telephone", "2100000000", "security_question", "What is the name of your first pet?", "security_answer", "Max"));
            Assert.True(response.Success, response.Error);
            return response.Result;
        }

        private static string NewEmail()
        {
            return Guid.NewGuid().ToString("N") + "@example.org";
        }

        [Fact]
        public async Task RegisteredUserSignsInWithTheGivenPassword()
        {
            var email = NewEmail();
            var registered = await Register(email);
            await SignIn(email, registered.Password);
            Assert.Equal(registered.Id, Host.User.ID);
            Assert.Equal("Eleni", Host.User.FirstName);
        }

        [Fact]
        public async Task RecoveredPasswordSignsIn()
        {
            var email = NewEmail();
            var registered = await Register(email);
            var question = await Host.HospitalServer.GetObject<SecurityQuestion>("get_security_question/", Fields("e_mail", email));
            Assert.Equal("What is the name of your first pet?", question.Result.Question);
            var recovered = await Host.HospitalServer.GetObject<RegisterResponse>("recover_password/",
                Fields("e_mail", email, "security_answer", "max"));
            Assert.True(recovered.Success, recovered.Error);
            Assert.Equal(registered.Id, recovered.Result.Id);
            await SignIn(email, recovered.Result.Password);
            Assert.Equal(registered.Id, Host.User.ID);
        }

        [Fact]
        public async Task WrongSecurityAnswerIsRefused()
        {
            var response = await Host.HospitalServer.GetObject<RegisterResponse>("recover_password/",
                Fields("date_of_birth", "1980-05-14", "security_answer", "Felix"));
            Assert.False(response.Success);
            Assert.Equal("Wrong answer", response.Error);
        }

        [Fact]
        public async Task UpdateAccountChangesTheDetails()
        {
            var email = NewEmail();
            await SignIn(email, (await Register(email)).Password);
            var response = await Host.HospitalServer.GetObject<User>("update_user/", Fields(
                "first_name", "Anna", "last_name", "Other", "date_of_birth", "1991-03-04", "telephone", "2109999999"));
            Assert.True(response.Success, response.Error);
            Assert.Equal("Anna", response.Result.FirstName);
            Assert.Equal(new DateTime(1991, 3, 4), response.Result.DateOfBirth);
            Assert.Equal("2109999999", response.Result.Telephone);
            var changed = new List<string>();
            Assert.IsAssignableFrom<INotifyPropertyChanged>(Host.User).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            Host.User.FirstName = response.Result.FirstName;
            Host.User.Telephone = response.Result.Telephone;
            Assert.Equal(new[] { "FirstName", "Telephone" }, changed);
        }

        [Fact]
        public async Task UpdateCredentialsChangesEmailAndPassword()
        {
            var email = NewEmail();
            var registered = await Register(email);
            await SignIn(email, registered.Password);
            var newEmail = NewEmail();
            var response = await Host.HospitalServer.GetObject<User>("update_credentials/",
                Fields("old_password", registered.Password, "e_mail", newEmail, "password", "246810"));
            Assert.True(response.Success, response.Error);
            await Host.LogoutUser();
            await SignIn(newEmail, "246810");
            Assert.Equal(registered.Id, Host.User.ID);
            var taken = await Host.HospitalServer.GetObject<User>("update_credentials/",
                Fields("old_password", "246810", "password", (await Register(NewEmail())).Password));
            Assert.False(taken.Success);
            Assert.True((await Host.HospitalServer.GetObject<User>("update_credentials/", Fields("old_password", "246810", "password", "482913"))).Success);
            Assert.False((await Host.HospitalServer.GetObject<User>("update_user/", Fields("date_of_birth", "1980-05-14"))).Success);
        }
    }
}
