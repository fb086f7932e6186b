using Azure.Storage.DataMovement;
using PelsaVik.KvStorage.SDK.Operations;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.Security;
using System;
using System.Net.Http;

namespace PelsaVik.KvStorage.SDK
{
    /// <summary>
    /// SDK Client for interacting with KvStorage Endpoint
    /// </summary>
    public sealed class KvStorageClient : ServiceClientBase, IDisposable
    {
        /// <summary>
        /// The name of the service resource
        /// </summary>
        public const string ServiceName = "KvStorage";

        /// <summary>
        /// To detect redundant calls
        /// </summary>
        private bool _disposed;

        private readonly Lazy<GlobalValueOperations> _global;
        private readonly Lazy<KeyValueOperations> _kv;
        private readonly Lazy<MyValueOperations> _my;
        private readonly Lazy<AclOperations> _acl;
        private readonly Lazy<FolderOperations> _folder;
        private readonly bool _ownsHttpClient;
        private readonly Lazy<TransferManager> _transferManager;

        /// <summary>
        /// Get the underlying HttpClient
        /// </summary>
        [Obsolete]
        public new HttpClient Http => Client;

        /// <summary>
        /// Global values.
        /// </summary>
        public GlobalValueOperations Global => _global.Value;

        /// <summary>
        /// Key-values.
        /// </summary>
        public KeyValueOperations Kv => _kv.Value;

        /// <summary>
        /// Key-values for the authenticated user.
        /// </summary>
        public MyValueOperations My => _my.Value;

        /// <summary>
        /// Acl operations
        /// </summary>
        public AclOperations Acl => _acl.Value;

        /// <summary>
        /// Folder operations
        /// </summary>
        public FolderOperations Folder => _folder.Value;

        /// <summary>
        /// Constructs a new KvStorageClient
        /// </summary>
        /// <param name="config">The client configuration</param>
        public KvStorageClient(Config config) : this(null!, config)
        {
        }

        /// <summary>
        /// Constructs a new KvStorageClient
        /// </summary>
        /// <param name="handler">http client handler to use.  Intended for use by tests.</param>
        /// <param name="config">The client configuration</param>
        public KvStorageClient(HttpMessageHandler handler, Config config) : base(handler, config)
        {
            // This instance created its own HttpClient and is responsible for disposing it.
            _ownsHttpClient = true;
            // Each operations group is created on first access and holds this client. Lazy's
            // default thread-safe mode gives one instance per client even under concurrent first
            // access.
            _kv = new Lazy<KeyValueOperations>(() => new KeyValueOperations(this));
            _global = new Lazy<GlobalValueOperations>(() => new GlobalValueOperations(this));
            _my = new Lazy<MyValueOperations>(() => new MyValueOperations(this));
            _acl = new Lazy<AclOperations>(() => new AclOperations(this));
            _folder = new Lazy<FolderOperations>(() => new FolderOperations(this));
            // The transfer manager is built on first use only, and is then shared by every
            // transfer made through this client.
            _transferManager = new Lazy<TransferManager>(NewTransferManager);
        }

        /// <summary>
        /// Creates a client using the given ArcFM client that is configured to connect to the KvStorage
        /// endpoint ServiceResource indicated by the ServiceResource parameter.
        /// </summary>
        /// <param name="client">The ArcFM client with which to make requests</param>
        /// <param name="serviceResource">The ServiceResource for the KvStorage endpoint</param>
        /// <param name="tenantInfo">The tenant information</param>
        /// <exception cref="ArgumentNullException">Thrown if any of the parameters are null</exception>
        /// <exception cref="ObjectDisposedException">Thrown if the client has been disposed</exception>
        /// <exception cref="InvalidOperationException">Thrown if the client or service resource are in an invalid state</exception>
        public KvStorageClient(ArcFmServices client, ServiceResource serviceResource, ITenantInfo tenantInfo) : base(client, serviceResource, tenantInfo)
        {
            // The HttpClient belongs to the shared services client, so disposing this instance
            // must leave it open.
            _ownsHttpClient = false;
            _kv = new Lazy<KeyValueOperations>(() => new KeyValueOperations(this));
            _global = new Lazy<GlobalValueOperations>(() => new GlobalValueOperations(this));
            _my = new Lazy<MyValueOperations>(() => new MyValueOperations(this));
            _acl = new Lazy<AclOperations>(() => new AclOperations(this));
            _folder = new Lazy<FolderOperations>(() => new FolderOperations(this));
            _transferManager = new Lazy<TransferManager>(NewTransferManager);
        }

        internal TransferManager TransferManager => _transferManager.Value;

        /// <summary>
        /// Caps this client's blob transfers at six running in parallel. Checkpointing is disabled,
        /// so no transfer state is stored and transfers cannot be resumed later.
        /// </summary>
        static TransferManager NewTransferManager()
            => new TransferManager(new TransferManagerOptions
            {
                MaximumConcurrency = 6,
                CheckpointerOptions = TransferCheckpointStoreOptions.Disabled(),
            });

        public void Dispose()
        {
            Dispose(true);
            // Suppress the finalizer if you're here.
            GC.SuppressFinalize(this);
        }

        ~KvStorageClient()
        {
            Dispose(disposing: false);
        }

        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls, or the finalizer running after Dispose, do nothing.
            if (!_disposed)
            {
                // Only an explicit Dispose call releases the HttpClient, and only when this
                // instance created it. The finalizer path skips it because other managed objects
                // may already be finalized, and a shared client must stay open for its other
                // users.
                if (disposing && _ownsHttpClient)
                {
                    Client.Dispose();
                }

                // Indicate that the instance has been disposed.
                _disposed = true;
            }
        }
    }
}
