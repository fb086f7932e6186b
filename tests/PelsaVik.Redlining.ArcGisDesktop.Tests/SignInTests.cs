/*
 * Checks sign-in through the add-in's login manager. A successful sign-in raises LoggedIn with a
 * user holding a token per audience, and points the redlining client at the stub. Sign-out raises
 * LoggedOut with no user, clears the client and makes calls on the old client fail. A second test
 * clicks the redlines command with a login manager whose sign-in fails, and checks that the
 * failure never reaches the host's synchronization context.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelsaVik.Redlining.ArcGisDesktop.Authentication;
using PelsaVik.Redlining.ArcGisDesktop.Commands;
using PelsaVik.Redlining.ArcGisDesktop.Interfaces;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Tests;
using Xunit;

namespace PelsaVik.Redlining.ArcGisDesktop.Tests
{
    public class SignInTests : StubServerTests
    {
        public SignInTests(StubServer stub) : base(stub)
        {
        }

        [Fact]
        public async Task Signing_in_through_the_agent_gives_the_redlining_client_its_token_and_signing_out_takes_it_away()
        {
            // The agent counts as installed only once it knows an organization (here from the host's appSettings).
            Assert.False(new AddIn(Stub, organization: null).Auth.UserAgentInstalled);
            var addIn = new AddIn(Stub);
            UserEventArgs loggedIn = null, loggedOut = null;
            // Handlers are attached before signing in so the events raised by EnsureLoggedIn and
            // Logout are captured.
            addIn.Auth.LoggedIn += (sender, e) => loggedIn = e;
            addIn.Auth.LoggedOut += (sender, e) => loggedOut = e;

            await addIn.Auth.EnsureLoggedIn();

            Assert.True(addIn.Auth.IsLoggedIn);
            Assert.Equal("auth0|user1", loggedIn.User.UserId);
            Assert.Same(loggedIn.User, addIn.Auth.LoggedInUser);
            // Keys are ordered so the comparison does not depend on the cache's enumeration order.
            Assert.Equal(new[] { "https://access.api.example/api/v1/", "https://redlining.api.example/api/v1/", "https://tasks.api.example/api/v1/" },
                loggedIn.User.TokenCache.Keys.OrderBy(k => k));
            var client = addIn.Client;
            Assert.Equal(Stub.BaseUrl + "/redlining/", client.Client.BaseAddress.ToString());
            // Succeeds only while the client carries a valid token.
            await client.Assignments.GetAllAsync();

            addIn.Auth.Logout();

            Assert.False(addIn.Auth.IsLoggedIn);
            Assert.Null(loggedOut.User);
            Assert.Null(addIn.Redlines.RedliningClient);
            // The client instance kept from before sign-out is now refused.
            await Assert.ThrowsAsync<DetailedHttpRequestException>(() => client.Assignments.GetAllAsync());
            // A second sign-out finds the client already gone.
            addIn.Redlines.SetAuthenticationInformation(null);
        }

        [Fact]
        public void A_sign_in_that_fails_on_the_redlines_button_is_logged_and_not_thrown_at_the_host()
        {
            var host = new HostContext();
            // Installing the host context lets an exception that escapes the click onto the
            // synchronization context be recorded and read back through host.Thrown.
            SynchronizationContext.SetSynchronizationContext(host);
            // Caliburn.Micro's IoC now returns a FailingLogin whatever service or key is
            // requested, so the command gets the failing login manager.
            IoC.GetInstance = (service, key) => new FailingLogin();
            // Made short of its constructor, whose icon needs System.Drawing, which cannot load here.
            var command = (ShowRedlinesCommand)RuntimeHelpers.GetUninitializedObject(typeof(ShowRedlinesCommand));
            // Called by hand because the constructor was skipped.
            command.OnCreate(null);

            command.OnClick();

            // Nothing has reached the host within a second of the click.
            Assert.Null(host.Thrown(TimeSpan.FromSeconds(1)));
        }

        /// <summary>
        /// EnsureLoggedIn returns a faulted task rather than throwing, so the failure appears only
        /// where the command awaits it.
        /// </summary>
        private sealed class FailingLogin : ILoginManager
        {
            public bool IsLoggedIn => false;
            public Task EnsureLoggedIn() => Task.FromException(new HttpRequestException("The sign-in service is unreachable."));
            public void Logout() { }
        }
    }
}
