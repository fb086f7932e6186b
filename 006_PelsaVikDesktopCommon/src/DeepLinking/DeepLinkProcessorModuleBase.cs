using System.Threading.Tasks;
using Caliburn.Micro;
using PelsaVik.Client.DeepLinking;
using PelsaVik.Desktop.Common.Interfaces;

namespace PelsaVik.Desktop.Common.DeepLinking
{
    /// <summary>
    /// The base module to be used to perform a deep link action.<br/>
    /// Implement this class to create a deep link processor and use the associated <see cref="IDeepLinkProvider{TDeepLinkArgs}"/>
    /// in your main module for setting up deep link processing.
    /// <code>
    /// _container.RegisterDeepLinkProcessor&lt;YourCustomDeepLinkArgs, YourCustomDeepLinkProcessorModule&gt;();
    /// </code>
    /// </summary>
    /// <typeparam name="TDeepLinkArgs"></typeparam>
    public abstract class DeepLinkProcessorModuleBase<TDeepLinkArgs> : IShellStateModule, IDeepLinkProcessor<TDeepLinkArgs>
        where TDeepLinkArgs : IDeepLinkArgs
    {
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// The instance of the <see cref="IDeepLinkProvider{TDeepLinkArgs}"/> providing the <see cref="IDeepLinkArgs"/> to use.
        /// </summary>
        public IDeepLinkProvider<TDeepLinkArgs> DeepLinkProvider { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deepLinkProvider"></param>
        /// <param name="eventAggregator"></param>
        protected DeepLinkProcessorModuleBase(IDeepLinkProvider<TDeepLinkArgs> deepLinkProvider, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            DeepLinkProvider = deepLinkProvider;

        }

        /// <inheritdoc cref="IShellStateModule.Setup()"/>
        public virtual void Setup()
        {
            
        }

        /// <inheritdoc cref="IShellStateModule.Initialize()"/>
        public virtual void Initialize()
        {
        }

        /// <inheritdoc cref="IShellStateModule.TearDown()"/>
        public virtual void TearDown()
        {
        }

        /// <inheritdoc cref="IShellStateModule.OnShellLoaded(IShell)"/>
        public virtual async void OnShellLoaded(IShell shell)
        {
            // async void because the shell interface returns void; exceptions here are not
            // observable by the caller.
            await ProcessDeepLinkImpl(true);
        }

        /// <inheritdoc cref="IDeepLinkProcessor{TDeepLinkArgs}.ProcessDeepLink()"/>
        public async Task ProcessDeepLink()
        {
            // Used for links that arrive after startup; the flag tells the action the shell was
            // already loaded.
            await ProcessDeepLinkImpl(false);
        }

        /// <summary>
        /// The deep link action to be performed.
        /// </summary>
        /// <param name="onShellLoaded">is <c>true</c> when the action is called after the shell is loaded.</param>
        /// <returns></returns>
        protected abstract Task PerformDeepLinkAction(bool onShellLoaded);

        private async Task ProcessDeepLinkImpl(bool onShellLoaded)
        {
            // Does nothing when startup args held no parsable URI.
            if (DeepLinkProvider.DeepLinkRequested)
            {
                await PerformDeepLinkAction(onShellLoaded);

                // Published only after the action finishes, and on the UI thread, so handlers can
                // touch views directly.
                await _eventAggregator.PublishOnUIThreadAsync(new DeepLinkProcessed<TDeepLinkArgs>(DeepLinkProvider.DeepLinkArgs));
            }
        }
    }
}
