/*
 * Holds at most one tools visual as its only visual child, made by binding a
 * RichTextEditorToolsViewModel to its view, and lays it out above the editor's top edge.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using PelsaVik.Desktop.Common.Extensions;
using PelsaVik.Desktop.Common.ViewModels.RichTextEditor;

namespace PelsaVik.Desktop.Common.Adorners
{
    /// <summary>
    /// Shows the rich text tools just above the adorned editor, acting on <see cref="TextBox"/>.
    /// Show builds the tools for the given options and adds the adorner to the editor's adorner
    /// layer; Hide removes it.
    /// </summary>
    public class RichTextToolBarAdorner : Adorner
    {
        private UIElement _tools;
        private AdornerLayer _layer;

        public RichTextToolBarAdorner(UIElement adornedElement) : base(adornedElement)
        {
        }

        public RichTextBox TextBox { get; set; }

        public void Show(RichTextOptions options)
        {
            // Hiding first lets Show be called repeatedly: the old tools and layer registration
            // are removed before new ones are added.
            Hide();
            var viewModel = new RichTextEditorToolsViewModel(options);
            viewModel.SetTarget(TextBox);
            if (AdornedElement is Control container)
                viewModel.SetContainer(container);

            _tools = viewModel.BindToView();
            // When BindToView gives null, the adorner is still added to the layer but has no
            // children to draw.
            if (_tools != null)
                AddVisualChild(_tools);

            _layer = AdornerLayer.GetAdornerLayer(AdornedElement);
            _layer?.Add(this);
        }

        public void Hide()
        {
            _layer?.Remove(this);
            _layer = null;
            if (_tools != null)
                RemoveVisualChild(_tools);
            _tools = null;
        }

        protected override int VisualChildrenCount => _tools == null ? 0 : 1;

        protected override Visual GetVisualChild(int index) => _tools;

        protected override Size MeasureOverride(Size constraint)
        {
            // An infinite size lets the tools take their natural size rather than the editor's.
            _tools?.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // A negative top puts the tools just above the editor: a bar 30 high spans y -30 to 0.
            if (_tools != null)
                _tools.Arrange(new Rect(new Point(0, -_tools.DesiredSize.Height), _tools.DesiredSize));
            return finalSize;
        }
    }
}
