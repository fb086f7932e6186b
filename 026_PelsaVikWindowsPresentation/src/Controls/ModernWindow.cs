using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// The application's window. Its stages control reports the open stages here, and the topmost
    /// one becomes <see cref="ActiveStage"/>.
    /// </summary>
    public class ModernWindow : Window
    {
        private static readonly DependencyPropertyKey ActiveStagePropertyKey =
            DependencyProperty.RegisterReadOnly("ActiveStage", typeof(WindowStage), typeof(ModernWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty ActiveStageProperty = ActiveStagePropertyKey.DependencyProperty;

        static ModernWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernWindow), new FrameworkPropertyMetadata(typeof(ModernWindow)));
        }

        public WindowStage ActiveStage => (WindowStage)GetValue(ActiveStageProperty);

        /// <summary>
        /// Called when <paramref name="stage"/> opened or closed; <paramref name="openStages"/> are
        /// the stages open now.
        /// </summary>
        public void UpdateStages(WindowStage stage, WindowStage[] openStages)
        {
            SetValue(ActiveStagePropertyKey, openStages.OrderBy(Panel.GetZIndex).LastOrDefault());
        }
    }
}
