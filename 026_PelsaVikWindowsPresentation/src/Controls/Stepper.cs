/*
 * Draws a horizontal progress stepper onto the template's PART_Canvas. Each ItemsSource item
 * becomes a labelled node dot, and each item after the first also stands for the transition
 * leading into it, drawn as a connecting line with a label above and an action element below. Item
 * texts and status flags are read by reflection, through the *MemberPath properties that name
 * public properties on the items. Each render clears the canvas and rebuilds every element:
 * elements are created, measured at infinite size, then placed by their DesiredSize around evenly
 * spaced centers that span ActualWidth. Renders are triggered by Loaded, by ItemsSource or
 * TransitionDisplayMemberPath changes, and by the data context raising PropertyChanged for the
 * property that ItemsSource is bound to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PelsaVik.WindowsPresentation.Controls;

public class Stepper : Control
{
    public Stepper()
    {
        // Moves the PropertyChanged subscription along with the data context, so that changes to
        // the bound source property cause a re-render.
        DataContextChanged += StepperDataContextChanged;

        // The brushes are resolved once, at construction. A missing key, or a resource that isn't
        // a SolidColorBrush, falls back to the named system brush.
        CompleteBrush = TryFindResource("SE_LightGreenBrush") as SolidColorBrush ?? Brushes.Lime;
        IncompleteBrush = TryFindResource("SE_MediumGrayBrush") as SolidColorBrush ?? Brushes.Gainsboro;
        ErroredBrush = TryFindResource("SE_RedBrush") as SolidColorBrush ?? Brushes.Firebrick;
    }

    /// <summary>
    /// These are plain CLR properties with no change notification, so a new brush is only seen on
    /// the next render.
    /// </summary>
    public Brush ErroredBrush { get; set; }
    public Brush IncompleteBrush { get; set; }
    public Brush CompleteBrush { get; set; }

    private void StepperDataContextChanged(object sender,
        DependencyPropertyChangedEventArgs e)
    {
        // The old context is unhooked first, so a replaced data context can no longer trigger
        // renders on this control.
        if (e.OldValue is INotifyPropertyChanged oldData)
        {
            oldData.PropertyChanged -= DataContextPropertyChanged;
        }

        if (e.NewValue is INotifyPropertyChanged newData)
        {
            newData.PropertyChanged += DataContextPropertyChanged;
        }
    }

    private void DataContextPropertyChanged(object sender,
        System.ComponentModel.PropertyChangedEventArgs e)
    {
        // ResolvedSourcePropertyName is the last segment of the ItemsSource binding path. When
        // ItemsSource isn't bound, path is null, and only a notification with a null property name
        // matches.
        var bindingExpression = GetBindingExpression(ItemsSourceProperty);
        var path = bindingExpression?.ResolvedSourcePropertyName;
        if (e.PropertyName == path)
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// The value must be usable as IEnumerable&lt;object&gt;. A sequence of value types fails that
    /// cast, and then nothing is drawn.
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(Stepper),
            new FrameworkPropertyMetadata(default(object),
                FrameworkPropertyMetadataOptions.AffectsArrange,
                OnItemsSourceChanged));

    public object ItemsSource
    {
        get => GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    /// <summary>
    /// Names the item property whose text labels each node. Changing it does not re-render by
    /// itself.
    /// </summary>
    public static readonly DependencyProperty StepDisplayMemberPathProperty =
        DependencyProperty.Register(nameof(StepDisplayMemberPath), typeof(string), typeof(Stepper),
            new PropertyMetadata(default(string)));

    public string StepDisplayMemberPath
    {
        get => (string)GetValue(StepDisplayMemberPathProperty);
        set => SetValue(StepDisplayMemberPathProperty, value);
    }

    /// <summary>
    /// Must name a bool property, because DetermineColor casts the value to bool. A null path, or a
    /// name that matches no property, counts as not complete.
    /// </summary>
    public static readonly DependencyProperty IsCompleteMemberPathProperty =
        DependencyProperty.Register(nameof(IsCompleteMemberPath), typeof(string), typeof(Stepper),
            new PropertyMetadata(default(string)));

    public string IsCompleteMemberPath
    {
        get => (string)GetValue(IsCompleteMemberPathProperty);
        set => SetValue(IsCompleteMemberPathProperty, value);
    }

    /// <summary>
    /// The error flag outranks the completion flag when choosing a color.
    /// </summary>
    public static readonly DependencyProperty IsErrorMemberPathProperty =
        DependencyProperty.Register(nameof(IsErrorMemberPath), typeof(string), typeof(Stepper),
            new PropertyMetadata(default(string)));

    public string IsErrorMemberPath
    {
        get => (string)GetValue(IsErrorMemberPathProperty);
        set => SetValue(IsErrorMemberPathProperty, value);
    }

    /// <summary>
    /// This is the only member path with a change callback, so setting it redraws at once.
    /// </summary>
    public static readonly DependencyProperty TransitionDisplayMemberPathProperty =
        DependencyProperty.Register(nameof(TransitionDisplayMemberPath), typeof(string), typeof(Stepper),
            new FrameworkPropertyMetadata(default(string), TransitionDisplayPathChanged));

    private static void TransitionDisplayPathChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        (d as Stepper)?.UpdateUI();
    }

    public string TransitionDisplayMemberPath
    {
        get => (string)GetValue(TransitionDisplayMemberPathProperty);
        set => SetValue(TransitionDisplayMemberPathProperty, value);
    }

    /// <summary>
    /// Supplies the tooltip for both the default transition label and the progress line.
    /// </summary>
    public static readonly DependencyProperty TransitionToolTipDisplayMemberPathProperty =
        DependencyProperty.Register(nameof(TransitionToolTipDisplayMemberPath), typeof(string), typeof(Stepper),
            new PropertyMetadata(default(string)));

    /// <summary>
    /// When either the template or the selector is non-null, transition labels become
    /// ContentControls instead of TextBlocks.
    /// </summary>
    public static readonly DependencyProperty TransitionTemplateProperty =
        DependencyProperty.Register(nameof(TransitionTemplate), typeof(DataTemplate), typeof(Stepper),
            new PropertyMetadata(default(DataTemplate)));

    public static readonly DependencyProperty TransitionTemplateSelectorProperty =
        DependencyProperty.Register(nameof(TransitionTemplateSelector), typeof(DataTemplateSelector),
            typeof(Stepper),
            new PropertyMetadata(default(DataTemplateSelector)));

    public static readonly DependencyProperty StepToolTipDisplayMemberPathProperty =
        DependencyProperty.Register(nameof(StepToolTipDisplayMemberPath), typeof(string), typeof(Stepper),
            new PropertyMetadata(default(string)));


    /// <summary>
    /// Same switch as TransitionTemplate, but for the elements placed below the progress line.
    /// </summary>
    public static readonly DependencyProperty TransitionActionTemplateProperty =
        DependencyProperty.Register(nameof(TransitionActionTemplate), typeof(DataTemplate), typeof(Stepper),
            new PropertyMetadata(default(DataTemplate)));

    public static readonly DependencyProperty TransitionActionTemplateSelectorProperty =
        DependencyProperty.Register(nameof(TransitionActionTemplateSelector), typeof(DataTemplateSelector),
            typeof(Stepper),
            new PropertyMetadata(default(DataTemplateSelector)));

    public DataTemplateSelector TransitionActionTemplateSelector
    {
        get => (DataTemplateSelector)GetValue(TransitionActionTemplateSelectorProperty);
        set => SetValue(TransitionActionTemplateSelectorProperty, value);
    }

    public DataTemplate TransitionActionTemplate
    {
        get => (DataTemplate)GetValue(TransitionActionTemplateProperty);
        set => SetValue(TransitionActionTemplateProperty, value);
    }

    public DataTemplate TransitionTemplate
    {
        get => (DataTemplate)GetValue(TransitionTemplateProperty);
        set => SetValue(TransitionTemplateProperty, value);
    }

    public DataTemplateSelector TransitionTemplateSelector
    {
        get => (DataTemplateSelector)GetValue(TransitionTemplateSelectorProperty);
        set => SetValue(TransitionTemplateSelectorProperty, value);
    }

    public string StepToolTipDisplayMemberPath
    {
        get => (string)GetValue(StepToolTipDisplayMemberPathProperty);
        set => SetValue(StepToolTipDisplayMemberPathProperty, value);
    }

    public string TransitionToolTipDisplayMemberPath
    {
        get => (string)GetValue(TransitionToolTipDisplayMemberPathProperty);
        set => SetValue(TransitionToolTipDisplayMemberPathProperty, value);
    }

    /// <summary>
    /// An attached Brush value that any DependencyObject can carry. Its default is null.
    /// </summary>
    public static readonly DependencyProperty StatusBrushProperty = DependencyProperty.RegisterAttached(
        "StatusBrush", typeof(Brush), typeof(Stepper), new PropertyMetadata(default(Brush)));

    public static void SetStatusBrush(DependencyObject element, Brush value)
    {
        element.SetValue(StatusBrushProperty, value);
    }

    public static Brush GetStatusBrush(DependencyObject element)
    {
        return (Brush)element.GetValue(StatusBrushProperty);
    }

    /// <summary>
    /// Holds the items after the first, each standing for the transition that ends at it. It is
    /// null when ItemsSource isn't IEnumerable&lt;object&gt;, and the lazy Skip re-enumerates the
    /// source on every access.
    /// </summary>
    private IEnumerable<object> MiddleSteps => (ItemsSource as IEnumerable<object>)?.Skip(1);

    static Stepper()
    {
        // Makes the control look up its default style, and so its PART_Canvas template, under its
        // own type.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Stepper),
            new FrameworkPropertyMetadata(typeof(Stepper)));
    }

    /// <summary>
    /// Stays null until the template is applied. Until then a render returns without drawing.
    /// </summary>
    private Canvas _canvas;
    private List<FrameworkElement> _transitionDescriptionsFrameworkElements;
    private List<FrameworkElement> _stepDescriptions;
    private Style _nodeEllipse;
    private Style _progressLineStyle;
    private List<FrameworkElement> _transactionActions;
    /// <summary>
    /// Sets the node diameter, the minimum line width, and the gap left between a node and the next
    /// progress line.
    /// </summary>
    private readonly double _ellipseWidth = 12;
    private static void OnItemsSourceChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e) => (d as Stepper)?.UpdateUI();

    public override void OnApplyTemplate()
    {
        // Rendering is deferred to Loaded, because before layout ActualWidth is still 0.
        _canvas = GetTemplateChild("PART_Canvas") as Canvas;
        Loaded += Stepper_Loaded;
        base.OnApplyTemplate();
    }

    private void Stepper_Loaded(object sender, RoutedEventArgs e)
    {
        UpdateUI();
    }

    private void UpdateUI()
    {
        RenderOnCanvas();
    }

    /// <summary>
    /// For example, a 40-wide element centered at 100 gets a left of 80. The element must already
    /// be measured.
    /// </summary>
    private double LeftFromCenter(FrameworkElement element, double centerX)
    {
        return centerX - element.DesiredSize.Width / 2.0;
    }

    private double TopFromCenter(FrameworkElement element, double centerY)
    {
        return centerY - element.DesiredSize.Height / 2.0;
    }

    private void RenderOnCanvas()
    {
        var stopWatch = new Stopwatch();
        stopWatch.Start();
        // The pattern matches a null count (no usable sequence) or a count of 0. So fewer than two
        // items returns before the clear, leaving earlier content on the canvas.
        if (MiddleSteps?.Count() is not > 0 or null)
        {
            stopWatch.Stop();
            return;
        }

        if (_canvas == null)
        {
            stopWatch.Stop();
            return;
        }

        _canvas.Children.Clear();
        // The styles are rebuilt on each render.
        UpdateEllipseStyle();
        UpdateRectangleStyle();

        _stepDescriptions = GenerateStepDescriptions();
        _transitionDescriptionsFrameworkElements = GenerateTransitionDescriptions();
        _transactionActions = GenerateTransitionActions();

        // Sets start and end to half the first and last step labels' widths, so those labels are
        // not clipped at the canvas edges. Either is 0 if there are no labels.
        var firstStepDescriptionWidth = _stepDescriptions.FirstOrDefault()?.DesiredSize.Width ?? 0 / 2.0;
        var lastStepDescriptionWidth = _stepDescriptions.LastOrDefault()?.DesiredSize.Width ?? 0 / 2.0;
        // Max cannot see an empty list here, since the check above guarantees at least two items
        // and one middle step. The 6 adds spacing between the two label rows.
        var descriptionHeight =
            _transitionDescriptionsFrameworkElements.Max(x => x.DesiredSize.Height) +
            _stepDescriptions.Max(x => x.DesiredSize.Height) +
            6;
        // The progress line sits 15 below the bottom edge of the step labels.
        var progressLineYCoordinate = descriptionHeight + 15;

        var start = firstStepDescriptionWidth / 2.0;
        var end = lastStepDescriptionWidth / 2.0;
        var width = ActualWidth;

        // Example: ActualWidth 400, with a first label 40 wide and a last label 60 wide, gives
        // start 20, end 30 and remaining 350. With 4 items (3 gaps), gapWidth is about 116.67 and
        // the centers fall at 20, 136.67, 253.33 and 370.
        double remainingSpace = width - start - end;
        // Clamps the span so a narrow or not-yet-laid-out control still gets a positive gap.
        remainingSpace = remainingSpace < _ellipseWidth ? _ellipseWidth : remainingSpace;
        var progressLineWidth = remainingSpace;
        var gapWidth = progressLineWidth / (MiddleSteps?.Count() ?? 1);

        // Keys are node centers. They stay distinct because gapWidth is always positive.
        var elementCoordinatesByCenter = new Dictionary<double, FrameworkElement>();

        // Position the step descriptions
        var leftCenter = start;
        foreach (var element in _stepDescriptions)
        {
            var currentCenter = leftCenter;
            element.SetValue(Canvas.LeftProperty, LeftFromCenter(element, currentCenter));
            // Bottom-aligns every step label on descriptionHeight, whatever its height.
            element.SetValue(Canvas.TopProperty, descriptionHeight - element.DesiredSize.Height);
            elementCoordinatesByCenter.Add(currentCenter, element);
            leftCenter += gapWidth;
        }

        // Add progress lines, node ellipses and step descriptions
        var first = false;
        // The flag is false only on the first pass, so lines are drawn only between consecutive
        // nodes.
        foreach (var element in elementCoordinatesByCenter)
        {
            if (first)
            {
                // The line runs from the previous center plus half a node to this center. With gap
                // 116.67 that is 26 to 136.67. Its color and tooltip come from the step it ends
                // at.
                var progressRectangle = GenerateProgressRectangle(element.Key - gapWidth + _ellipseWidth / 2.0,
                    element.Key, progressLineYCoordinate, element.Value.DataContext);
                _canvas.Children.Add(progressRectangle);
            }

            first = true;

            var ellipse = GenerateNodeEllipse(element.Key, progressLineYCoordinate, element.Value.DataContext);
            _canvas.Children.Add(ellipse);
            _canvas.Children.Add(element.Value);
        }

        // Render the upper transition descriptions
        var startCenter = start + gapWidth / 2.0;
        var xCenter = startCenter;

        var yCoordinate = 3.0; //coords of the top item
        // The i-th transition element belongs to the i-th middle step, so it sits between nodes i
        // and i+1.
        foreach (var element in _transitionDescriptionsFrameworkElements)
        {
            element.SetValue(Canvas.LeftProperty, LeftFromCenter(element, xCenter));
            element.SetValue(Canvas.TopProperty, yCoordinate);
            _canvas.Children.Add(element);
            xCenter += gapWidth;
        }

        xCenter = startCenter;
        // Render the lower transition actions
        foreach (var element in _transactionActions)
        {
            element.SetValue(Canvas.LeftProperty, LeftFromCenter(element, xCenter));
            // Actions are placed 10 below the progress line's top, under the same midpoints as the
            // labels.
            element.SetValue(Canvas.TopProperty, progressLineYCoordinate + 10);
            _canvas.Children.Add(element);
            xCenter += gapWidth;
        }

        // Calc the canvas's desired height
        var canvasBottom = _canvas.Children.OfType<FrameworkElement>()
            .Max(x => Canvas.GetTop(x) + x.DesiredSize.Height);
        _canvas.Height = canvasBottom + 3;

        stopWatch.Stop();
        // The elapsed render time is written to the console on each completed render.
        Console.WriteLine($"Rendered in {stopWatch.ElapsedMilliseconds}ms");
    }

    private Ellipse GenerateNodeEllipse(double centerX, double centerY, object item)
    {
        var ellipse = new Ellipse
        {
            Style = _nodeEllipse,
            DataContext = item,
            Fill = DetermineColor(item),
        };
        // Measuring applies the style's 12×12 size to DesiredSize, which LeftFromCenter and
        // TopFromCenter need for centering.
        ellipse.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        ellipse.SetValue(Canvas.LeftProperty, LeftFromCenter(ellipse, centerX));
        ellipse.SetValue(Canvas.TopProperty, TopFromCenter(ellipse, centerY));
        return ellipse;
    }

    private Brush DetermineColor(object item)
    {
        var errorMemberPath = IsErrorMemberPath ?? string.Empty;
        // Looks up a property by name at run time. A null item, or a name that matches no
        // property, yields false. A property that is not bool throws on the cast.
        bool isError = (bool)(item?.GetType().GetProperty(errorMemberPath)?.GetValue(item) ?? false);
        if (isError)
        {
            return ErroredBrush;
        }

        var isCompleteMemberPath = IsCompleteMemberPath ?? string.Empty;
        var isComplete = (bool)(item?.GetType().GetProperty(isCompleteMemberPath)?.GetValue(item) ?? false);
        return isComplete ? CompleteBrush : IncompleteBrush;
    }

    private Rectangle
        GenerateProgressRectangle(double startX, double endX, double y, object item)
    {
        // Width is endX minus startX, which equals gapWidth minus half a node.
        var rectangle = new Rectangle
        {
            Style = _progressLineStyle,
            Width = endX - startX,
            ToolTip = GetValueFromMemberName(item, TransitionToolTipDisplayMemberPath),
            DataContext = item,
            Fill = DetermineColor(item),
        };
        rectangle.SetValue(Canvas.LeftProperty, startX);
        rectangle.SetValue(Canvas.TopProperty, y);
        return rectangle;
    }

    private void UpdateEllipseStyle()
    {
        _nodeEllipse = new(typeof(Ellipse));
        _nodeEllipse.Setters.Add(new Setter(FrameworkElement.WidthProperty, _ellipseWidth));
        _nodeEllipse.Setters.Add(new Setter(FrameworkElement.HeightProperty, _ellipseWidth));
    }

    private void UpdateRectangleStyle()
    {
        _progressLineStyle = new(typeof(Rectangle));
        _progressLineStyle.Setters.Add(new Setter(FrameworkElement.HeightProperty, 1.0D));
    }

    private List<FrameworkElement> GenerateStepDescriptions()
    {
        var list = new List<FrameworkElement>();
        // A direct cast, which only runs after MiddleSteps proved that ItemsSource is
        // IEnumerable<object>. One label is made for every item, including the first.
        foreach (var item in (IEnumerable<object>)ItemsSource)
        {
            var textBlock = new TextBlock
            {
                DataContext = item,
                Style = TryFindResource("NodeDescriptionStyle") as Style,

                Foreground = DetermineColor(item),
                Text = GetValueFromMemberName(item, StepDisplayMemberPath)
            };

            if (!string.IsNullOrEmpty(StepToolTipDisplayMemberPath))
            {
                textBlock.ToolTip = GetValueFromMemberName(item, StepToolTipDisplayMemberPath);
            }

            // Labels are measured before being placed, because positioning reads DesiredSize while
            // they are still outside the canvas.
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            list.Add(textBlock);
        }

        return list;
    }

    private List<FrameworkElement> GenerateTransitionDescriptions()
    {
        var list = new List<FrameworkElement>();
        foreach (var item in MiddleSteps)
        {
            // With neither a template nor a selector, a centered TextBlock is built from
            // TransitionDisplayMemberPath.
            if (TransitionTemplate == null && TransitionTemplateSelector == null)
            {
                var textBlock = new TextBlock
                {
                    Text = GetValueFromMemberName(item, TransitionDisplayMemberPath),
                    TextAlignment = TextAlignment.Center,
                };
                if (!string.IsNullOrEmpty(TransitionToolTipDisplayMemberPath))
                {
                    textBlock.ToolTip = GetValueFromMemberName(item, TransitionToolTipDisplayMemberPath);
                }

                textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                list.Add(textBlock);
            }
            else
            {
                var contentControl = new ContentControl
                {
                    Content = item,
                    ContentTemplate = TransitionTemplate,
                    ContentTemplateSelector = TransitionTemplateSelector,
                };
                contentControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                list.Add(contentControl);
            }
        }


        return list;
    }

    private List<FrameworkElement> GenerateTransitionActions()
    {
        var list = new List<FrameworkElement>();
        foreach (var item in MiddleSteps)
        {
            if (TransitionActionTemplate == null && TransitionActionTemplateSelector == null)
            {
                // With neither action template nor selector set, the action falls back to the
                // TransitionDisplayMemberPath text.
                var textBlock = new TextBlock { Text = GetValueFromMemberName(item, TransitionDisplayMemberPath) };
                textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                list.Add(textBlock);
            }
            else
            {
                var contentControl = new ContentControl
                {
                    Content = item,
                    ContentTemplate = TransitionActionTemplate,
                    ContentTemplateSelector = TransitionActionTemplateSelector,
                };
                contentControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                list.Add(contentControl);
            }
        }


        return list;
    }

    private string GetValueFromMemberName(object item, string path)
    {
        // A null path gives empty text. Otherwise the name is trimmed, and a missing property or a
        // null value also gives empty text. Any other value is shown through its ToString.
        if (path == null) return string.Empty;

        return item?.GetType()?.GetProperty(path.Trim())?.GetValue(item)?.ToString() ?? string.Empty;
    }
}
