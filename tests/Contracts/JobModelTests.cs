/*
 * Checks that a second SetJobSteps call replaces the first. After it, GetJobSteps must return the
 * new step, not a list it read and kept from an earlier call.
 */
using System.Linq;
using Contracts.Models.Mobile;
using Xunit;

namespace Tests.Contracts
{
    public class JobModelTests
    {
        [Fact]
        public void Steps_set_again_are_read_in_place_of_the_ones_read_before()
        {
            var job = new JobModel();
            job.SetJobSteps(new JobStepDetailModel { Title = "Prepare", ResolvedType = typeof(JobStepDetailModel) });
            Assert.Equal("Prepare", job.GetJobSteps().Single().Title);

            job.SetJobSteps(new JobStepDetailModel { Title = "Arrived", ResolvedType = typeof(JobStepDetailModel) });
            Assert.Equal("Arrived", job.GetJobSteps().Single().Title);
        }
    }
}
