using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Commands;
using Common.Contracts.Accounts;
using Common.Push.Contracts.Subscribing;
using Contracts.Models.Mobile;
using Mobile.Domain;
using Mobile.Validation;
using Mobile.Views;
using SimpleInjector;
using Xamarin.Essentials;
using Xamarin.Essentials.Stub;
using Xunit;

namespace Tests.Mobile
{
    [Collection("app")]
    public class AppRulesTests
    {
        private readonly AppFixture _app;

        public AppRulesTests(AppFixture app)
        {
            _app = app;
            _app.Activate();
        }

        [Fact]
        public void The_container_resolves_every_registration_and_each_page_gets_its_view_model()
        {
            var container = Assert.IsType<Container>(_app.Resolve<IServiceProvider>());
            container.Verify(VerificationOption.VerifyOnly);

            var job = _app.Main.NewJobs?.FirstOrDefault() ?? new JobModel { Id = "JOB-X" };
            var pages = new global::Xamarin.Forms.Page[]
            {
                new ProfilePage(), new SyncCommandsPage(), new StepChecklistPage(job), new CommentPage(job, null),
                new ShareCurrentLoadPage(job), new CompletedJobDetailPage(job)
            };
            Assert.All(pages, page => Assert.NotNull(page.BindingContext));
        }

        [Fact]
        public async Task Sign_out_is_refused_while_offline()
        {
            DeviceState.SetNetwork(NetworkAccess.None);
            try
            {
                var response = await _app.Resolve<ICommandDispatcher>().DispatchAsync(new SignOutCommand());
                Assert.Contains(response.Validation, x => x.Message == "You cannot sign out while you are offline");
            }
            finally
            {
                DeviceState.SetNetwork(NetworkAccess.Internet);
            }
        }

        [Fact]
        public async Task Subscribing_to_the_push_hub_brings_back_a_registration_id()
        {
            var command = new SubscribeCommand { ClientId = "mobile", Handle = "token-1", Platform = "Android", Tags = new List<string> { "user:test" } };

            var response = await _app.Resolve<ICommandDispatcher>().DispatchAsync(command);

            Assert.True(response.Success);
            Assert.False(string.IsNullOrEmpty(command.RegistrationId));
        }

        [Theory]
        [InlineData("CSQU3054383", true)]
        [InlineData("CSQU3054384", false)]
        [InlineData("csqu3054383", false)]
        [InlineData("CSQX3054383", false)]
        public void ISO6346_checks_shape_and_check_digit(string number, bool valid)
        {
            Assert.Equal(valid, ISO6346.Validate(number).Item1);
        }

        [Fact]
        public async Task SqliteRepository_keeps_entities_across_instances_and_removes_all_on_null()
        {
            var upload = new UploadModel { Identifier = Guid.NewGuid(), Name = "certificate.pdf" };
            await new SqliteRepository<UploadModel>().AddAsync(upload);
            upload.Name = "renamed.pdf";
            await new SqliteRepository<UploadModel>().AddAsync(upload);

            var stored = new SqliteRepository<UploadModel>();
            Assert.Equal("renamed.pdf", Assert.Single(stored.GetList(null), x => x.Identifier == upload.Identifier).Name);

            await stored.RemoveAsync(null);
            Assert.Empty(new SqliteRepository<UploadModel>().GetList(null));
        }
    }
}
