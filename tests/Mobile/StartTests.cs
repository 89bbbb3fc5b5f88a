using System.Linq;
using System.Threading.Tasks;
using Common.Configuration;
using Common.Contracts.Accounts;
using Common.Queries;
using Mobile.Common.Configuration;
using Xamarin.Auth;
using Xunit;

namespace Tests.Mobile
{
    [Collection("app")]
    public class StartTests
    {
        private readonly AppFixture _app;

        public StartTests(AppFixture app)
        {
            _app = app;
            _app.Activate();
        }

        [Fact]
        public async Task The_app_signs_in_and_shows_the_synced_new_jobs()
        {
            Assert.True(await AppFixture.WaitFor(() => _app.Main.NewJobs?.Any(x => x.Id == "JOB-1004") == true), "the New tab never showed the sample's new jobs");
            Assert.Contains("JOB-1001", _app.Main.NewJobs.Select(x => x.Id));

            var account = await _app.Resolve<IQueryDispatcher>().DispatchAsync<CurrentAccountQuery, Account>(new CurrentAccountQuery());
            Assert.Equal("D001", account.Username);
        }

        [Fact]
        public void The_shipped_settings_point_at_the_backend_stand_in()
        {
            var settings = _app.Resolve<AppSettings>();
            Assert.Equal("http://localhost:5080/api/", settings.ApiBase.ToString());
            Assert.Equal("http://localhost:5080/push/", settings.Push.BaseUri.ToString());
            Assert.Equal("http://localhost:5080", settings.IdentityServer.Authority);
            Assert.Equal("mobile", _app.Resolve<IConfiguration>().GetAs("Push", new { ClientId = "" }).ClientId);
        }
    }
}
