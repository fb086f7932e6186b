using PelsaVik.WindowsPresentation.Data;
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// Represents a control that presents modal stage dialogs.
    /// </summary>
    [StyleTypedProperty(Property = "ItemsContainerStyle", StyleTargetType = typeof(WindowStage))]
    public class StagesControl : ItemsControl
    {
        /// <summary>
        /// Static constructor.
        /// </summary>
        static StagesControl()
        {
            // Picks up the theme style keyed by this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(StagesControl), new FrameworkPropertyMetadata(typeof(StagesControl)));
        }

        /// <summary>
        /// Create or identify the element that is used to display the given item.
        /// </summary>
        /// <returns>
        /// The element that is used to display the given item.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new WindowStage();
        }

        /// <summary>
        /// Determines if the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <returns>
        /// true if the item is (or is eligible to be) its own container; otherwise, false.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // WindowStage items are used directly instead of being wrapped in another stage.
            return item is WindowStage;
        }

        /// <summary>
        /// Prepares the specified element to display the specified item.
        /// </summary>
        /// <param name="element">
        /// Element used to display the specified item.
        /// </param>
        /// <param name="item">
        /// Specified item.
        /// </param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            //prepare
            base.PrepareContainerForItemOverride(element, item);
            var stage = (WindowStage)element;
            AttachHandlers(stage);
            // Closed stages are collapsed so they take no layout space.
            stage.Visibility = stage.IsOpen ? Visibility.Visible : Visibility.Collapsed;
            if (stage.IsOpen)
            {
                // Only an open stage changes the stacking, so a closed one is skipped here.
                HandleStageChanges(stage, TreeHelper.TryFindParent<ModernWindow>(this));
            }
        }

        /// <summary>
        /// Attaches handlers
        /// </summary>
        private void AttachHandlers(WindowStage stage)
        {
            var notifier = new PropertyChangeNotifier(stage, WindowStage.IsOpenProperty);
            notifier.ValueChanged += StageIsOpenChanged;
            // The notifier is kept on the stage so it stays reachable for as long as the stage is.
            stage.IsOpenPropertyChangeNotifier = notifier;
        }

        /// <summary>
        /// Executes when the <see cref="WindowStage.IsOpenProperty"/> is changed.
        /// </summary>
        private void StageIsOpenChanged(object sender, EventArgs e)
        {
            //handle changes
            var stage = GetStage(sender);
            stage.Visibility = stage.IsOpen ? Visibility.Visible : Visibility.Collapsed;
            HandleStageChanges(stage, TreeHelper.TryFindParent<ModernWindow>(this));
        }

        /// <summary>
        /// Handles stage changes
        /// </summary>
        private void HandleStageChanges(WindowStage stage, ModernWindow window)
        {
            // Without a hosting window there is nothing to redraw, so the stages are left
            // unordered.
            if (stage is null || window is null)
            {
                return;
            }
            ReorderStages(stage);
            window.UpdateStages(stage, GetOpenStages());
        }

        /// <summary>
        /// Reorders stages
        /// </summary>
        private void ReorderStages(WindowStage stage)
        {
            // Other open stages keep their relative order but are renumbered from zero, and the
            // given stage, if open, goes one above them. For example, others at 5, 2 and 9 become
            // 1, 0 and 2, and the stage gets 3.
            var stages = GetStages()
                .Where(s => s.IsOpen && s != stage)
                .OrderBy(Panel.GetZIndex)
                .ToArray();
            var zindex = 0;
            foreach (var s in stages)
            {
                Panel.SetZIndex(s, zindex++);
            }
            // A stage that has just closed keeps its old z-index, since only open stages are
            // restacked and reported.
            if (stage.IsOpen)
            {
                Panel.SetZIndex(stage, zindex);
            }
        }

        /// <summary>
        /// Returns stages
        /// </summary>
        private System.Collections.Generic.IEnumerable<WindowStage> GetStages()
        {
            return Items.Cast<object>().Select(item => GetStage(item));
        }

        /// <summary>
        /// Returns open stages
        /// </summary>
        private WindowStage[] GetOpenStages()
        {
            return GetStages()
                .Where(s => s.IsOpen)
                .ToArray();
        }

        /// <summary>
        /// Returns the stage associated with the specified item.
        /// </summary>
        private WindowStage GetStage(object item)
        {
            //special cases
            if (item is WindowStage stage)
            {
                return stage;
            }
            if (item is PropertyChangeNotifier notifier)
            {
                // The change handler's sender is the notifier, so the stage is reached through its
                // property source.
                return GetStage(notifier.PropertySource);
            }
            //default
            return (WindowStage)ItemContainerGenerator.ContainerFromItem(item);
        }
    }
}
