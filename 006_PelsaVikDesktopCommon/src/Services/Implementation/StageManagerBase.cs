using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Caliburn.Micro;
using PelsaVik.Desktop.Common.Extensions;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.WindowsPresentation;
using PelsaVik.WindowsPresentation.Controls;

namespace PelsaVik.Desktop.Common.Services.Implementation;

/// <summary>
/// A services that manages all stages in the application.
/// </summary>
public abstract class StageManagerBase : IStageManager
{
    private readonly IInputManager? _inputManager;
    private readonly List<Lazy<IStage, INamed>> _stages;

    private readonly Lazy<BindableCollection<WindowStage>> _stagesFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="StageManagerBase"/> class.
    /// </summary>
    /// <param name="inputManager">The input manager.</param>
    /// <param name="stages">The set of stages available in the system.</param>
    protected StageManagerBase(IInputManager? inputManager, IEnumerable<Lazy<IStage, INamed>> stages)
    {
        _inputManager = inputManager;
        _stages = stages.ToList();
        // Views are built only on first access to Stages, so stage instances and their views are
        // not created at construction.
        _stagesFactory = new Lazy<BindableCollection<WindowStage>>(() => BuildStages(_stages));
    }

    /// <summary>
    /// Without an input manager, opening or closing stages never touches keyboard shortcuts.
    /// </summary>
    protected StageManagerBase(IEnumerable<Lazy<IStage, INamed>> stages) : this(null, stages)
    { }

    /// <summary>
    /// Gets the stage with the given name.
    /// </summary>
    /// <param name="name">
    /// The name of the view model associated with the stage.
    /// </param>
    /// <returns>
    /// The stage.
    /// </returns>
    public virtual IStage GetStage(string name)
    {
        var stage = _stages.FindByName(name);
        // Returns null when no stage has the given name.
        return stage?.Value;
    }

    /// <summary>
    /// Gets the list of Stages.
    /// </summary>
    public BindableCollection<WindowStage> Stages => _stagesFactory.Value;

    private BindableCollection<WindowStage> BuildStages(IEnumerable<Lazy<IStage, INamed>> stages)
    {
        var stageList = new BindableCollection<WindowStage>();

        foreach (var metadata in stages)
        {
            var stage = metadata.Value;
            // Every stage must resolve to a WindowStage view; any other view type or no view
            // aborts building the whole collection.
            var stageView = stage.BindToView(false) as WindowStage;

            if (stageView != null)
            {
                CreateBindings(stage, stageView);
                // Subscribed once per view; the collection is built a single time, so handlers are
                // not duplicated.
                stageView.IsOpenChanged += IsOpenChanged;
                stageList.Add(stageView);
            }
            else
            {
                throw new InvalidOperationException(string.Format("Cannot locate a view for {0} that is of type {1}.",
                                  metadata.Metadata.Name, stage.GetType()));
            }
        }

        return stageList;
    }

    private void IsOpenChanged(object sender, RoutedEventArgs e)
    {
        if (_inputManager is null)
            return;
        var stage = sender as WindowStage;
        // Checks all stages rather than just the sender, so shortcuts come back only after the
        // last open stage closes.
        if (Stages.Any(s => s.IsOpen))
            _inputManager.DisableShortcuts(TreeHelper.TryFindParent<Window>(stage));
        else
            _inputManager.EnableShortcuts(TreeHelper.TryFindParent<Window>(stage));
    }

    protected virtual void CreateBindings(IStage stage, WindowStage stageView)
    {
        // One-way from IsActive, so opening and closing a stage is driven by the view model's
        // activation, not by the view.
        var openBinding = new Binding
        {
            Source = stage,
            Path = new PropertyPath("IsActive"),
            Mode = BindingMode.OneWay
        };
        stageView.SetBinding(WindowStage.IsOpenProperty, openBinding);

        var titleBinding = new Binding
        {
            Source = stage,
            Path = new PropertyPath("DisplayName"),
            Mode = BindingMode.OneWay
        };
        stageView.SetBinding(WindowStage.TitleProperty, titleBinding);
    }
}
