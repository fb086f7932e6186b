/*
 * Exercises the redlining pane's view model against a stub server. Each test signs in an add-in,
 * creates assignments through its client and reads the pane's cards. Every listing ends in a
 * dispatcher refresh that throws FileNotFoundException here, so the tests treat that exception as
 * the sign that a listing has finished. They either await it from RefreshRedlines or read it from
 * the host after a filter click. Cards are then driven through their buttons and the
 * confirmation's Yes, and the service is queried to confirm that each state change reached it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelsaVik.Redlining.ArcGisDesktop.ViewModels;
using PelsaVik.Redlining.Contracts.Parameters;
using PelsaVik.Redlining.Contracts.Resources;
using PelsaVik.Tests;
using Xunit;

namespace PelsaVik.Redlining.ArcGisDesktop.Tests
{
    /// <summary>
    /// The pane lists on sign-in, on a filter change and on a refresh; each ends, once the list is made, by
    /// refreshing its WPF collection view on the WPF dispatcher, which cannot load here (FileNotFoundException).
    /// </summary>
    public class RedlinePaneTests : StubServerTests
    {
        public RedlinePaneTests(StubServer stub) : base(stub)
        {
        }

        /// <summary>
        /// Refreshes the pane and returns the card for the given assignment. Single throws if the
        /// refresh listed that assignment zero times or more than once, so a missing or duplicated
        /// card fails the test here rather than later.
        /// </summary>
        private static async Task<RedlinesViewModel> Listed(ShowRedlinesViewModel pane, AssignmentResource assignment)
        {
            // The awaited FileNotFoundException is the expected end of a completed listing; the
            // Items read after it are the new list.
            await Assert.ThrowsAsync<FileNotFoundException>(pane.RefreshRedlines);
            return pane.Items.Single(card => card.Assignment.Id == assignment.Id);
        }

        [Fact]
        public async Task Signing_in_lists_open_enterprise_work_the_filters_narrow_it_a_refresh_adds_newer_work_once_and_it_pages_on()
        {
            // A separately signed-in add-in creates this work before the pane under test exists,
            // so only the sign-in listing can pick it up.
            var earlier = await (await AddIn.SignedIn(Stub)).Create();
            var addIn = new AddIn(Stub);
            var pane = await addIn.SignedInPane();
            // A local function rather than a stored list, so each call reads the pane's Items as
            // they are at that moment.
            List<Guid> Ids() => pane.Items.Select(card => card.Assignment.Id).ToList();
            Assert.Contains(earlier.Id, Ids());
            var client = addIn.Client;
            var field = await addIn.Create(AssignmentType.FieldAssignment);
            var available = await addIn.Create();
            var mine = await client.Assignments.AssignAsync(await addIn.Create(), addIn.User.UserId);
            // Assigned to another user id, so that both filters have something they must exclude.
            var others = await client.Assignments.AssignAsync(await addIn.Create(), "auth0|user2");

            // FilterClicked is not awaited. The FileNotFoundException from its listing is
            // therefore collected from the host rather than thrown at this call.
            List<Guid> Filtered(bool myWork, bool availableWork)
            {
                pane.FilterMyWork = myWork;
                pane.FilterAvailableWork = availableWork;
                pane.FilterClicked();
                Assert.IsType<FileNotFoundException>(addIn.Host.Thrown());
                return Ids();
            }

            var mineListed = Filtered(true, false);
            Assert.Contains(mine.Id, mineListed);
            Assert.DoesNotContain(available.Id, mineListed);
            var availableListed = Filtered(false, true);
            Assert.Contains(available.Id, availableListed);
            Assert.DoesNotContain(mine.Id, availableListed);
            // The field assignment is unassigned, yet it must not appear under available work.
            Assert.DoesNotContain(field.Id, availableListed);
            var both = Filtered(true, true);
            Assert.Contains(mine.Id, both);
            Assert.Contains(available.Id, both);
            // Work assigned to someone else stays out even with both filters on.
            Assert.DoesNotContain(others.Id, both);

            // A refresh adds what is newer than the newest listed and reads the rest again: each once.
            var newer = await addIn.Create();
            await Assert.ThrowsAsync<FileNotFoundException>(pane.RefreshRedlines);
            Assert.Contains(newer.Id, Ids());
            Assert.Equal(Ids().Distinct(), Ids());

            var more = new List<Guid>();
            // Eleven new available items plus the earlier available ones make more than the page
            // size of 10 asserted below, so a continuation token must remain after the first page.
            for (var i = 0; i < 11; i++)
            {
                more.Add((await addIn.Create()).Id);
            }
            var firstPage = Filtered(false, true);
            Assert.Equal(10, firstPage.Count);
            // Each fetch appends the next page and updates the token; the loop ends once the token
            // is null or empty.
            while (!string.IsNullOrEmpty(pane.ContinuationToken))
            {
                await pane.FetchNextAssignmentPage();
            }
            Assert.Equal(Ids().Distinct(), Ids());
            // After paging, every new item and the first available item must be listed, and no id
            // may appear twice.
            Assert.Superset(more.Append(available.Id).ToHashSet(), Ids().ToHashSet());
        }

        [Fact]
        public async Task The_card_shows_the_field_work_and_assigns_to_me_unassigns_takes_ownership_and_completes_through_the_service()
        {
            var addIn = new AddIn(Stub);
            var pane = await addIn.SignedInPane();
            var client = addIn.Client;
            // The field work is assigned to this user, started and completed, then used as the
            // parent of the redline work below; its owner is what the cards show as FieldOwner.
            var fieldWork = await client.Assignments.StartAsync(await client.Assignments.AssignAsync(await addIn.Create(AssignmentType.FieldAssignment), addIn.User.UserId));
            fieldWork = await client.Assignments.CompleteAsync(fieldWork);
            var card = await Listed(pane, await addIn.Create(parent: fieldWork));

            // A fresh child of the field work shows the field owner's email, "Available" as its
            // assignee and an assign-to-me button.
            Assert.Equal(("ada@acme.example", "Available", true), (card.FieldOwner, card.AssignedTo, card.AssignToMeIsVisible));
            // AssignToMe both assigns and starts the work on the service, so the status read back
            // is InProgress.
            await card.AssignToMe();
            var assigned = await client.Assignments.GetAsync(card.Assignment.Id);
            Assert.Equal((AssignmentStatus.InProgress, addIn.User.UserId), (assigned.Status, assigned.AssignedTo));
            Assert.Equal(("ada@acme.example", true, true), (card.AssignedTo, card.UnassignIsVisible, card.CompleteIsVisible));

            // Unassign puts the work back to Available with no assignee.
            await card.Unassign();
            var declined = await client.Assignments.GetAsync(card.Assignment.Id);
            Assert.Equal((AssignmentStatus.Available, (string)null), (declined.Status, declined.AssignedTo));

            // A child assigned to another user offers take-ownership instead of assign-to-me.
            var taken = await Listed(pane, await client.Assignments.AssignAsync(await addIn.Create(parent: fieldWork), "auth0|user2"));
            Assert.Equal(("bo@acme.example", true), (taken.AssignedTo, taken.TakeOwnershipIsVisible));
            // TakeOwnership and Complete only open the confirmation panel; the service call
            // happens on Yes, which is awaited.
            taken.TakeOwnership();
            Assert.True(taken.ConfirmationPanelIsVisible);
            await taken.Yes();
            Assert.Equal(addIn.User.UserId, (await client.Assignments.GetAsync(taken.Assignment.Id)).AssignedTo);

            taken.Complete();
            await taken.Yes();
            Assert.Equal(AssignmentStatus.Completed, (await client.Assignments.GetAsync(taken.Assignment.Id)).Status);
            // Only the completed card leaves the list; the card that was unassigned stays.
            Assert.DoesNotContain(taken, pane.Items);
            Assert.Contains(card, pane.Items);
        }

        [Fact]
        public async Task A_completion_the_service_refuses_keeps_the_card_hides_its_progress_and_shows_its_buttons_again()
        {
            var addIn = new AddIn(Stub);
            var pane = await addIn.SignedInPane();
            var card = await Listed(pane, await addIn.Create());

            // The card's work is unassigned and Available, so the service refuses the completion
            // and the status read back is unchanged.
            card.Complete();
            await card.Yes();

            Assert.Equal(AssignmentStatus.Available, (await addIn.Client.Assignments.GetAsync(card.Assignment.Id)).Status);
            Assert.False(card.ProgressBarIsVisible);
            Assert.Contains(card, pane.Items);

            // A card of field work assigned to me, completed meanwhile elsewhere, shows its own buttons again.
            var client = addIn.Client;
            var fieldWork = await client.Assignments.CompleteAsync(await client.Assignments.StartAsync(await client.Assignments.AssignAsync(await addIn.Create(AssignmentType.FieldAssignment), addIn.User.UserId)));
            var mine = await client.Assignments.AssignAsync(await addIn.Create(parent: fieldWork), addIn.User.UserId);
            var myCard = await Listed(pane, mine);
            // Completed on the service behind the card's back, so the card's own Complete below is
            // refused.
            await client.Assignments.CompleteAsync(await client.Assignments.StartAsync(mine));

            myCard.Complete();
            await myCard.Yes();

            Assert.False(myCard.ProgressBarIsVisible);
            // After the refusal the card returns to its assigned-to-me state, with both Complete
            // and Unassign visible.
            Assert.True(myCard.CompleteIsVisible && myCard.UnassignIsVisible);
            Assert.Contains(myCard, pane.Items);
        }
    }
}
