/*
 * Manages selection on canvases by attaching OverlayMoveAdorner instances that draw a dashed
 * outline and report drags, and writes each drag result back into the element's bounds and its
 * IHavePosition model. Selection state is shared statically across all canvases: one last-selected
 * element with its saved z-index, the resize flag and zoom scale handed to new adorners, and a
 * one-shot size-changed flag. Selecting goes through SelectElement, which clears other adorners,
 * then AddResizeAdorner and CreateAdorner, which subscribe ElementPositionUpdated and
 * AdornerLeftMouseDown. Raising is separate: SelectedElementToFront sets the last-selected
 * element, and NormalizeZOrder, GetZOrder and UpdateSelectedZIndex keep its saved z-index in place
 * of the int.MaxValue it sits at. ZoomScale and the allowResize argument must be set before
 * selecting, because adorners copy them when created.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Caliburn.Micro;
using PelsaVik.Desktop.Common.Controls;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Models;
using PelsaVik.WindowsPresentation;
using PelsaVik.WindowsPresentation.Controls;
using Rect = System.Windows.Rect;

namespace PelsaVik.Desktop.Common.Extensions
{
    public static class ElementCanvasExtensions
    {
        /// <summary>
        /// Element raised by SelectedElementToFront; DeselectElement clears it, SelectElement does
        /// not set it.
        /// </summary>
        private static FrameworkElement? _lastSelected;
        /// <summary>
        /// Z-index the raised element would have without being raised; GetZOrder reports it in
        /// place of int.MaxValue.
        /// </summary>
        private static int _lastSelectedZIndex;
        /// <summary>
        /// Last allowResize given to SelectElement, read by CreateAdorner for the next adorner.
        /// </summary>
        private static bool _allowResize;
        public static double ZoomScale { get; set; }

        /// <summary>
        /// Subscribes for the collection's lifetime; nothing returned allows unsubscribing. Replace
        /// runs removed for old items before added for new ones, Move is ignored, and Reset only
        /// calls reset because no item lists are passed for it.
        /// </summary>
        public static void OnChanged<T>(this ObservableCollection<T> collection, Action<T> added, Action<T> removed, Action reset)
        {
            collection.CollectionChanged += (s, e) =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        e.NewItems.OfType<T>().Apply(added);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        e.OldItems.OfType<T>().Apply(removed);
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        e.OldItems.OfType<T>().Apply(removed);
                        e.NewItems.OfType<T>().Apply(added);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        reset();
                        break;
                    case NotifyCollectionChangedAction.Move:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            };
        }

        /// <summary>
        /// Hit-tests the point against the rectangle GetPosition builds, through
        /// PositionModel.Contains.
        /// </summary>
        public static bool OverElement(FrameworkElement child, Point position)
        {
            var position2 = GetPosition(child);
            if (position2.Contains(position.X, position.Y))
                return true;
            return false;
        }

        /// <summary>
        /// Top uses Canvas.Top, else Canvas.Bottom plus Height, else 0; left uses Canvas.Left, else
        /// Canvas.Right minus Width, else 0. Width and height come from the rendered ActualWidth
        /// and ActualHeight, and the order from the Panel z-index.
        /// </summary>
        public static PositionModel GetPosition(FrameworkElement element)
        {
            double top;
            var canvasTop = Canvas.GetTop(element);
            var canvasBottom = Canvas.GetBottom(element);
            if (!double.IsNaN(canvasTop))
                top = canvasTop;
            else if (!double.IsNaN(canvasBottom))
            {
                top = canvasBottom + element.Height;
            }
            else
            {
                top = 0.0;
            }

            double left;
            var canvasLeft = Canvas.GetLeft(element);
            var canvasRight = Canvas.GetRight(element);

            if (!double.IsNaN(canvasLeft))
                left = canvasLeft;
            else if (!double.IsNaN(canvasRight))
            {
                left = canvasRight - element.Width;
            }
            else
            {
                left = 0.0;
            }

            var position = new PositionModel(left, top, element.ActualWidth, element.ActualHeight,
                Panel.GetZIndex(element));

            return position;
        }

        /// <summary>
        /// Selects with no snap-to-grid settings or callback and a black dashed outline.
        /// </summary>
        public static void SelectElement(this FrameworkElement element, bool allowResize, Canvas? canvas = null, bool multiSel = false)
        {
            SelectElement(element, allowResize,
                () => null,
                null,
                canvas, multiSel);
        }

        /// <summary>
        /// Selects with the given snap-to-grid hooks and a black dashed outline.
        /// </summary>
        public static void SelectElement(this FrameworkElement element, bool allowResize,
            Func<SnapToGridAttributes?> getSnapToGridAttributes, Action<SnapToGridStateChangedEventArgs>? invokeSnapToGridStateChanged,
            Canvas? canvas = null, bool multiSel = false)
        {
            SelectElement(element, allowResize,
                getSnapToGridAttributes,
                invokeSnapToGridStateChanged,
                new SolidColorBrush(Colors.Black),
                canvas, multiSel);
        }

        /// <summary>
        /// Without a canvas, and with no Canvas parent either, nothing happens. On an ElementCanvas
        /// with IsItemsSelectable false nothing happens; otherwise, unless multiSel is set,
        /// adorners are removed from the last-selected element and every child first. On a plain
        /// Canvas no other adorner is removed.
        /// </summary>
        public static void SelectElement(this FrameworkElement element, 
            bool allowResize,
            Func<SnapToGridAttributes?> getSnapToGridAttributes, 
            Action<SnapToGridStateChangedEventArgs>? invokeSnapToGridStateChanged,
            SolidColorBrush adornerDashedLineColor,
            Canvas? canvas = null,
            bool multiSel = false)
        {
            if (canvas == null)
            {
                canvas = element?.Parent as Canvas;
            }

            if (canvas == null)
                return;

            // Stored before the adorner is created, because CreateAdorner reads this field rather
            // than a parameter.
            _allowResize = allowResize;
            
            if (canvas is ElementCanvas elementCanvas)
            {
                if (!elementCanvas.IsItemsSelectable)
                    return;
                
                if (!multiSel)
                {
                    DeselectElement(null);
                    foreach (var otherElement in elementCanvas.Children.OfType<FrameworkElement>())
                    {
                        DeselectElement(otherElement);
                    }
                }
            }

            AddResizeAdorner(element, canvas, getSnapToGridAttributes, invokeSnapToGridStateChanged, adornerDashedLineColor);
        }

        /// <summary>
        /// A null argument means the last-selected element; _lastSelected is cleared even when a
        /// different element is passed.
        /// </summary>
        public static void DeselectElement(this FrameworkElement? element)
        {
            element = element ?? _lastSelected;
            if (element != null) RemoveResizeAdorner(element);
            _lastSelected = null;
        }

        /// <summary>
        /// Adorns without snap-to-grid settings, using a black dashed outline.
        /// </summary>
        public static void AddResizeAdorner(FrameworkElement element, Canvas parent)
        {
            AddResizeAdorner(element, parent,
                () => null,
                null);
        }

        public static void AddResizeAdorner(FrameworkElement element, Canvas parent,
            Func<SnapToGridAttributes?> getSnapToGridAttributes, Action<SnapToGridStateChangedEventArgs>? invokeSnapToGridStateChanged)
        {
            AddResizeAdorner(element, parent, getSnapToGridAttributes, invokeSnapToGridStateChanged, new SolidColorBrush(Colors.Black));
        }

        /// <summary>
        /// An element with no adorner layer above it gets no adorner.
        /// </summary>
        public static void AddResizeAdorner(FrameworkElement element, Canvas parent,
            Func<SnapToGridAttributes?> getSnapToGridAttributes, Action<SnapToGridStateChangedEventArgs>? invokeSnapToGridStateChanged, 
            SolidColorBrush adornerDashedLineColor)
        {
            var layer = AdornerLayer.GetAdornerLayer(element);
            if (layer != null)
            {
                var adorner = CreateAdorner(element, parent, layer, getSnapToGridAttributes, invokeSnapToGridStateChanged, adornerDashedLineColor);
                layer.Add(adorner);
                // The layer's z-order setter is non-public, so it is found by reflection and the
                // adorner is given order 0; if the method is absent, the null-conditional call
                // skips this step.
                layer.GetType().GetMethod("SetAdornerZOrder", BindingFlags.NonPublic | BindingFlags.Instance)
                    ?.Invoke(layer, new object[] { adorner, 0 });
            }
        }

        /// <summary>
        /// The static value covers adorners created later; the loop updates adorners already on the
        /// canvas's children.
        /// </summary>
        public static void ChangeZoomScale(this ElementCanvas elementCanvas, double zoomScale)
        {
            ZoomScale = zoomScale;
            
            foreach (var otherElement in elementCanvas.Children.OfType<FrameworkElement>())
            {
                var layer = AdornerLayer.GetAdornerLayer(otherElement);
                var adorners = layer?.GetAdorners(otherElement)?.OfType<OverlayMoveAdorner>();
                if (adorners != null)
                {
                    foreach (var adorner in adorners)
                    {
                        adorner.ZoomScale = zoomScale;
                    }
                }
            }
        }
        
        /// <summary>
        /// Updates existing adorners only; the next SelectElement call's allowResize argument
        /// decides for new ones.
        /// </summary>
        public static void ChangeAllowResize(this ElementCanvas elementCanvas, bool allowResize)
        {
            foreach (var otherElement in elementCanvas.Children.OfType<FrameworkElement>())
            {
                var layer = AdornerLayer.GetAdornerLayer(otherElement);
                var adorners = layer?.GetAdorners(otherElement)?.OfType<OverlayMoveAdorner>();
                if (adorners != null)
                {
                    foreach (var adorner in adorners)
                    {
                        adorner.AllowResize = allowResize;
                    }
                }
            }
        }

        /// <summary>
        /// One-shot flag: the next ElementPositionUpdated call re-reads the bounds from the element
        /// instead of clamping, skips the model update, and resets it.
        /// </summary>
        public static bool ElementSizeChanged { get; set; }

        /// <summary>
        /// Both weak handlers are detached with the same event names CreateAdorner used, then the
        /// adorner is removed from the layer.
        /// </summary>
        public static void RemoveResizeAdorner(this FrameworkElement element)
        {
            var layer = AdornerLayer.GetAdornerLayer(element);
            var adorners = layer?.GetAdorners(element)?.OfType<OverlayMoveAdorner>();
            if (adorners == null)
                return;
            foreach (var adorner in adorners)
            {
                WeakEventManager<OverlayMoveAdorner, SizedEventArgs>.RemoveHandler(adorner, "PositionUpdated", ElementPositionUpdated);
                WeakEventManager<OverlayMoveAdorner, MouseButtonEventArgs>.RemoveHandler(adorner, "PreviewMouseLeftButtonDown", AdornerLeftMouseDown);
                layer.Remove(adorner);
            }
        }

        public static void RemoveResizeAdorner(IEnumerable<FrameworkElement> elements)
        {
            foreach (var element in elements)
            {
                RemoveResizeAdorner(element);
            }
        }

        public static void SelectedElementToFront(FrameworkElement element = null, Canvas? canvas = null)
        {
            element = element ?? _lastSelected;
            if (element != null)
            {
                if (canvas == null)
                    canvas = element.Parent as Canvas;
                // Elements at least about 91% of the canvas size are not raised, so they cannot
                // cover everything else. Both tests compare against the canvas's rendered size.
                if (canvas == null || element.Width * 1.1 < canvas.ActualWidth && element.Height * 1.1 < canvas.ActualHeight)
                {
                    // Renumbering happens before the new element is remembered, so the previously
                    // raised element only has its saved z-index updated.
                    if (canvas != null)
                        NormalizeZOrder(canvas);
                    _lastSelected = element;
                    // If the element already sits at int.MaxValue, its saved slot from
                    // NormalizeZOrder is kept rather than overwritten with int.MaxValue.
                    _lastSelectedZIndex = Panel.GetZIndex(_lastSelected) != int.MaxValue ? Panel.GetZIndex(_lastSelected) : _lastSelectedZIndex;
                    if (Panel.GetZIndex(_lastSelected) != int.MaxValue)
                    {
                        Panel.SetZIndex(element, int.MaxValue);
                    }
                }
            }
        }

        /// <summary>
        /// The raised element reports its saved z-index, so sorting places it by its real order.
        /// </summary>
        public static int GetZOrder(UIElement element)
        {
            if (element != _lastSelected)
                return Panel.GetZIndex(element);
            return _lastSelectedZIndex;
        }

        /// <summary>
        /// Renumbers children 10, 20, 30 and so on in z-order, so z-indices 5, 40 and 7 become 10,
        /// 30 and 20. The raised element keeps int.MaxValue and only gets its slot saved. List.Sort
        /// is unstable, so equal z-indices may swap.
        /// </summary>
        public static void NormalizeZOrder(Panel panel)
        {
            var elements = new List<UIElement>(panel.Children.OfType<UIElement>());
            elements.Sort((a, b) => GetZOrder(a).CompareTo(GetZOrder(b)));
            var nextZ = 10;
            foreach (var element in elements)
            {
                if (element == _lastSelected)
                    _lastSelectedZIndex = nextZ;
                else
                    Panel.SetZIndex(element, nextZ);
                nextZ += 10;
            }
        }
        
        /// <summary>
        /// The view is created once through the Caliburn.Micro view locator, bound and cached on
        /// the model; every call then rewrites size, z-index and canvas position from
        /// model.Position. Returns null when no view is found.
        /// </summary>
        internal static FrameworkElement GetView(this IHavePosition model)
        {
            var view = model.ActualView;
            if (view == null)
            {
                view = ViewLocator.LocateForModel(model, null, null) as FrameworkElement;
                if (view != null)
                {
                    ViewModelBinder.Bind(model, view, null);
                    model.ActualView = view;
                }
            }

            if (view != null)
            {
                view.RenderTransformOrigin = new Point(0.5, 0.5);
                view.Width = model.Position.Width;
                view.Height = model.Position.Height;
                Panel.SetZIndex(view, model.Position.Order);
                Canvas.SetTop(view, model.Position.Top);
                Canvas.SetLeft(view, model.Position.Left);
            }

            return view;
        }

        /// <summary>
        /// Setting the z-index directly takes the last-selected element down from int.MaxValue to
        /// the given value.
        /// </summary>
        internal static void UpdateSelectedZIndex(int zIndex)
        {
            _lastSelectedZIndex = zIndex;
            if (_lastSelected != null)
                Panel.SetZIndex(_lastSelected, _lastSelectedZIndex);
        }

        private static OverlayMoveAdorner CreateAdorner(FrameworkElement element, Canvas parent, AdornerLayer layer,
            Func<SnapToGridAttributes?> getSnapToGridAttributes, Action<SnapToGridStateChangedEventArgs>? invokeSnapToGridStateChanged, SolidColorBrush adornerDashedLineColor)
        {
            // The layer is checked here as well, although AddResizeAdorner only calls this with a
            // non-null layer.
            if (layer == null)
                return null;
            // Starting bounds come from the element's canvas position mapped into adorner-layer
            // coordinates.
            var bounds = GetBounds(element, parent, layer);
            var adorner = new OverlayMoveAdorner(element, parent, ZoomScale, _allowResize, getSnapToGridAttributes, invokeSnapToGridStateChanged, adornerDashedLineColor)
            {
                Bounds = bounds
            };
            WeakEventManager<OverlayMoveAdorner, SizedEventArgs>.AddHandler(adorner, "PositionUpdated", ElementPositionUpdated);
            WeakEventManager<OverlayMoveAdorner, MouseButtonEventArgs>.AddHandler(adorner, "PreviewMouseLeftButtonDown", AdornerLeftMouseDown);
            return adorner;
        }

        /// <summary>
        /// The adorner reports new bounds; they are kept inside the canvas area offset by its
        /// margin, and the model stores the position relative to the canvas with its Order
        /// unchanged.
        /// </summary>
        private static void ElementPositionUpdated(object sender, SizedEventArgs e)
        {
            var bounds = e.Bounds;
            var oma = sender as OverlayMoveAdorner;
            var adorned = oma?.AdornedElement as FrameworkElement;
            if (adorned == null)
                return;
            var parent = TreeHelper.TryFindParent<Canvas>(adorned);
            var layer = AdornerLayer.GetAdornerLayer(parent);
            if (layer == null)
                return;
            var globalRect = layer.TransformToVisual(layer).TransformBounds(bounds);
            // A size change resets the outline from the element's own bounds and does not clamp or
            // touch the model.
            if (ElementSizeChanged)
            {
                oma.Bounds = GetBounds(adorned, parent, layer);
                ElementSizeChanged = false;
                return;
            }

            // Left is clamped to the margin; if the right edge passes the canvas, the box shifts
            // back. Margin.Left 10, ActualWidth 200, left 180, right 230: 230 > 210, so left = 180
            // − 230 + 210 = 160 and the right edge is 210. Top follows the same rule.
            var left = globalRect.Left < parent.Margin.Left ? parent.Margin.Left :
                bounds.BottomRight.X > parent.ActualWidth + parent.Margin.Left ? globalRect.Left - bounds.BottomRight.X + parent.ActualWidth + parent.Margin.Left : globalRect.Left;
            var top = globalRect.Top < parent.Margin.Top ? parent.Margin.Top :
                bounds.BottomRight.Y > parent.ActualHeight + parent.Margin.Top ? globalRect.Top - bounds.BottomRight.Y + parent.ActualHeight + parent.Margin.Top : globalRect.Top;
            oma.Bounds = new Rect(left, top, globalRect.Width, globalRect.Height);

            // Subtracting the margin turns layer coordinates back into canvas coordinates; width
            // and height come unchanged from the reported bounds.
            if (adorned.DataContext is IHavePosition model)
                model.Position = new PositionModel(oma.Bounds.Left - parent.Margin.Left, oma.Bounds.Top - parent.Margin.Top,
                    globalRect.Width, globalRect.Height, model.Position.Order);
        }

        /// <summary>
        /// On a left press on the adorner, keyboard focus moves upward from the adorned element.
        /// </summary>
        private static void AdornerLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            var oma = sender as OverlayMoveAdorner;
            var adorned = oma?.AdornedElement as FrameworkElement;
            adorned?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
        }

        /// <summary>
        /// Reads the attached Left and Top and the set Width and Height, not the rendered size, and
        /// maps both corners from canvas to adorner-layer coordinates.
        /// </summary>
        private static Rect GetBounds(FrameworkElement element, Canvas canvas, AdornerLayer adornerLayer)
        {
            var minLeft = Canvas.GetLeft(element);
            var minTop = Canvas.GetTop(element);
            var width = element.Width;
            var height = element.Height;
            var scp = new Point(minLeft, minTop);
            var ecp = new Point(minLeft + width, minTop + height);
            var t = canvas.TransformToVisual(adornerLayer);
            var bounds = new Rect(t.Transform(scp), t.Transform(ecp));
            return bounds;
        }
    }
}
