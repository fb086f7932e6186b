/*
 * Two checks that need no server. One shows how SemaphoreQueue treats a timed-out waiter queued
 * behind another. The other shows how DependancyInfo splits a quoted CSV licence line whose fields
 * may hold commas.
 */
using System;
using System.Threading.Tasks;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.About;
using Xunit;

namespace PelsaVik.ArcFMSolutionCenter.Tests
{
    /// <summary>
    /// Faults in the rules the shell's navigation (SemaphoreQueue) and the licences list (DependancyInfo) rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public async Task A_wait_that_times_out_fails_itself_and_not_the_waiter_ahead_of_it()
        {
            // One slot, taken at once by the first wait. The patient wait has no timeout, and the
            // hasty one gives up after 50 ms. The 10-second delays only stop a hang from stalling
            // the test.
            var queue = new SemaphoreQueue(1, 1);
            await queue.WaitAsync();
            var patient = queue.WaitAsync();
            var hasty = queue.WaitAsync(TimeSpan.FromMilliseconds(50));

            Assert.Same(hasty, await Task.WhenAny(hasty, Task.Delay(TimeSpan.FromSeconds(10))));
            await Assert.ThrowsAsync<TimeoutException>(() => hasty);
            // The timeout must not complete or fault the waiter queued ahead of it.
            Assert.False(patient.IsCompleted);

            // Releasing the slot should now pass it to the remaining waiter.
            queue.Release();
            Assert.Same(patient, await Task.WhenAny(patient, Task.Delay(TimeSpan.FromSeconds(10))));
            await patient;
        }

        [Fact]
        public void A_licence_line_keeps_its_columns_when_a_field_holds_a_comma()
        {
            var info = new DependancyInfo("\"Newtonsoft.Json\",\"13.0.3\",\"Json.NET\",\"MIT\",\"https://licenses.nuget.org/MIT\",\"\"," +
                                          "\"Copyright © James Newton-King 2008, 2023\",\"James Newton-King\"");

            // The empty field reads as ProjectUrl "Unknown" with HasProjectUrl false.
            Assert.Equal(("Copyright © James Newton-King 2008, 2023", "James Newton-King", "Unknown", false),
                (info.Copyright, info.Authors, info.ProjectUrl, info.HasProjectUrl));
        }
    }
}
