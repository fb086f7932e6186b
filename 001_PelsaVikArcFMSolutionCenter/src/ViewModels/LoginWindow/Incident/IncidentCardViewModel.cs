/*
 * Wraps one IncidentResource for display. InitializeFromResource copies its title, description,
 * status flags, local start and end times and comments into properties that raise change
 * notifications. The comments are exposed through a view sorted newest first. The date labels
 * combine resource format strings with either a humanized relative time or the raw date. The
 * constructor fills CommentsCollection before CreateCommentsView wraps it, and later updates clear
 * and refill that same collection so the view stays attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Caliburn.Micro;
using Humanizer;
using PelsaVik.ArcFMSolutionCenter.Properties;
using PelsaVik.ArcFMSolutionCenter.ViewModels.LoginWindow.Incident.ResourceObjects;
using PelsaVik.Desktop.Common.Extensions;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.LoginWindow.Incident;

public class IncidentCardViewModel : Caliburn.Micro.Screen
{
    private string? _title;
    private string? _description;
    private DateTime _startDate;
    private DateTime? _endDate;
    private bool _isActiveIncident;
    private bool _isResolved;

    public IncidentCardViewModel(IncidentResource incident)
    {
        InitializeFromResource(incident);
        Comments = CreateCommentsView();
    }

    private void InitializeFromResource(IncidentResource? resource)
    {
        Incident = resource;
        Title = Incident.Title;
        CommentsCollection.Clear();
        // A null comment list is treated as empty rather than failing.
        CommentsCollection.AddRange(resource.Comments ?? Enumerable.Empty<IncidentComment>());
        Description = Incident.Description;
        // The offset is converted to the machine's zone and then dropped, e.g. 10:00 +00:00 read
        // on a UTC+2 machine becomes a plain 12:00.
        StartDate = Incident.StartDateTime.ToLocalTime().DateTime;
        EndDate = Incident.EndDateTime?.ToLocalTime().DateTime;
        // Only Active and Closed set a flag; any other status leaves both flags false.
        IsActiveIncident = Incident.Status == ResourceObjects.IncidentStatus.Active;
        IsResolved = Incident.Status == ResourceObjects.IncidentStatus.Closed;
        // These are computed properties with no setter, so their bindings are refreshed by hand
        // after the fields change.
        NotifyOfPropertyChange(nameof(NotHasEndDate));
        NotifyOfPropertyChange("Severity");
        NotifyOfPropertyChange(nameof(HasEndDate));
    }


    public IncidentResource? Incident { get; set; }
    public bool NotHasEndDate => !EndDate.HasValue;

    public ICollectionView Comments { get; set; }

    public bool HasEndDate => Incident.EndDateTime.HasValue;

    public bool IsActiveIncident
    {
        get => _isActiveIncident;
        set => Set(ref _isActiveIncident, value);
    }

    public bool IsResolved
    {
        get => _isResolved;
        set => Set(ref _isResolved, value);
    }

    /// <summary>
    /// Every IncidentSeverity value, in declaration order, read once per card.
    /// </summary>
    public IReadOnlyList<ResourceObjects.IncidentSeverity> IncidentSeverity { get; } = Enum.GetValues(typeof(ResourceObjects.IncidentSeverity)).Cast<ResourceObjects.IncidentSeverity>().ToList();

    /// <summary>
    /// Active is left out of the selectable statuses.
    /// </summary>
    public IReadOnlyList<ResourceObjects.IncidentStatus> IncidentStatus { get; } = Enum.GetValues(typeof(ResourceObjects.IncidentStatus)).Cast<ResourceObjects.IncidentStatus>().Where(s => s != ResourceObjects.IncidentStatus.Active).ToList();

    public ObservableCollection<IncidentComment> CommentsCollection { get; } = new();

    public string? Title
    {
        get => _title;
        set => Set(ref _title, value);
    }

    public string? Description
    {
        get => _description;
        set => Set(ref _description, value);
    }

    public DateTime StartDate
    {
        get => _startDate;
        set => Set(ref _startDate, value);
    }

    /// <summary>
    /// Humanizer turns StartDate into relative text for the created label, whereas CreatedDateLabel
    /// below formats the raw date.
    /// </summary>
    public string CreatedDate => string.Format(Resources.Label_Created, DateHumanizeExtensions.Humanize(StartDate));

    public string CreatedDateLabel => string.Format(Resources.Label_Created, StartDate);

    public string ResolvedDate
    {
        get
        {
            // Without an end date the label is empty rather than a formatted blank.
            if (!EndDate.HasValue)
            {
                return string.Empty;
            }

            return string.Format(Resources.Label_Mitigated, EndDate.Humanize());

        }
    }

    public string ResolvedDateLabel
    {
        get
        {
            if (!EndDate.HasValue)
            {
                return string.Empty;
            }

            return string.Format(Resources.Label_Mitigated, EndDate);

        }
    }

    public DateTime? EndDate
    {
        get => _endDate;
        set
        {
            // HasEndDate is notified even when Set reports no change, because it depends on the
            // resource rather than this field.
            Set(ref _endDate, value);
            NotifyOfPropertyChange(nameof(HasEndDate));
        }
    }

    private ICollectionView CreateCommentsView()
    {
        // A CollectionViewSource over an ObservableCollection yields a ListCollectionView, which
        // the cast needs for sorting and live sorting.
        var view = (ListCollectionView?)new CollectionViewSource
        {
            Source = CommentsCollection
        }.View ?? throw new InvalidOperationException("The CollectionViewSource is not of the expected type.");

        // The newest comment comes first because the sort is descending on LastUpdated.
        view.SortDescriptions.Add(new SortDescription(nameof(IncidentComment.LastUpdated), ListSortDirection.Descending));
        view.IsLiveSorting = true;
        ((INotifyCollectionChanged)view).CollectionChanged += (s, e) =>
                                                              {
                                                                  // Only removals matter here; if the removal left no
                                                                  // current item, currency moves to the next position
                                                                  // so the view keeps a current comment.
                                                                  if(e.Action != NotifyCollectionChangedAction.Remove) return;
                                                                  if(view.CurrentItem == null) view.MoveCurrentToNext();
                                                              };
        return view;
    }
}
