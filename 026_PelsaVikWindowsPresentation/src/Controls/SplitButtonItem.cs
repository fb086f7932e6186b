/*
 * A clickable, optionally checkable entry for a SplitButton, which also acts as a command source.
 * The static constructor registers its routed events and dependency properties once per type. The
 * owning SplitButton is found lazily in the tree, and mouse down, mouse up and highlighting are
 * reported to it. Whether the item is enabled also depends on the command: a cached CanExecute
 * value is folded into IsEnabledCore and refreshed on initialization, when the command changes and
 * when it raises CanExecuteChanged. Changing Label extracts an access key and registers it in the
 * parent's access key scope.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using PelsaVik.WindowsPresentation.Data;

namespace PelsaVik.WindowsPresentation.Controls
{
	[DefaultEvent(nameof(Click))]
	[StyleTypedProperty(Property = nameof(SplitButton.ItemContainerStyle), StyleTargetType = typeof(SplitButtonItem))]
	public class SplitButtonItem : ContentControl, ICommandSource
	{
		#region Public fields

		public static readonly RoutedEvent ClickEvent;
		internal static readonly RoutedEvent PreviewClickEvent;
		public static readonly RoutedEvent CheckedEvent;
		public static readonly RoutedEvent UncheckedEvent;

		public static readonly DependencyProperty LabelProperty;
		public static readonly DependencyProperty CommandProperty;
		public static readonly DependencyProperty CommandParameterProperty;
		public static readonly DependencyProperty CommandTargetProperty;
		public static readonly DependencyProperty IsCheckableProperty;
		private static readonly DependencyPropertyKey IsPressedPropertyKey;
		public static readonly DependencyProperty IsPressedProperty;
		public static readonly DependencyProperty IsCheckedProperty;
		public static readonly DependencyProperty CheckedBrushProperty;
		public static readonly DependencyProperty StaysOpenOnClickProperty;
		internal static readonly DependencyProperty IsSelectedProperty;
		public static readonly DependencyPropertyKey IsHighlightedPropertyKey;
		public static readonly DependencyProperty IsHighlightedProperty;
		public static readonly DependencyProperty IsInHeaderProperty;
		protected static readonly DependencyPropertyKey AccessKeyPropertyKey;
		public static readonly DependencyProperty AccessKeyProperty;

		#endregion

		#region Private Fields

		private SplitButton _parent;
		private bool _canExecute;

		#endregion

		#region Constructors

		static SplitButtonItem()
		{
			ClickEvent = EventManager.RegisterRoutedEvent(nameof(Click), 
				RoutingStrategy.Bubble, 
				typeof(RoutedEventHandler), typeof(SplitButtonItem));

			PreviewClickEvent = EventManager.RegisterRoutedEvent("PreviewClick", 
				RoutingStrategy.Bubble,
				typeof(RoutedEventHandler), typeof(SplitButtonItem));

			CheckedEvent = EventManager.RegisterRoutedEvent(nameof(Checked), 
				RoutingStrategy.Bubble, 
				typeof(RoutedEventHandler), typeof(SplitButtonItem));

			UncheckedEvent = EventManager.RegisterRoutedEvent(nameof(Unchecked), 
				RoutingStrategy.Bubble, 
				typeof(RoutedEventHandler), typeof(SplitButtonItem));

			LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(SplitButtonItem),
				new PropertyMetadata(string.Empty, OnLabelChanged));

			// AddOwner reuses the ButtonBase command properties, so bindings and styles written
			// against Button's Command, CommandParameter and CommandTarget identifiers also apply
			// here.
			CommandProperty = ButtonBase.CommandProperty.AddOwner(typeof(SplitButtonItem), 
				new FrameworkPropertyMetadata(null, OnCommandChanged));

			CommandParameterProperty = ButtonBase.CommandParameterProperty.AddOwner(typeof(SplitButtonItem), 
				new FrameworkPropertyMetadata(null));

			CommandTargetProperty = ButtonBase.CommandTargetProperty.AddOwner(typeof(SplitButtonItem), 
				new FrameworkPropertyMetadata(null));

			IsCheckableProperty = DependencyProperty.Register(nameof(IsCheckable), typeof(bool), typeof(SplitButtonItem),
				new FrameworkPropertyMetadata(false, OnIsCheckableChanged));

			IsPressedPropertyKey = DependencyProperty.RegisterReadOnly(nameof(IsPressed), typeof(bool), typeof(SplitButtonItem),
				new FrameworkPropertyMetadata(false));

			IsPressedProperty = IsPressedPropertyKey.DependencyProperty;

			IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(SplitButtonItem),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsCheckedChanged));

			CheckedBrushProperty = DependencyProperty.Register(nameof(CheckedBrush), typeof(Brush), typeof(SplitButtonItem),
				new FrameworkPropertyMetadata(SystemColors.InactiveSelectionHighlightBrush, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCheckedBrushChanged));

			StaysOpenOnClickProperty = DependencyProperty.Register(nameof(StaysOpenOnClick), typeof(bool), typeof(SplitButtonItem),
				new FrameworkPropertyMetadata(false));

			// Sharing Selector.IsSelectedProperty gives this item the same property identity that
			// selector-style templates and triggers use.
			IsSelectedProperty = Selector.IsSelectedProperty.AddOwner(typeof(SplitButtonItem), 
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Journal, OnIsSelectedChanged));

			IsHighlightedPropertyKey = DependencyProperty.RegisterReadOnly(nameof(IsHighlighted), typeof(bool), typeof(SplitButtonItem), 
				new PropertyMetadata(false, OnIsHighlightedChanged));
			IsHighlightedProperty = IsHighlightedPropertyKey.DependencyProperty;

			// When true, RegisterAccessKey still records the extracted key in AccessKey but does
			// not register it with the AccessKeyManager.
			IsInHeaderProperty = DependencyProperty.Register(nameof(IsInHeader), typeof(bool), typeof(SplitButtonItem), new PropertyMetadata(false));

			AccessKeyPropertyKey = DependencyProperty.RegisterReadOnly(nameof(AccessKey), typeof(string), typeof(SplitButtonItem), 
				new PropertyMetadata(string.Empty));
			AccessKeyProperty = AccessKeyPropertyKey.DependencyProperty;

			DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitButtonItem),
				new FrameworkPropertyMetadata(typeof(SplitButtonItem)));

			// Items are not focusable by default, so the Focus call in OnClick takes effect only
			// if a style or caller sets Focusable back to true.
			FocusableProperty.OverrideMetadata(typeof(SplitButtonItem), new FrameworkPropertyMetadata(false));
		}

		#endregion

		#region Public Properties

		public string AccessKey
		{
			get => (string) GetValue(AccessKeyProperty);
			private set => SetValue(AccessKeyPropertyKey, value);
		}

		internal bool IsInHeader
		{
			get => (bool) GetValue(IsInHeaderProperty);
			set => SetValue(IsInHeaderProperty, value);
		}

		public string Label
		{
			get => (string) GetValue(LabelProperty);
			set => SetValue(LabelProperty, value);
		}

		[Browsable(false)]
		[Category("Appearance")]
		public bool IsHighlighted
		{
			get => (bool) GetValue(IsHighlightedProperty);
			protected set => SetValue(IsHighlightedPropertyKey, value);
		}

		[Bindable(true)]
		[Category("Appearance")]
		public bool IsChecked
		{
			get => (bool) GetValue(IsCheckedProperty);
			set => SetValue(IsCheckedProperty, value);
		}

		[Bindable(true)]
		[Category("Appearance")]
		public Brush CheckedBrush
		{
			get => (Brush)GetValue(CheckedBrushProperty);
			set => SetValue(CheckedBrushProperty, value);
		}

		[Bindable(true)]
		[Category("Behavior")]
		public bool StaysOpenOnClick
		{
			get => (bool)GetValue(StaysOpenOnClickProperty);
			set => SetValue(StaysOpenOnClickProperty, value);
		}

		internal bool IsSelected
		{
			get => (bool)GetValue(IsSelectedProperty);
			set => SetValue(IsSelectedProperty, value);
		}

		/// <summary>
		/// A found parent is cached in _parent. A null result is not cached, so the tree lookup is
		/// retried on each access until the item has an ancestor SplitButton.
		/// </summary>
		private SplitButton ParentSplitButton => _parent ?? (_parent = TreeHelper.TryFindParent<SplitButton>(this));

		[Bindable(true)]
		[Category("Behavior")]
		public bool IsCheckable
		{
			get => (bool)GetValue(IsCheckableProperty);
			set => SetValue(IsCheckableProperty, value);
		}

		[Browsable(false)]
		[Category("Appearance")]
		public bool IsPressed
		{
			get => (bool)GetValue(IsPressedProperty);
			protected set => SetValue(IsPressedPropertyKey, value);
		}

		/// <summary>
		/// WPF coerces IsEnabled through IsEnabledCore, so the item reports disabled whenever the
		/// command cannot execute, even if its own IsEnabled is true. _canExecute starts out false,
		/// so the item stays disabled until UpdateCanExecute first runs.
		/// </summary>
		protected override bool IsEnabledCore => base.IsEnabledCore && CanExecute;

		private bool CanExecute
		{
			get => _canExecute;
			set
			{
				// An unchanged value returns early, so repeated CanExecuteChanged notifications do
				// not trigger a re-coercion of IsEnabled each time.
				if (value == _canExecute) return;
				_canExecute = value;

				// Make sure IsEnabled gets coerced again.
				CoerceValue(IsEnabledProperty);
			}
		}

		[Bindable(true)]
		[Category("Action")]
		[Localizability(LocalizationCategory.NeverLocalize)]
		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		[Bindable(true)]
		[Category("Action")]
		[Localizability(LocalizationCategory.NeverLocalize)]
		public object CommandParameter
		{
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		[Bindable(true)]
		[Category("Action")]
		public IInputElement CommandTarget
		{
			get => (IInputElement)GetValue(CommandTargetProperty);
			set => SetValue(CommandTargetProperty, value);
		}

		#endregion

		#region Event Handlers

		private static void OnIsHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Only a change to true is forwarded to the parent. Losing the highlight is not
			// reported.
			if (!(bool) e.NewValue) return;
			var item = (SplitButtonItem) d;
			var parent = item.ParentSplitButton;
			parent?.NotifyOfHighlight(item);
		}

		[Category("Behavior")]
		public event RoutedEventHandler Click
		{
			add => AddHandler(ClickEvent, value);
			remove => RemoveHandler(ClickEvent, value);
		}

		[Category("Behavior")]
		public event RoutedEventHandler Checked
		{
			add => AddHandler(CheckedEvent, value);
			remove => RemoveHandler(CheckedEvent, value);
		}

		[Category("Behavior")]
		public event RoutedEventHandler Unchecked
		{
			add => AddHandler(UncheckedEvent, value);
			remove => RemoveHandler(UncheckedEvent, value);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// The order matters. A disabled item does nothing. A checkable item toggles IsChecked
		/// first, which also repaints it through OnIsCheckedChanged. Click handlers then run before
		/// the command executes, so they see the new IsChecked value.
		/// </summary>
		internal virtual void OnClick()
		{
			if (!IsEnabled) return;
			if(IsCheckable) IsChecked = !IsChecked;

			if (!IsKeyboardFocusWithin)
			{
				Focus();
			}

			RaiseEvent(new RoutedEventArgs(ClickEvent, this));

			CommandHelpers.ExecuteCommandSource(this);
		}

		private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SplitButtonItem)d).RegisterAccessKey((string)e.NewValue);
		}

		/// <summary>
		/// The old key is unregistered before the new one is registered, so renaming the label does
		/// not leave a stale access key bound to the parent. Without a parent, the method returns
		/// and leaves AccessKey untouched.
		/// </summary>
		private void RegisterAccessKey(string input)
		{
			var parent = ParentSplitButton;
			if (parent == null) return;

			if (!string.IsNullOrWhiteSpace(AccessKey))
			{
				AccessKeyManager.Unregister(AccessKey, parent);
				AccessKey = string.Empty;
			}

			var key = CommandHelpers.ExtractAccessKey(input);
			if (!string.IsNullOrWhiteSpace(key) && !IsInHeader)
				AccessKeyManager.Register(key, parent);
			// AccessKey is assigned even when no key was registered (header item or blank key), so
			// it always mirrors the current label.
			AccessKey = key;
		}

		private static void OnIsCheckableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// The item's background and border show the check state: they use CheckedBrush when
		/// checked and a new transparent brush when unchecked. The brush is read at the moment
		/// IsChecked changes.
		/// </summary>
		private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var item = d as SplitButtonItem;
			if (item == null) return;

			var newValue = e.NewValue as bool?;
			if (!newValue.HasValue) return;

			var newBrush = newValue.Value ? item.CheckedBrush : new SolidColorBrush(Colors.Transparent);
			item.Background = newBrush;
			item.BorderBrush = newBrush;
		}

		private static void OnCheckedBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SplitButtonItem)d).OnCommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue);
		}

		/// <summary>
		/// Unhooking before hooking means the item listens to at most one command's
		/// CanExecuteChanged at a time.
		/// </summary>
		private void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
		{
			if (oldCommand != null)
			{
				UnhookCommand(oldCommand);
			}
			if (newCommand != null)
			{
				HookCommand(newCommand);
			}
		}

		private void UnhookCommand(ICommand command)
		{
			// CanExecuteChangedEventManager is a weak event manager, so the subscription does not
			// keep this item alive through the command.
			CanExecuteChangedEventManager.RemoveHandler(command, OnCanExecuteChanged);
			UpdateCanExecute();
		}

		private void UpdateCanExecute()
		{
			// The result feeds the CanExecute setter, which already coerces IsEnabled when the
			// value changes.
			CanExecute = CommandHelpers.CanExecuteCommandSource(this);
			CoerceValue(IsEnabledProperty);
		}

		private void OnCanExecuteChanged(object sender, EventArgs e)
		{
			UpdateCanExecute();
		}

		/// <summary>
		/// UpdateCanExecute runs right after subscribing, so the enabled state matches the new
		/// command immediately rather than waiting for its first CanExecuteChanged.
		/// </summary>
		private void HookCommand(ICommand command)
		{
			CanExecuteChangedEventManager.AddHandler(command, OnCanExecuteChanged);
			UpdateCanExecute();
		}

		#endregion

		#region Overrides
		/// <summary>
		/// The parent is notified only when no earlier handler marked the event handled. The base
		/// implementation is called in either case, so the normal mouse processing still happens.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			if (!e.Handled)
			{
				var parent = ParentSplitButton;
				parent?.NotifySplitButtonItemMouseDown(this);
			}
			base.OnMouseLeftButtonDown(e);
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			if (!e.Handled)
			{
				var parent = ParentSplitButton;
				parent?.NotifySplitButtonItemMouseUp(this);
			}
			base.OnMouseLeftButtonUp(e);
		}


		/// <summary>
		/// Setting IsHighlighted to true here reaches the parent through OnIsHighlightedChanged.
		/// Leaving with the mouse clears the highlight without notifying the parent.
		/// </summary>
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			if(!e.Handled) IsHighlighted = true;
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			if (!e.Handled) IsHighlighted = false;
			base.OnMouseLeave(e);
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// This gives code in the assembly, such as the parent, a way to set the protected
		/// IsHighlighted. Passing true also calls NotifyOfHighlight on the parent through the
		/// property callback.
		/// </summary>
		internal void ShouldHighlightItem(bool value)
		{
			IsHighlighted = value;
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// This is the first computation of CanExecute for an item whose Command was never
			// changed. Without it, the item would stay disabled because _canExecute starts out
			// false.
			UpdateCanExecute();
		}

		#endregion
	}
}
