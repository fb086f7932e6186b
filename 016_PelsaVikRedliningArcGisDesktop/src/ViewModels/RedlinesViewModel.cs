/*
 * Backs one redline assignment card in a list owned by ShowRedlinesViewModel, exposing bindable
 * display values and button visibility flags that raise Caliburn.Micro change notifications. The
 * constructor sets a placeholder date and picture. UpdateFromResource then fetches the parent
 * assignment and the users it names; when the parent is a FieldAssignment it fills in the owner,
 * assignee, dates, picture and which actions are shown. The assign, unassign, complete and
 * take-ownership actions call the redlining service and feed the returned resource back through
 * UpdateFromResource, or re-run it with the current assignment when a call fails. Complete and
 * take-ownership are deferred: they store an action that runs only when Yes is called after the
 * confirmation panel has been shown.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Security.Policy;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelsaVik.Redlining.ArcGisDesktop.ArcObjectsHelpers;
using PelsaVik.Redlining.Contracts.Resources;
using PelsaVik.Redlining.SDK;
using PelsaVik.Services.Access.Contracts.Resources;
using PelsaVik.Services.Access.SDK;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Extensions;
using Application = System.Windows.Forms.Application;
using PelsaVik.Redlining.ArcGisDesktop.Properties;


namespace PelsaVik.Redlining.ArcGisDesktop.ViewModels
{
    public class RedlinesViewModel : Screen
    {
        #region members

        /// <summary>
        /// The logger is named after the declaring type, which is found by reflection on the
        /// current method, so this line carries no hard-coded type name.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Stays null until the first UpdateFromResource call; the resource passed to the
        /// constructor is used only for its creation date and is not stored here.
        /// </summary>
        private AssignmentResource _assignment;
        private readonly Client.Auth.Contracts.User _loggedInUser;
        private readonly ShowRedlinesViewModel _manager;
        private readonly RedliningServiceClient _redliningServiceClient;
        private readonly AssignmentNavigator _navigator;
        private readonly AccessService _access;

        private DateTimeOffset _completedOn;
        private Uri _picture;
        private string _fieldOwner;
        private string _assignedTo;
        private bool _assignToMeIsVisible;
        private bool _takeOwnershipIsVisible;
        private bool _completeIsVisible;
        private bool _unassignIsVisible;
        private bool _confirmationPanelIsVisible;

        /// <summary>
        /// Pending server action queued by Complete or TakeOwnership; Yes runs it and No clears it.
        /// </summary>
        private Func<Task> _confirmationAction;
        private string _confirmationText;
        private bool _progressBarIsVisible;
        private DateTimeOffset _createdOn;
        private string _defaultPicturePath;
        /// <summary>
        /// The Loading text is replaced right away in the constructor by the creation date, and
        /// later by the parent's completion date.
        /// </summary>
        private string _displayCompletedOnDate = Resources.Loading;
        /// <summary>
        /// Starts true so that it and the confirmation flag, which starts false, are already
        /// opposite, as their two setters keep them.
        /// </summary>
        private bool _actionPanelIsVisible = true;

        #endregion

        public RedlinesViewModel(AssignmentResource resource, Client.Auth.Contracts.User loggedInUser, ShowRedlinesViewModel manager,
                                           RedliningServiceClient redliningServiceClient, AccessServicesClient accessServicesClient, AssignmentNavigator navigator)
        {
            _loggedInUser = loggedInUser;
            _manager = manager;
            _redliningServiceClient = redliningServiceClient;
            // Wraps the access client with Akavache's secure blob cache; used below to look up the
            // users named by CompletedBy and AssignedTo.
            _access = new AccessService(accessServicesClient, Akavache.BlobCache.Secure);
            _navigator = navigator;

            InitializeViewModelFromResource(resource);
        }

        private void InitializeViewModelFromResource(AssignmentResource newAssignmentResource)
        {
            CreatedOn = newAssignmentResource.CreatedOn;
            // Until UpdateFromResource runs, the card shows the creation time, formatted with the
            // "g" pattern (short date plus short time) in the current culture.
            DisplayCompletedOnDate = CreatedOn.DateTime.ToLocalTime().ToString("g", CultureInfo.CurrentCulture); 
            var assemblyName = $"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name}" + ";";
            _defaultPicturePath = assemblyName +  "component/Resources/DarkGray.png";
            Picture = new Uri(_defaultPicturePath, UriKind.Absolute);
        }

        public string DisplayCompletedOnDate
        {
            get
            {
                return _displayCompletedOnDate;
            }

            set
            {
                if (value == _displayCompletedOnDate)
                {
                    return;
                }

                _displayCompletedOnDate = value;
                NotifyOfPropertyChange(nameof(DisplayCompletedOnDate));
            }
        }

        public DateTimeOffset CompletedOn
        {
            get
            {
                return _completedOn;
            }

            set
            {
                if (value == _completedOn)
                {
                    return;
                }

                _completedOn = value;
                NotifyOfPropertyChange(nameof(CompletedOn));
            }
        }

        public DateTimeOffset CreatedOn
        {
            get
            {
                return _createdOn;
            }

            set
            {
                if (value.Equals(_createdOn))
                {
                    return;
                }

                _createdOn = value;
                NotifyOfPropertyChange(() => CreatedOn);
            }
        }

        public Uri Picture
        {
            get
            {
                return _picture;
            }

            set
            {
                if (Equals(value, _picture))
                {
                    return;
                }

                _picture = value;
                NotifyOfPropertyChange(() => Picture);
            }
        }

        public string FieldOwner
        {
            get
            {
                return _fieldOwner;
            }

            set
            {
                if (value == _fieldOwner)
                {
                    return;
                }

                _fieldOwner = value;
                NotifyOfPropertyChange(() => FieldOwner);
            }
        }

        public string AssignedTo
        {
            get
            {
                return _assignedTo;
            }

            set
            {
                if (value == _assignedTo)
                {
                    return;
                }

                _assignedTo = value;
                NotifyOfPropertyChange(() => AssignedTo);
            }
        }

        public bool AssignToMeIsVisible
        {
            get
            {
                return _assignToMeIsVisible;
            }

            set
            {
                if (value == _assignToMeIsVisible)
                {
                    return;
                }

                _assignToMeIsVisible = value;
                NotifyOfPropertyChange(() => AssignToMeIsVisible);
            }
        }

        public bool UnassignIsVisible
        {
            get
            {
                return _unassignIsVisible;
            }

            set
            {
                if (value == _unassignIsVisible)
                {
                    return;
                }

                _unassignIsVisible = value;
                NotifyOfPropertyChange(() => UnassignIsVisible);
            }
        }

        public bool CompleteIsVisible
        {
            get
            {
                return _completeIsVisible;
            }

            set
            {
                if (value == _completeIsVisible)
                {
                    return;
                }

                _completeIsVisible = value;
                NotifyOfPropertyChange(() => CompleteIsVisible);
            }
        }

        public bool TakeOwnershipIsVisible
        {
            get
            {
                return _takeOwnershipIsVisible;
            }

            set
            {
                if (value == _takeOwnershipIsVisible)
                {
                    return;
                }

                _takeOwnershipIsVisible = value;
                NotifyOfPropertyChange(() => TakeOwnershipIsVisible);
            }
        }

        public bool ConfirmationPanelIsVisible
        {
            get
            {
                return _confirmationPanelIsVisible;
            }

            set
            {
                if (value == _confirmationPanelIsVisible)
                {
                    return;
                }

                _confirmationPanelIsVisible = value;
                // The two panel setters call each other, and the equality guard at the top ends
                // the loop: setting this to true sets ActionPanelIsVisible to false, whose setter
                // sets this back to true, which now matches and returns.
                ActionPanelIsVisible = !_confirmationPanelIsVisible;

                NotifyOfPropertyChange(() => ConfirmationPanelIsVisible);
            }
        }

        public bool ProgressBarIsVisible
        {
            get
            {
                return _progressBarIsVisible;
            }

            set
            {
                if (value == _progressBarIsVisible)
                {
                    return;
                }

                _progressBarIsVisible = value;

                // Showing the progress bar hides all four action buttons; hiding it brings none
                // back, because the buttons are only recomputed by UpdateFromResource.
                if (value)
                {
                    AssignToMeIsVisible = false;
                    UnassignIsVisible = false;
                    TakeOwnershipIsVisible = false;
                    CompleteIsVisible = false;
                }

                NotifyOfPropertyChange(() => ProgressBarIsVisible);
            }
        }

        public string ConfirmationText
        {
            get
            {
                return _confirmationText;
            }

            set
            {
                if (value == _confirmationText)
                {
                    return;
                }

                _confirmationText = value;
                NotifyOfPropertyChange(() => ConfirmationText);
            }
        }

        public bool ActionPanelIsVisible
        {
            get
            {
                return _actionPanelIsVisible;
            }

            set
            {
                if (value == _actionPanelIsVisible)
                {
                    return;
                }

                _actionPanelIsVisible = value;
                // Mirror of the ConfirmationPanelIsVisible setter; the equality guards on both
                // sides stop the mutual calls after one round.
                ConfirmationPanelIsVisible = !_actionPanelIsVisible;
                NotifyOfPropertyChange(() => ActionPanelIsVisible);
            }
        }

        public AssignmentResource Assignment
        {
            get
            {
                return _assignment;
            }

            set
            {
                if (Equals(value, _assignment))
                {
                    return;
                }

                _assignment = value;
                NotifyOfPropertyChange(() => Assignment);
            }
        }

        /// <summary>
        /// Fetched by UpdateFromResource only while it is still null, so it stays null if the
        /// assignment has no parent or the fetch fails, and the next update tries again.
        /// </summary>
        public AssignmentResource ParentAssignment { get; set; }

        /// <summary>
        /// The resolved user for the assignment's AssignedTo; it is kept between updates and looked
        /// up again only when the assignee id changes.
        /// </summary>
        private UserResource AssignedToUser { get; set; }

        /// <summary>
        /// The user who completed the parent; it is looked up once and reused on every later update
        /// unless the lookup failed.
        /// </summary>
        private UserResource ParentCompletedByUser { get; set; }


        /// <summary>
        /// Refreshes the card from a newer resource of the same assignment. Null input leaves
        /// everything unchanged, including Assignment.
        /// </summary>
        public async Task UpdateFromResource(AssignmentResource newAssignmentResource)
        {
            if (newAssignmentResource == null)
            {
                return;
            }

            if (ParentAssignment == null)
            {
                await InitializeParentResource(newAssignmentResource);
            }

            // The display fields and button flags are filled only for children of a
            // FieldAssignment parent; for any other parent, or none, only Assignment is replaced
            // at the end.
            if (ParentAssignment != null && ParentAssignment.AssignmentType == "FieldAssignment")
            {
                if (ParentCompletedByUser == null)
                {
                    try
                    {
                        ParentCompletedByUser = await _access.UserOrApiKeyAsync(ParentAssignment.CompletedBy);
                    }
                    catch (Exception e)
                    {
                        // A failed lookup leaves ParentCompletedByUser null, so the owner shows
                        // "Unknown Error" and the lookup is retried on the next update.
                        Log.Error(@"Error retrieving parent assignment's completed by user", e);
                    }
                }

                if (!string.IsNullOrEmpty(newAssignmentResource?.AssignedTo))
                {
                    // This compares against the previous Assignment, which is only replaced at the
                    // end, so the lookup runs just when the assignee changes. On the first update
                    // Assignment is null, so any non-empty assignee is looked up. A failed lookup
                    // keeps the earlier user.
                    if (newAssignmentResource.AssignedTo != Assignment?.AssignedTo)
                    {
                        try
                        {
                            AssignedToUser = await _access.UserOrApiKeyAsync(newAssignmentResource.AssignedTo);
                        }
                        catch (Exception e)
                        {
                            Log.Error(@"Error retrieving parent assignment", e);
                        }
                    }
                }
                else
                {
                    // With no assignee, the user is cleared so the card shows "Available" and the
                    // default picture.
                    AssignedToUser = null;
                }

                // Null when the parent has no completion time, so the Loading text or creation
                // date is not kept.
                DisplayCompletedOnDate = ParentAssignment.CompletedOn?.DateTime.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);
                // Falls back to the parent's creation time while the parent is not completed.
                CompletedOn = ParentAssignment.CompletedOn ?? ParentAssignment.CreatedOn;
                Picture = new Uri(AssignedToUser?.Picture ?? _defaultPicturePath, UriKind.Absolute);
                CreatedOn = newAssignmentResource.CreatedOn;
                if (string.IsNullOrEmpty(ParentCompletedByUser?.Username))
                {
                    FieldOwner = "Unknown Error";
                }
                else
                {
                    FieldOwner = ParentCompletedByUser.Username;

                }
                AssignedTo = AssignedToUser?.Username ?? "Available";
                // Hides the bar without restoring any buttons; the three lines below set each flag
                // directly.
                ProgressBarIsVisible = false;

                // Assign to me is shown only when AssignedTo is null. Example: the assignee
                // resolves to another user, so Take ownership is shown and Unassign and Complete
                // are hidden; if it resolves to the logged-in user, the reverse happens. If no
                // user resolved for a set assignee, all four stay hidden.
                AssignToMeIsVisible = newAssignmentResource.AssignedTo == null;
                TakeOwnershipIsVisible = AssignedToUser != null && AssignedToUser.Id != _loggedInUser.Auth0User.UserId;
                // Chained assignment, so Unassign and Complete always share one value.
                UnassignIsVisible = CompleteIsVisible = AssignedToUser != null && AssignedToUser.Id == _loggedInUser.Auth0User.UserId;
            }

            // Stored last so that the assignee comparison above still sees the previous resource.
            Assignment = newAssignmentResource;
        }

        private async Task InitializeParentResource(AssignmentResource newAssignmentResource)
        {
            if (newAssignmentResource.Parent != null)
            {
                try
                {
                    // Follows the parent link's HRef with a plain GET and reads the body as an
                    // AssignmentResource; an error is logged and leaves ParentAssignment null.
                    ParentAssignment = await _redliningServiceClient.Client.GetAsync(newAssignmentResource.Parent.HRef).ReadContentAsync<AssignmentResource>();
                }
                catch (Exception e)
                {
                    Log.Error("Error retrieving parent assignment", e);
                }
            }
        }

        /// <summary>
        /// Claiming needs two calls in sequence: assign to the current user, then start. The card
        /// is then rebuilt from the started resource. On failure the progress bar is hidden again
        /// and the card's buttons are shown again from its current assignment.
        /// </summary>
        public async Task AssignToMe()
        {
            ProgressBarIsVisible = true;
            try
            {
                var newAssignment = await _redliningServiceClient.Assignments.AssignAsync(Assignment, _loggedInUser.Auth0User.UserId);
                newAssignment = await _redliningServiceClient.Assignments.StartAsync(newAssignment);
                await UpdateFromResource(newAssignment);
            }
            catch (Exception e)
            {
                // The bar is hidden first, then the card is rebuilt from the unchanged Assignment;
                // its assignee matches itself, so no user lookup is repeated.
                ProgressBarIsVisible = false;
                Log.Error(@"Error assigning the redline", e);
                await UpdateFromResource(Assignment);
            }
        }

        /// <summary>
        /// Declines the assignment and rebuilds the card from the resource the service returns; a
        /// failure is handled the same way as in AssignToMe.
        /// </summary>
        public async Task Unassign()
        {
            ProgressBarIsVisible = true;
            try
            {
                var newAssignment = await _redliningServiceClient.Assignments.DeclineAsync(Assignment);
                await UpdateFromResource(newAssignment);
            }
            catch (Exception e)
            {
                ProgressBarIsVisible = false;
                Log.Error(@"Error unassigning the redline", e);
                await UpdateFromResource(Assignment);
            }
        }

        public void Complete()
        {
            // Only queued here; Yes runs it after showing the progress bar. On success the card
            // asks its manager to remove it from the list instead of refreshing itself.
            _confirmationAction = async () =>
            {
                try
                {
                    await _redliningServiceClient.Assignments.CompleteAsync(Assignment);
                    _manager.RemoveItem(this);
                }
                catch (Exception e)
                {
                    ProgressBarIsVisible = false;
                    Log.Error(@"Error completing the redline", e);
                    await UpdateFromResource(Assignment);
                }
            };
            ConfirmationText = "Are you sure?";
            // Through the paired setters, this also hides the action panel until Yes or No is
            // chosen.
            ConfirmationPanelIsVisible = true;
        }

        public void TakeOwnership()
        {
            // Same assign-then-start sequence as AssignToMe, but held until the user confirms with
            // Yes.
            _confirmationAction = async () =>
            {
                try
                {
                    var newAssignment = await _redliningServiceClient.Assignments.AssignAsync(Assignment, _loggedInUser.Auth0User.UserId);
                    newAssignment = await _redliningServiceClient.Assignments.StartAsync(newAssignment);
                    await UpdateFromResource(newAssignment);
                }
                catch (Exception e)
                {
                    ProgressBarIsVisible = false;
                    Log.Error(@"Error assigning the redline", e);
                    await UpdateFromResource(Assignment);
                }
            };
            ConfirmationText = "Take ownership?";
            ConfirmationPanelIsVisible = true;
        }

        /// <summary>
        /// Order matters: the progress bar hides the action buttons first, then closing the
        /// confirmation panel brings the action panel back, and only then does the queued action
        /// run and reset the buttons through UpdateFromResource.
        /// </summary>
        public async Task Yes()
        {
            ProgressBarIsVisible = true;
            ConfirmationPanelIsVisible = false;
            if (_confirmationAction != null)
            {
                await _confirmationAction();
            }
        }

        /// <summary>
        /// Drops the queued action so that a later Yes runs nothing, and returns to the action
        /// panel through the paired setters.
        /// </summary>
        public void No()
        {
            _confirmationAction = null;
            ConfirmationPanelIsVisible = false;
        }

        /// <summary>
        /// After the map zooms, makes this card the current item of the manager's AvailableRedlines
        /// view if it is not already. Failures are reported through the navigator's error message
        /// rather than the log.
        /// </summary>
        public async Task Zoom()
        {
            try
            {
                await _navigator.ZoomToAsync(Assignment);
                if (_manager.AvailableRedlines.CurrentItem != this)
                {
                    _manager.AvailableRedlines.MoveCurrentTo(this);
                }
            }
            catch (Exception e)
            {
                _navigator.SetErrorMessage(@"Failed to zoom", e);
            }
        }

        /// <summary>
        /// Same flow as Zoom, but pans the map to the assignment instead of zooming.
        /// </summary>
        public async Task Pan()
        {
            try
            {
                await _navigator.PanToAsync(Assignment);
                if (_manager.AvailableRedlines.CurrentItem != this)
                {
                    _manager.AvailableRedlines.MoveCurrentTo(this);
                }
            }
            catch (Exception e)
            {
                _navigator.SetErrorMessage(@"Failed to pan", e);
            }
        }

        /// <summary>
        /// Same flow as Zoom, applying the navigator's definition query for this assignment; its
        /// error text calls the feature show-only.
        /// </summary>
        public async Task SetDefinitionQuery()
        {
            try
            {
                await _navigator.SetDefinitionQueryAsync(Assignment);
                if (_manager.AvailableRedlines.CurrentItem != this)
                {
                    _manager.AvailableRedlines.MoveCurrentTo(this);
                }
            }
            catch (Exception e)
            {
                _navigator.SetErrorMessage(@"Failed to show-only", e);
            }
        }

        #region private
        #endregion
    }
}
