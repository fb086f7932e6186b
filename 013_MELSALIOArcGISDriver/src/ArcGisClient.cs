using System;
using System.Net.Http;
using MELSALIO.ArcGIS.Driver.Authentication;
using MELSALIO.ArcGIS.Driver.AuthenticationService;
using MELSALIO.ArcGIS.Driver.FeatureService;
using MELSALIO.ArcGIS.Driver.ImageService;
using MELSALIO.ArcGIS.Driver.MapService;
using MELSALIO.ArcGIS.Driver.PortalRoot;
using MELSALIO.ArcGIS.Driver.Server;

namespace MELSALIO.ArcGIS.Driver
{
    /// <summary>
    /// An ArcGIS client.
    /// </summary>
    /// <remarks>
    /// See also https://developers.arcgis.com/rest/services-reference/server-complete-reference.htm
    /// </remarks>
    public class ArcGisClient : IDisposable
    {
      private bool _disposed;
      private readonly HttpClient _client;
      private readonly Lazy<ServerRootOperations> _serverRoot;
      private readonly Lazy<FeatureServiceOperations> _featureService;
      private readonly Lazy<ImageServiceOperations> _imageService;
      private readonly Lazy<MapServiceOperations> _mapService;
      private readonly Lazy<AuthenticationServiceOperation> _authenticationService;
      private readonly Lazy<PortalRootOperations> _portalRoot;

      public IArcGisAuthenticator Authenticator { get; private set; }

      /// <summary>
      /// Initializes a new instance of the <see cref="ArcGisClient" /> class.
      /// </summary>
      public ArcGisClient() : this(null)
      {
      }
      /// <summary>
      /// The defaults to use for all operations.
      /// </summary>
      public DefaultRequest Defaults { get; } = new DefaultRequest();

      /// <summary>
      /// Initializes a new instance of the <see cref="ArcGisClient"/> class.
      /// </summary>
      /// <param name="client">The client.</param>
      public ArcGisClient(HttpClient client)
      {
        // Without a supplied client, a new one sends the current process's default credentials.
        // The supplied or created client is disposed along with this instance.
        _client = client ?? new HttpClient(new HttpClientHandler { UseDefaultCredentials = true });
        // Each operations object is built only on first access of its property and is then reused.
        // Lazy's default mode builds it once, even under concurrent access.
        _serverRoot = SetupLazyServiceOperations<ServerRootOperations>();
        _featureService = SetupLazyServiceOperations<FeatureServiceOperations>();
        _imageService = SetupLazyServiceOperations<ImageServiceOperations>();
        _mapService = SetupLazyServiceOperations<MapServiceOperations>();
        _authenticationService = SetupLazyServiceOperations<AuthenticationServiceOperation>();
        _portalRoot = SetupLazyServiceOperations<PortalRootOperations>();
      }
      /// <summary>
      /// Gets the HTTP client.
      /// </summary>
      public HttpClient Http { get { return _client; } }

      /// <summary>
      /// Gets the server root service.
      /// </summary>
      public ServerRootOperations Server { get { return _serverRoot.Value; } }

      /// <summary>
      /// Gets the feature service service.
      /// </summary>
      public FeatureServiceOperations FeatureService { get { return _featureService.Value; } }

      /// <summary>
      /// Gets the image service service.
      /// </summary>
      public ImageServiceOperations ImageService { get { return _imageService.Value; } }

      /// <summary>
      /// Gets the map service service.
      /// </summary>
      public MapServiceOperations MapService { get { return _mapService.Value; } }

      /// <summary>
      /// Gets the authentication service.
      /// </summary>
      /// <obsolete>Use ServerRootOperations (via ArcGisClient.Server property) instead.</obsolete>
      [Obsolete("Use ServerRootOperations (via ArcGisClient.Server property) instead.")]
      public AuthenticationServiceOperation AuthenticationService { get { return _authenticationService.Value; } }

      /// <summary>
      /// Gets the portal service.
      /// </summary>
      public PortalRootOperations Portal { get { return _portalRoot.Value; } }
      #region IDisposable Support
      /// <summary>
      /// Releases unmanaged and - optionally - managed resources.
      /// </summary>
      public void Dispose()
      {
        Dispose(true);
        // Once disposed explicitly, the finalizer has nothing left to do.
        GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Finalizes an instance of the <see cref="ArcGisClient"/> class.
      /// </summary>
      ~ArcGisClient()
      {
        // Passes false so the finalizer never touches _client, which may already have been
        // finalized.
        Dispose(false);
      }

      protected virtual void Dispose(bool disposing)
      {
        // Repeated calls do nothing.
        if (!_disposed)
        {
          if (disposing)
          {
            _client.Dispose();
          }
          _disposed = true;
        }
      }
      #endregion
      /// <summary>
      /// Selects an authenticator to use with this client.
      /// </summary>
      /// <param name="authenticator">The authenticator.</param>
      public void UseAuthenticator(IArcGisAuthenticator authenticator)
      {
        // Replaces any earlier authenticator; null is stored as given.
        Authenticator = authenticator;
      }

      internal Lazy<T> SetupLazyServiceOperations<T>() where T : ServiceOperations
      {
        return new Lazy<T>(CreateServiceOperations<T>);
      }
      /// <summary>
      /// Overridable so a subclass can supply its own operations objects; every lazy property is
      /// built through here.
      /// </summary>
      protected virtual T CreateServiceOperations<T>() where T : ServiceOperations
      {
        // T needs a public constructor that takes this client. Otherwise the first property access
        // throws, and Lazy rethrows that cached exception on every later access.
        return (T)Activator.CreateInstance(typeof(T), this);
      }
    }
}
