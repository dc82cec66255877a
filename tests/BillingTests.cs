using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Panacea.Pages;
using Panacea.ServerResponseModels;
using PanaceaLib;
using PanaceaLib.Implementations.ServerCommunication;
using PanaceaLib.Services;
using Xunit;
using static Panacea.Tests.AccountTests;

namespace Panacea.Tests
{
    /// <summary>
    ///     The calls of Services, ServiceWizard's purchase pages, RefundRequestPage, RequestAssistance, AdminLoginPage
    ///     and RefundPage, with their fields.
    /// </summary>
    [Collection("server")]
    public class BillingTests
    {
        private readonly StandInServer _server;

        public BillingTests(StandInServer server)
        {
            _server = server;
        }

        /// <summary>
        ///     Posts ServiceWizard's form to a purchase page, as its browser does.
        /// </summary>
        private static async Task<string> Buy(string page, string post)
        {
            var url = Host.HospitalServer.RelativeToAbsoluteFromServer($"api/{Utils.GetMacAddress()}/test/{Host.User.ID}/billing/{page}/");
            using (var client = new HttpClient())
            {
                var response = await client.PostAsync(url, new StringContent(post, Encoding.UTF8, "application/x-www-form-urlencoded"));
                return await response.Content.ReadAsStringAsync();
            }
        }

        private static async Task<List<Service>> UserServices()
        {
            return (await Host.HospitalServer.GetObject<List<Service>>("billing/get_user_services/")).Result;
        }

        [Fact]
        public async Task ServicesAndPackagesAreOffered()
        {
            var response = await Host.HospitalServer.GetObject<GetServicesAndPackagesResponse>("billing/get_services_and_packages/");
            var packages = response.Result.Packages.Billing.BillingPackages;
            Assert.Equal(new[] { "10", "11" }, packages.DistinctBy(p => p.Id).Select(p => p.Id));
            Assert.Equal(new[] { "1", "2", "3", "4" },
                packages.Where(p => p.StandAlone).SelectMany(p => p.Services).Select(s => s.Service).DistinctBy(s => s.Id).Select(s => s.Id));
        }

        [Fact]
        public async Task UnpaidPurchaseIsCancelled()
        {
            await SignIn("maria@example.org", "482913");
            var owned = (await UserServices()).Count;
            var page = await Buy("buy_services", $"user={Host.User.ID}&amountWithTaxes=2.00&transactionType=purchase&method=cash&serviceIDs[0]=2&duration=2");
            Assert.Contains("Payment cancelled", page);
            Assert.Equal(owned, (await UserServices()).Count);
        }

        [Fact]
        public async Task PaidPurchaseAddsTheServices()
        {
            try
            {
                using (new StandInServer(true))
                {
                    await SignIn("john@example.org", "135790");
                    var page = await Buy("buy_package", $"user={Host.User.ID}&packageID=10&amountWithTaxes=0.01&transactionType=purchase&method=cash");
                    Assert.Contains("Payment completed", page);
                    Assert.Equal(new[] { "1", "2", "3", "4" }, (await UserServices()).Select(s => s.Id).OrderBy(id => id));
                    var history = (await Host.HospitalServer.GetObject<List<LedgerModel>>("billing/get_payment_history/")).Result;
                    Assert.Equal(9.0, history.Single().Amount);
                }
            }
            finally
            {
                Host.HospitalServer = new ServerCommunicator(_server.Url);
            }
        }

        [Fact]
        public async Task RefundRequestIsStored()
        {
            await SignIn("maria@example.org", "482913");
            var response = await Host.HospitalServer.GetObject<object>("billing/store_request/",
                Fields("requestType", "refund", "text", "The TV did not work"));
            Assert.True(response.Success, response.Error);
        }

        [Fact]
        public async Task AssistanceRequestIsStored()
        {
            var response = await Host.HospitalServer.GetObject<object>("billing/store_request/", Fields("requestType", "assistance", "text", ""));
            Assert.True(response.Success, response.Error);
        }

        [Fact]
        public async Task AdministratorSignsIn()
        {
            var response = await Host.HospitalServer.GetObject<Dictionary<string, string>>("admin_login/", Fields("username", "admin", "password", "2468"));
            Assert.Equal("admin", response.Result["administrator"]);
        }

        [Fact]
        public async Task WrongAdministratorPasswordIsRefused()
        {
            var response = await Host.HospitalServer.GetObject<Dictionary<string, string>>("admin_login/", Fields("username", "admin", "password", "1111"));
            Assert.False(response.Success);
            Assert.Equal("Wrong administrator password", response.Error);
        }

        [Fact]
        public async Task RefundIsRecordedInTheLedger()
        {
            await SignIn("maria@example.org", "482913");
            var fields = (await Host.HospitalServer.GetObject<GetFieldsResult>("billing/get_refund_fields/")).Result;
            var refused = await Host.HospitalServer.GetObject<object>("billing/refund_ledger/2/", Fields("administrator", "admin",
                "refundAmount", "0.50", "method", fields.RefundMethods.Keys.First(), "refundReason", ""));
            Assert.Equal("Unknown refund reason", refused.Error);
            var response = await Host.HospitalServer.GetObject<object>("billing/refund_ledger/2/", Fields("administrator", "admin",
                "refundAmount", "0.50", "method", fields.RefundMethods.Keys.First(), "notes", "test", "refundReason", "other",
                "refundUserItemsRemoved", "false"));
            Assert.True(response.Success, response.Error);
            var history = (await Host.HospitalServer.GetObject<List<LedgerModel>>("billing/get_payment_history/")).Result;
            Assert.Contains(history, l => l.TransactionType == "refund" && l.Amount == 0.5 && l.Reason == "other");
        }
    }
}
