/*
 * Keeps a list of enterprise assignments from the redlining service, one RedlinesViewModel per
 * assignment, in step with the server while a user is signed in. Signing in starts a loop on the
 * thread pool that refreshes the list every five minutes. Each refresh diffs the fetched
 * assignments against _listOfAssignmentResources by Id, then adds, removes or updates view models.
 * Load More pages further back using the server's continuation token. _listSemaphore lets only one
 * of the refresh, Load More and filter passes change the lists and date bounds at a time. MinDate
 * and MaxDate hold the oldest and newest CreatedOn of the assignments listed so far.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Windows;
using System.Windows.Data;
using Caliburn.Micro;
using ESRI.ArcGIS.Framework;
using log4net;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Redlining.ArcGisDesktop.ArcObjectsHelpers;
using PelsaVik.Redlining.ArcGisDesktop.Authentication;
using PelsaVik.Redlining.ArcGisDesktop.Converters;
using PelsaVik.Redlining.Contracts.Resources;
using PelsaVik.Redlining.SDK;
using PelsaVik.Services.Access.SDK;
using PelsaVik.Services.Access.SDK.Authentication;
using PelsaVik.Services.Common.SDK;
using UserEventArgs = PelsaVik.Redlining.ArcGisDesktop.Authentication.UserEventArgs;

namespace PelsaVik.Redlining.ArcGisDesktop.ViewModels
{
    [Export(typeof(ShowRedlinesViewModel))]
    public class ShowRedlinesViewModel : Caliburn.Micro.Screen
    {
        /// <summary>
        /// Set from the RedlineManager at construction and taken again from it on every sign-in.
        /// </summary>
        private RedliningServiceClient _redliningServiceClient;
        private RedlineManager _redlineManager;
        private readonly AuthManagerAdapter _authManager;
        private readonly IApplication _app;
        private bool _isRefreshing;
        /// <summary>
        /// Signalled after the first refresh pass of the auto-refresh loop. Nothing here resets it,
        /// so after that it stays signalled.
        /// </summary>
        private readonly ManualResetEvent _mre = new ManualResetEvent(false);
        /// <summary>
        /// The token the auto-refresh loop copies when it starts. Cancelling _tokenSource on
        /// sign-out ends that loop.
        /// </summary>
        private CancellationToken _token;
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        private bool _filterMyWork;
        private readonly AssignmentNavigator _navigator;
        private User _loggedInUser;
        private AccessServicesClient _accessServicesClient;
        private bool _isNotRefreshing;
        private bool _canRefresh;
        private bool _filterAvailableWork;
        private bool _canLoadMore;
        private string _continuationToken;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Compares assignments by Id only, for the Except and Intersect diff in
        /// PopulateListOfRedlines.
        /// </summary>
        private static readonly AssignmentEqualityComparer _comparer = new AssignmentEqualityComparer();

        public ShowRedlinesViewModel()
        { }

        [ImportingConstructor]
        public ShowRedlinesViewModel(RedlineManager redlineManager, AuthManagerAdapter authManager, IApplication app)
        {
            _redlineManager = redlineManager;
            _authManager = authManager;
            _app = app;

            // When a user is already signed in, the sign-in handler runs right away, so the
            // refresh loop starts without waiting for a LoggedIn event.
            if (_authManager.LoggedInUser != null)
            {
                authManager_LoggedIn(null, new UserEventArgs(_authManager.LoggedInUser));
            }

            _authManager.LoggedIn += authManager_LoggedIn;
            _authManager.LoggedOut += authManager_LoggedOut;
            _redliningServiceClient = redlineManager.RedliningClient;
            _navigator = new AssignmentNavigator(_app, redlineManager);

            // Items is a get-only property with no initializer, so at this point in the
            // constructor it is still null and the collection is always created here.
            if (Items == null || Items.Count == 0)
            {
                Items = new BindableCollection<RedlinesViewModel>();
                if (_redliningServiceClient != null && _authManager.LoggedInUser == null)
                {
                    RefreshRedlines();
                }
            }

            // The view wraps Items. Its CollectionChanged handler keeps a current item selected
            // after removals.
            AvailableRedlines = CreateRedlinesListView();
            AvailableRedlines.CollectionChanged += AvailableRedlinesView_CollectionChanged;
        }

        public bool FilterMyWork
        {
            get { return _filterMyWork; }
            set
            {
                if (value == _filterMyWork) return;
                _filterMyWork = value;
                NotifyOfPropertyChange(() => FilterMyWork);
            }
        }



        public bool FilterAvailableWork
        {
            get { return _filterAvailableWork; }
            set
            {
                if (value == _filterAvailableWork) return;
                _filterAvailableWork = value;                
                NotifyOfPropertyChange(() => FilterAvailableWork);                
            }
        }



        /// <summary>
        /// Starts the list again under the current filter flags. Clearing the date bounds and the
        /// continuation token makes the next pass fetch as if nothing had been loaded.
        /// </summary>
        public async void FilterClicked()
        {
            await _listSemaphore.WaitAsync();
            Items.Clear();
            _listOfAssignmentResources.Clear();

            MaxDate = DateTimeOffset.MaxValue;
            MinDate = DateTimeOffset.MinValue;
            ContinuationToken = null;
            // Released before RefreshRedlines, because PopulateListOfRedlines takes the same
            // one-slot semaphore. Holding it here would make that wait never end.
            _listSemaphore.Release();
            
            await RefreshRedlines();
        }

        /// <summary>
        /// Toggling this also switches both action guards, so Refresh and Load More are disabled
        /// while a pass runs. IsNotRefreshing is computed, so its change is raised here by hand.
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                if (Equals(value, _isRefreshing)) return;

                _isRefreshing = value;
                CanRefresh = !_isRefreshing;
                CanLoadMore = !_isRefreshing;
                NotifyOfPropertyChange(() => IsRefreshing);
                NotifyOfPropertyChange(() => IsNotRefreshing);
                NotifyOfPropertyChange(() => CanLoadMore);
            }
        }

        public bool IsNotRefreshing
        {
            get { return !IsRefreshing; }
        }

        public bool CanRefresh
        {
            get { return _canRefresh; }
            set
            {
                if (value == _canRefresh) return;
                _canRefresh = value;
                NotifyOfPropertyChange(() => CanRefresh);
            }
        }



        /// <summary>
        /// Works as the guard for LoadMore. Setting it to true has no effect while
        /// ContinuationToken is null or empty, because there is then no next page. For example, if
        /// a pass ends with a null token, IsRefreshing = false passes true in, but false is stored.
        /// </summary>
        public bool CanLoadMore
        {
            get { return _canLoadMore; }
            set
            {
                if (value == _canLoadMore) return;

                if (string.IsNullOrEmpty(ContinuationToken))
                    _canLoadMore = false;
                else
                    _canLoadMore = value;

                NotifyOfPropertyChange(() => CanLoadMore);
            }
        }


        public ICollectionView AvailableRedlines { get; }

        public BindableCollection<RedlinesViewModel> Items { get; }
        private List<AssignmentResource> _listOfAssignmentResources = new List<AssignmentResource>();
        // Lets one pass at a time change the list: the background refresh, Load More or a filter.
        private readonly SemaphoreSlim _listSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// MinValue and MaxValue mean that no assignment has been loaded yet. Passes narrow them to
        /// the CreatedOn range of _listOfAssignmentResources.
        /// </summary>
        private DateTimeOffset? MinDate = DateTimeOffset.MinValue;
        private DateTimeOffset? MaxDate = DateTimeOffset.MaxValue;

        /// <summary>
        /// Builds the predicate for the two work filters. With neither filter on, every object
        /// passes. With a filter on, items that are not RedlinesViewModel or have no Assignment
        /// fail. My work matches AssignedTo against the signed-in user's id, available work matches
        /// a null AssignedTo, and with both on either match passes. It reads _loggedInUser, so with
        /// a filter on it needs a signed-in user.
        /// </summary>
        private ListCollectionView CreateRedlinesListView()
        {
            return CreateCollectionView(obj =>
            {
                if (!FilterMyWork && !FilterAvailableWork)
                {
                    return true;
                }

                var item = obj as RedlinesViewModel;
                if (item == null)
                {
                    return false;
                }

                var predicate = false;

                if (item.Assignment != null)
                {
                    if (FilterMyWork && FilterAvailableWork)
                    {
                        predicate = item.Assignment.AssignedTo == null || item.Assignment.AssignedTo == _loggedInUser.Auth0User.UserId;
                    }
                    else if (FilterMyWork)
                    {
                        predicate = item.Assignment.AssignedTo == _loggedInUser.Auth0User.UserId;
                    }
                    else if (FilterAvailableWork)
                    {
                        predicate = item.Assignment.AssignedTo == null;                        
                    }
                }

                return predicate;
            });
        }

        /// <summary>
        /// Sorts and groups by CreatedOn, newest first. The group key comes from
        /// HumanizedTimeGroupValueConverter. Live sorting and grouping move an item to its new
        /// place when its CreatedOn changes, without a full refresh.
        /// </summary>
        private ListCollectionView CreateCollectionView(Predicate<object> filterPredicate)
        {
            var itemSource = new CollectionViewSource { Source = Items };

            if (!(itemSource.View is ListCollectionView groupedView))
                throw new InvalidOperationException("The CollectionViewSource is not of the expected type.");

            groupedView.SortDescriptions.Add(new SortDescription("CreatedOn", ListSortDirection.Descending));
            groupedView.IsLiveSorting = true;
            groupedView.LiveSortingProperties.Add("CreatedOn");
            groupedView.GroupDescriptions?.Add(new PropertyGroupDescription("CreatedOn", new HumanizedTimeGroupValueConverter()));
            groupedView.IsLiveGrouping = true;
            groupedView.LiveGroupingProperties.Add("CreatedOn");

            return groupedView;
        }

        /// <summary>
        /// When a removal leaves the view with no current item, the view moves on to the next one,
        /// so a selection stays after the selected assignment disappears.
        /// </summary>
        private void AvailableRedlinesView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                return;
            }

            if (AvailableRedlines.CurrentItem == null)
            {
                AvailableRedlines.MoveCurrentToNext();
            }
        }


        private void authManager_LoggedOut(object sender, EventArgs e)
        {
            // Cancelling the source ends the auto-refresh loop's pending wait at once, and the
            // loop then returns.
            _tokenSource.Cancel();
            // _token now holds an already cancelled token, so a loop started from it before the
            // next sign-in would return on its first check.
            _token = _tokenSource.Token;
            _loggedInUser = null;
            Items.Clear();
            _listOfAssignmentResources.Clear();
            // Resetting the bounds makes the next sign-in fetch from scratch rather than only
            // items newer than the old MaxDate.
            MaxDate = DateTimeOffset.MaxValue;
            MinDate = DateTimeOffset.MinValue;
            IsRefreshing = false;
            CanRefresh = false;
            CanLoadMore = false;
            FilterMyWork = false;
            FilterAvailableWork = false;
        }

        /// <summary>
        /// Sets up the Access services client from the tenant's service entry named "Access". First
        /// throws if there is no such entry. The client then authenticates with that user's Access
        /// token. A fresh token source is created on each sign-in, because the previous one was
        /// cancelled on sign-out.
        /// </summary>
        private async void authManager_LoggedIn(object sender, UserEventArgs e)
        {
            _loggedInUser = e.User;

            if (_redlineManager != null)
            {
                _redliningServiceClient = _redlineManager.RedliningClient;

                _accessServicesClient = new AccessServicesClient(
                    null,
                    new Config
                    {
                        BaseUrl = _loggedInUser.TenantInfo.Services.First(s => s.Name == "Access").Url.ToString()
                    }
                );

                _accessServicesClient.UseJWT(_loggedInUser.GetToken("Access").AccessToken);
                _tokenSource = new CancellationTokenSource();
                _token = _tokenSource.Token;
                // Task.Run unwraps the async loop, so this await finishes only when the loop
                // returns, which is after a sign-out cancels it. WaitOne then returns at once if
                // the first pass set _mre.
                await Task.Run(() => AutoRefreshRedlines());
                _mre.WaitOne();
            }
        }

        /// <summary>
        /// Copies _token at start, so a later sign-in that replaces _token does not affect a loop
        /// already running. An exception from the first pass is rethrown to the awaiting sign-in
        /// handler. Exceptions from later passes are ignored, and the loop goes on.
        /// </summary>
        private async Task AutoRefreshRedlines()
        {
            var runOnce = false;
            var token = _token;
            while (true)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                try
                {
                    await PopulateListOfRedlines();
                }
                catch (Exception)
                {
                    if (!runOnce)
                        throw;
                }

                if (!runOnce)
                {
                    // Set only once per loop, after the first pass, whether or not it succeeded.
                    _mre.Set();
                    runOnce = true;
                }

                RefreshCurrentViewOfRedlines();

                // Waits five minutes between passes. A sign-out cancels token, which ends the wait
                // early and the loop with it.
                try
                {
                    await Task.Delay(TimeSpan.FromMinutes(5), token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The loop runs on the thread pool, but the collection view belongs to the UI thread, so
        /// Refresh is sent through the dispatcher. Failures are logged, not thrown.
        /// </summary>
        private void RefreshCurrentViewOfRedlines()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                { AvailableRedlines.Refresh(); });
            }
            catch (Exception e)
            {
                Log.Error("Error in refreshing ICollectionView: ", e);
            }
        }

        /// <summary>
        /// Runs one diff pass under the semaphore. It fetches the assignments that match the
        /// filter, adds those not yet listed and removes listed ones that did not come back. It
        /// posts the rest to be updated in place from the fresh resource. Up to four
        /// UpdateFromResource calls run at once. The pass waits for all of them before it clears
        /// IsRefreshing and releases the semaphore. Errors are logged and swallowed.
        /// </summary>
        private async Task PopulateListOfRedlines()
        {
            await _listSemaphore.WaitAsync();
            IsRefreshing = true;

            try
            {
                // An empty token makes GetAssignments start its backward paging from the first
                // page.
                ContinuationToken = "";
                var filter = CreateQueryFilter();

                var assignments = await GetAssignments(_redliningServiceClient, filter);

                // All three sets match by Id through _comparer. For example, if the server returns
                // ids {1,2,3} and {2,3,4} are listed, 1 is new, 4 is removed and 2 and 3 are
                // updated.
                var newAssignments = assignments.Except(_listOfAssignmentResources, _comparer).ToList();
                var removedAssignments = _listOfAssignmentResources.Except(assignments, _comparer).ToList();
                var alreadyListed = assignments.Intersect(_listOfAssignmentResources, _comparer).ToList();

                Func<Tuple<RedlinesViewModel, AssignmentResource>, Task> action = async (tuple) => await tuple.Item1.UpdateFromResource(tuple.Item2);               

                var ab = new ActionBlock<Tuple<RedlinesViewModel, AssignmentResource>>
                    (
                        action,
                        new ExecutionDataflowBlockOptions() { MaxDegreeOfParallelism = 4 }
                    );

                foreach (var assignment in newAssignments)
                {
                    _listOfAssignmentResources.Add(assignment);
                    var redlineViewModel = new RedlinesViewModel(assignment, _loggedInUser, this, _redliningServiceClient, _accessServicesClient, _navigator);
                    ab.Post(new Tuple<RedlinesViewModel, AssignmentResource>(redlineViewModel, assignment));
                    // The resource is added to _listOfAssignmentResources before the view model
                    // goes into Items, so the two stay in step by Id.
                    Items.Add(redlineViewModel);
                }

                foreach (var assignment in removedAssignments)
                {
                    var vm = Items.FirstOrDefault(a => a.Assignment.Id == assignment.Id);
                    if (vm != null)
                    {
                        RemoveItem(vm);
                    }
                }

                foreach (var assignmentAlreadyInList in alreadyListed)
                {
                    var currentItemInListViewModel = Items.FirstOrDefault(a => a.Assignment != null && a.Assignment.Id == assignmentAlreadyInList.Id);
                    var assignmentFromInitialPreloadingPass = assignments.FirstOrDefault(a => a.Id == assignmentAlreadyInList.Id);
                    
                    if (currentItemInListViewModel != null && assignmentFromInitialPreloadingPass != null)
                    {
                        ab.Post(new Tuple<RedlinesViewModel, AssignmentResource>(currentItemInListViewModel, assignmentFromInitialPreloadingPass));
                    }
                }

                var allCreationDates = new List<DateTimeOffset>();

                foreach (AssignmentResource assignment in _listOfAssignmentResources)
                {
                    allCreationDates.Add(assignment.CreatedOn);
                }

                // With nothing listed, the bounds keep their MinValue and MaxValue sentinels.
                if(allCreationDates.Count > 0)
                {
                    MaxDate = allCreationDates.Max();
                    MinDate = allCreationDates.Min();
                }
                
                // Complete stops the block taking new posts. Awaiting Completion lets the queued
                // updates finish while the semaphore is still held.
                ab.Complete();                
                await ab.Completion;
            }
            catch (Exception e)
            {
                Log.Error("Error refreshing the redlines", e);
            }
            finally
            {
                IsRefreshing = false;
                _listSemaphore.Release();
            }
        }

        /// <summary>
        /// Removes the assignment from both lists, matching by Id in the resource list and by
        /// reference in Items.
        /// </summary>
        public void RemoveItem(RedlinesViewModel vm)
        {
            var assignmentRM = _listOfAssignmentResources.FirstOrDefault(a => a.Id == vm.Assignment.Id);
            if (assignmentRM != null)
                _listOfAssignmentResources.Remove(assignmentRM);
            Items.Remove(vm);
        }

        public string ContinuationToken
        {
            get { return _continuationToken; }
            set
            {
                if (value == _continuationToken) return;
                _continuationToken = value;
                NotifyOfPropertyChange(() => ContinuationToken);
            }
        }

        /// <summary>
        /// Builds the service query text. The base always limits it to enterprise assignments with
        /// a status below Completed. Both flags give, for user u1, "... AND (assignedTo eq 'u1' OR
        /// assignedTo eq null)". Available alone also requires status Available. The user id is
        /// read even with no flags set, so this needs a signed-in user.
        /// </summary>
        private string CreateQueryFilter()
        {
            var filterFlags = new List<string>();
            if (FilterMyWork)
                filterFlags.Add("my");
            if (FilterAvailableWork)
                filterFlags.Add("available");

            var filter = string.Format(
                "assignmentType eq '{0}' AND status lt 'Completed'",
                "EnterpriseAssignment");

            var loggedInUserId = _loggedInUser.Auth0User.UserId;

            if (filterFlags.Intersect(new[] { "my", "available" }).Count() == 2)
            {
                filter += string.Format(
                    " AND (assignedTo eq '{0}' OR assignedTo eq null)", loggedInUserId);
            }
            else if (filterFlags.Intersect(new[] { "my" }).Any())
            {
                filter += string.Format(
                    " AND (assignedTo eq '{0}')", loggedInUserId);
            }
            else if (filterFlags.Intersect(new[] { "available" }).Any())
            {
                filter += string.Format(
                    " AND (assignedTo eq null AND status eq '{0}')", AssignmentStatus.Available);
            }
            return filter;
        }

      
        /// <summary>
        /// Fetches in two phases around MaxDate. The first phase pages, ten at a time, through
        /// every assignment created after MaxDate, until the server returns no token. The second
        /// phase pages backward from MaxDate through the shared ContinuationToken, so the last
        /// token it stores is the one Load More goes on from.
        /// </summary>
        public async Task<IEnumerable<AssignmentResource>> GetAssignments(RedliningServiceClient client, string filter)
        {
            List<AssignmentResource> allRetrievedAssignments = new List<AssignmentResource>();
            string preloadContinuationToken = null;
            do
            {
                var preloadPage = await client.Assignments.GetAllAsync
                    (filter + String.Format(" AND createdOn gt {0}",MaxDate.Value.ToUniversalTime().UtcDateTime.ToString("o")), "createdOn desc", 10, preloadContinuationToken).ConfigureAwait(false);

                preloadContinuationToken = preloadPage.ContinuationToken;
                    
                allRetrievedAssignments.AddRange(preloadPage.Values);
                    
            } while (!string.IsNullOrEmpty(preloadContinuationToken));

            PageableCollectionResponse<AssignmentResource> assignmentPage;
            int numberOfItemsToRequest = 0;
            int numberOfListOfAssignmentResourceItems = _listOfAssignmentResources.Count;
            // Sizes the first backward page by the number already listed: up to 10 listed gives
            // 10, and 23 listed gives 10 + 23 % 10 = 13. Later pages go back to 10.
            if (numberOfListOfAssignmentResourceItems <= 10)
            {
                numberOfItemsToRequest = 10;
            }
            else
            {
                numberOfItemsToRequest = 10 + (numberOfListOfAssignmentResourceItems % 10);
            }

            do
            {
                assignmentPage = await client.Assignments.GetAllAsync(filter + String.Format(" AND createdOn le {0}", MaxDate.Value.ToUniversalTime().UtcDateTime.ToString("o")), "createdOn desc", numberOfItemsToRequest, ContinuationToken).ConfigureAwait(false);
                ContinuationToken = assignmentPage.ContinuationToken;
                allRetrievedAssignments.AddRange(assignmentPage.Values);
                numberOfItemsToRequest = 10;

            } while (NeedToGetMoreAssignments(assignmentPage));
            
            return allRetrievedAssignments;
        }

        /// <summary>
        /// Backward paging stops at the first of these cases: nothing is listed yet, the server
        /// returned no continuation token, or the page reached an assignment created at or before
        /// MinDate, so the range already shown is covered.
        /// </summary>
        private bool NeedToGetMoreAssignments(PageableCollectionResponse<AssignmentResource> assignmentPage)
        {
            if (_listOfAssignmentResources == null || !_listOfAssignmentResources.Any())
            {
                return false;

            }
            if (String.IsNullOrWhiteSpace(assignmentPage.ContinuationToken))
            {
                return false;
            }

            if (assignmentPage.Values.Any(x => x.CreatedOn <= MinDate))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Public entry for a manual refresh. It is one diff pass followed by a view refresh on the
        /// UI thread.
        /// </summary>
        public async Task RefreshRedlines()
        {
            await PopulateListOfRedlines();
            RefreshCurrentViewOfRedlines();
        }

        /// <summary>
        /// async void so that it can be bound as a UI action. Exceptions inside the fetch are
        /// logged there and do not reach this method.
        /// </summary>
        public async void LoadMore()
        {
            await FetchNextAssignmentPage();
            RefreshCurrentViewOfRedlines();
        }

        /// <summary>
        /// Loads one older page of ten from the stored continuation token and does nothing when
        /// there is none. These assignments are added without diffing, and MaxDate stays as it is.
        /// Only MinDate moves down to the oldest CreatedOn now listed.
        /// </summary>
        public async Task FetchNextAssignmentPage()
        {
            if (string.IsNullOrWhiteSpace(ContinuationToken))
                return;

            await _listSemaphore.WaitAsync();
            IsRefreshing = true;

            try
            {
                var newlyLoadedAssignments = new List<AssignmentResource>();
                var filter = CreateQueryFilter();

                // No createdOn clause is added here. The position comes only from the continuation
                // token.
                var assignmentPage = await _redliningServiceClient.Assignments.GetAllAsync(filter, "createdOn desc", 10, ContinuationToken).ConfigureAwait(false);

                ContinuationToken = assignmentPage.ContinuationToken;
                newlyLoadedAssignments.AddRange(assignmentPage.Values);

                Func<Tuple<RedlinesViewModel, AssignmentResource>, Task> action
                    = async (tuple) => await tuple.Item1.UpdateFromResource(tuple.Item2);

                var ab = new ActionBlock<Tuple<RedlinesViewModel, AssignmentResource>>
                    (
                        action,
                        new ExecutionDataflowBlockOptions() {MaxDegreeOfParallelism = 4}
                    );

                foreach (AssignmentResource assignment in newlyLoadedAssignments)
                {
                    _listOfAssignmentResources.Add(assignment);
                    var redlineViewModel = new RedlinesViewModel(assignment, _loggedInUser, this, _redliningServiceClient, _accessServicesClient, _navigator);
                    ab.Post(new Tuple<RedlinesViewModel, AssignmentResource>(redlineViewModel, assignment));
                    Items.Add(redlineViewModel);
                }

                var allCreationDates = new List<DateTimeOffset>();

                foreach (AssignmentResource assignment in _listOfAssignmentResources)
                {
                    allCreationDates.Add(assignment.CreatedOn);
                }

                // Min throws on an empty list. The catch below logs that case.
                MinDate = allCreationDates.Min();

                ab.Complete();
                await ab.Completion;
            }
            catch (Exception e)
            {
                Log.Error("Error in loading more redlines: ", e);
            }
            finally
            {
                IsRefreshing = false;
                _listSemaphore.Release();
            }
        }

        /// <summary>
        /// Clears the definition query through the navigator.
        /// </summary>
        public async void ShowAllRedlines()
        {
            await _navigator.ClearDefinitionQueryAsync();
        }
    }

    /// <summary>
    /// Two resources are equal when their Ids match, so a fresh copy of a listed assignment from
    /// the server counts as already listed. GetHashCode uses the same Id, to agree with Equals.
    /// </summary>
    class AssignmentEqualityComparer : IEqualityComparer<AssignmentResource>
    {
        public bool Equals(AssignmentResource x, AssignmentResource y)
        {
            return x.Id == y.Id;
        }

        public int GetHashCode(AssignmentResource obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
