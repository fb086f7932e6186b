/*
 * Holds the redlining service client for the current tenant session, built through ServiceFactory
 * on Initialize and exposed through RedliningClient. Initialize takes effect once, until a blank
 * token passed to SetAuthenticationInformation clears the state and allows a new client to be
 * built.
 */
using System;
using System.ComponentModel.Composition;
using System.Net;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Redlining.SDK.Authentication;
using PelsaVik.Redlining.ArcGisDesktop.Extensions;
using PelsaVik.Redlining.SDK;
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.Redlining.ArcGisDesktop
{
    [Export(typeof(RedlineManager))]
    public class RedlineManager
    {
        private readonly ServiceFactory _serviceFactory;

        private const int ConnectionLimit = 24;

        private bool _initialized;

        private TenantInfoResource _tenantInfo;
        private RedliningServiceClient _redliningClient;


        [ImportingConstructor]
        public RedlineManager(
            ServiceFactory serviceFactory)
        {
            _serviceFactory = serviceFactory;
        }

        public RedliningServiceClient RedliningClient => _redliningClient;
        
        public void Initialize(TenantInfoResource tenantInfo)
        {
            // Repeated calls are ignored, so a different tenant is picked up only after a reset.
            if (_initialized) return;

            // This setting is process-wide, not limited to the redlining client.
            ServicePointManager.DefaultConnectionLimit = ConnectionLimit;
            _tenantInfo = tenantInfo;

            _redliningClient = _serviceFactory.BuildRedliningClient(_tenantInfo);
            
            _initialized = true;

            OnInitialized(EventArgs.Empty);
        }

        public void SetAuthenticationInformation(User loggedInUser)
        {
            var jwt = loggedInUser?.GetToken("Redlining").AccessToken;

            // A real token before initialization is rejected, but a blank one passes so that it
            // can reset the state.
            if (_initialized == false && !string.IsNullOrWhiteSpace(jwt))
                throw new InvalidOperationException("The manager must be initialized before setting the authentication information.");

            // The token is applied even when blank, and the client is then discarded if it was
            // blank.
            _redliningClient?.UseJWT(jwt);
            ResetIfJwtIsInvalid(jwt);
        }

        private void ResetIfJwtIsInvalid(string jwt)
        {
            if (string.IsNullOrWhiteSpace(jwt))
            {
                _initialized = false;
                _tenantInfo = null;

                _redliningClient = null;
            }
        }

        public event EventHandler<EventArgs> Initialized;

        protected virtual void OnInitialized(EventArgs eventArgs)
        {
            Initialized?.Invoke(this, eventArgs);
        }

    }
}
