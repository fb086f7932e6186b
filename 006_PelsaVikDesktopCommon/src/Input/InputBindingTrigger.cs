using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace PelsaVik.Desktop.Common.Input
{
    /// <summary>
    /// Fires its actions when a key press on the element it is attached to (or inside it) matches
    /// the gesture of its input binding, while enabled; the key press is then handled.
    /// </summary>
    public class InputBindingTrigger : TriggerBase<FrameworkElement>
    {
        public InputBinding InputBinding { get; set; }

        public bool IsEnabled { get; set; } = true;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewKeyDown += OnPreviewKeyDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewKeyDown -= OnPreviewKeyDown;
            base.OnDetaching();
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsEnabled || e.Handled || InputBinding?.Gesture == null)
                return;
            if (InputBinding.Gesture.Matches(AssociatedObject, e))
            {
                InvokeActions(InputBinding.CommandParameter);
                e.Handled = true;
            }
        }
    }
}
