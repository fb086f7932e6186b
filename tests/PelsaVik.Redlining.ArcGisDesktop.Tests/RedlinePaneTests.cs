using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelsaVik.Redlining.ArcGisDesktop.ViewModels;
using PelsaVik.Redlining.Contracts.Parameters;
using PelsaVik.Redlining.Contracts.Resources;
using PelsaVik.Tests;
using Xunit;

namespace PelsaVik.Redlining.ArcGisDesktop.Tests
{
    [Collection(StubServerCollection.Name)]
    public class RedlinePaneTests
    {
        private readonly StubServer _stub;

        public RedlinePaneTests(StubServer stub)
        {
            _stub = stub;
        }

        [Fact]
        public async Task The_list_asks_for_my_or_available_enterprise_work_in_a_date_window_and_pages_on_with_the_continuation_token()
        {
            var addIn = await AddIn.SignedIn(_stub);
            var client = addIn.Client;
            var field = await addIn.Create(AssignmentType.FieldAssignment);
            var available = await addIn.Create();
            var mine = await client.Assignments.AssignAsync(await addIn.Create(), addIn.User.UserId);
            var others = await client.Assignments.AssignAsync(await addIn.Create(), "auth0|user2");
            var pane = addIn.Pane();

            async Task<List<Guid>> Listed(bool myWork, bool availableWork)
            {
                pane.FilterMyWork = myWork;
                pane.FilterAvailableWork = availableWork;
                pane.ContinuationToken = null;
                return (await pane.GetAssignments(client, AddIn.Call<string>(pane, "CreateQueryFilter"))).Select(a => a.Id).ToList();
            }

            var mineListed = await Listed(true, false);
            Assert.Contains(mine.Id, mineListed);
            Assert.DoesNotContain(available.Id, mineListed);
            var availableListed = await Listed(false, true);
            Assert.Contains(available.Id, availableListed);
            Assert.DoesNotContain(mine.Id, availableListed);
            Assert.DoesNotContain(field.Id, availableListed);
            var both = await Listed(true, true);
            Assert.Contains(mine.Id, both);
            Assert.Contains(available.Id, both);
            Assert.DoesNotContain(others.Id, both);

            // Newer than the newest listed and up to it: each once.
            AddIn.Set(pane, "MaxDate", (DateTimeOffset?)mine.CreatedOn);
            var window = await Listed(false, false);
            Assert.Equal(window.Distinct(), window);
            Assert.Contains(available.Id, window);
            Assert.Contains(mine.Id, window);
            Assert.Contains(others.Id, window);

            for (var i = 0; i < 11; i++)
            {
                await addIn.Create();
            }
            AddIn.Set(pane, "MaxDate", (DateTimeOffset?)DateTimeOffset.MaxValue);
            var firstPage = await Listed(false, true);
            Assert.Equal(10, firstPage.Count);
            while (!string.IsNullOrEmpty(pane.ContinuationToken))
            {
                await pane.FetchNextAssignmentPage();
            }
            var later = pane.Items.Select(card => card.Assignment.Id).ToList();
            Assert.NotEmpty(later);
            Assert.Empty(later.Intersect(firstPage));
            Assert.Contains(available.Id, firstPage.Concat(later));
        }

        [Fact]
        public async Task The_card_assigns_to_me_unassigns_takes_ownership_and_completes_through_the_service()
        {
            var addIn = await AddIn.SignedIn(_stub);
            var client = addIn.Client;
            var pane = addIn.Pane();
            var card = await addIn.Card(pane, await addIn.Create());

            await card.AssignToMe();
            var assigned = await client.Assignments.GetAsync(card.Assignment.Id);
            Assert.Equal((AssignmentStatus.InProgress, addIn.User.UserId), (assigned.Status, assigned.AssignedTo));
            Assert.Equal(AssignmentStatus.InProgress, card.Assignment.Status);

            await card.Unassign();
            var declined = await client.Assignments.GetAsync(card.Assignment.Id);
            Assert.Equal((AssignmentStatus.Available, (string)null), (declined.Status, declined.AssignedTo));

            var taken = await addIn.Card(pane, await client.Assignments.AssignAsync(await addIn.Create(), "auth0|user2"));
            taken.TakeOwnership();
            Assert.True(taken.ConfirmationPanelIsVisible);
            await taken.Yes();
            Assert.Equal(addIn.User.UserId, (await client.Assignments.GetAsync(taken.Assignment.Id)).AssignedTo);

            taken.Complete();
            await taken.Yes();
            Assert.Equal(AssignmentStatus.Completed, (await client.Assignments.GetAsync(taken.Assignment.Id)).Status);
            Assert.Equal(new[] { card }, pane.Items);
        }

        [Fact]
        public async Task A_completion_the_service_refuses_keeps_the_card_and_hides_its_progress()
        {
            var addIn = await AddIn.SignedIn(_stub);
            var pane = addIn.Pane();
            var card = await addIn.Card(pane, await addIn.Create());

            card.Complete();
            await card.Yes();

            Assert.Equal(AssignmentStatus.Available, (await addIn.Client.Assignments.GetAsync(card.Assignment.Id)).Status);
            Assert.False(card.ProgressBarIsVisible);
            Assert.Equal(new[] { card }, pane.Items);
        }
    }
}
