/*
 * Attaches a region name and an optional conductor name to WPF elements, and resolves each name
 * through a region manager taken lazily from the Caliburn.Micro IoC container. At runtime, a name
 * change puts the resolved view model into View.Model. It then links that view model to the named
 * conductor region, or falls back to the IShell. Linking first tries reflection to add the child
 * to Items when the conductor's base class is a Conductor<T>.Collection AllActive or OneActive.
 * Otherwise it uses ActivateWith and DeactivateWith. In design mode only a placeholder text is
 * shown.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Caliburn.Micro;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Services;
using IRegionManager = PelsaVik.Desktop.Common.Services.IRegionManager;

namespace PelsaVik.WindowsPresentation
{
	public static class Region
	{
		public static readonly DependencyProperty NameProperty = DependencyProperty.RegisterAttached(
			"Name", typeof(string), typeof(Region), new PropertyMetadata(string.Empty, OnRegionNameChanged));

		public static readonly DependencyProperty ConductorProperty = DependencyProperty.RegisterAttached(
			"Conductor", typeof(string), typeof(Region), new PropertyMetadata(string.Empty, OnConductorChanged));

		/// <summary>
		/// The factory runs on first use of Value, not at type load, so the container must be
		/// configured before a region name is first applied.
		/// </summary>
		private static readonly Lazy<IRegionManager> RegionManager = new(() => IoC.Get<IRegionManager>());
		private static IRegionManager RegionManagerInstance => RegionManager.Value;

		private static void OnConductorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The result is ignored, so an empty conductor name or an unresolved region leaves the
			// element unlinked.
			TrySetConductor(d);
		}

		private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The values are compared as objects, which means reference equality; equal but
			// distinct strings still pass this check.
			if (e.OldValue == e.NewValue)
			{
				return;
			}

			// Initial Design Time Info
			if (DesignerProperties.GetIsInDesignMode(d))
			{
				CreateDesignTimeFeedback(d, e);
				return;
			}

			// Runtime
			if (RegionManagerInstance == null)
			{
				// Clears View.Model so nothing stays bound when the container yields no manager.
				d.SetValue(View.ModelProperty, null);
				return;
			}

			var regionName = (string)d.GetValue(NameProperty);
			var shellViewModel = RegionManagerInstance.GetRegion(regionName);
			d.SetValue(View.ModelProperty, shellViewModel);

			// A named conductor takes precedence; the shell is used only when that link fails.
			if (TrySetConductor(d))
			{
				return;
			}
			var shell = IoC.Get<IShell>();
			ConductWith(shellViewModel, shell);
		}

		private static bool TrySetConductor(DependencyObject d)
		{
			var regionName = (string)d.GetValue(NameProperty);
			var child = RegionManagerInstance.GetRegion(regionName);
			if (child == null)
			{
				return false;
			}

			var conductorName = (string)d.GetValue(ConductorProperty);
			if (string.IsNullOrEmpty(conductorName))
			{
				return false;
			}
			var conductor = RegionManagerInstance.GetRegion(conductorName);
			return ConductWith(child, conductor);
		}

		private static bool ConductWith(object child, object conductor)
		{
			// A collection conductor receives the child through its Items; the lifecycle hooks
			// below are not also wired in that case.
			if (AddToConductorItemsCollection(child, conductor))
			{
				return true;
			}

			// True if either hook was wired; for example, a child implementing only IActivate
			// under an IActivate conductor returns true.
			var hasHandled = false;

			if (child is IActivate activateChild)
			{
				if (conductor is IActivate activateConductor)
				{
					activateChild.ActivateWith(activateConductor);
					hasHandled = true;
				}
			}

			if (child is IDeactivate deactivateChild)
			{
				if (conductor is IDeactivate deactivateConductor)
				{
					deactivateChild.DeactivateWith(deactivateConductor);
					hasHandled = true;
				}
			}
			return hasHandled;
		}

		private static bool AddToConductorItemsCollection(object child, object conductor)
		{
			// ReSharper disable once InvertIf
			if (child == null || conductor == null) { return false; }
			var conductorType = conductor.GetType();
			var baseType = conductorType.BaseType;
			// Only the direct base class is inspected, so a conductor deriving one level further
			// from a collection conductor is not matched.
			if (baseType == null || !baseType.IsGenericType) return false;
			var typeDefinition = baseType.GetGenericTypeDefinition();
			var allActiveTd = typeof(Conductor<>.Collection.AllActive);
			var oneActiveTd = typeof(Conductor<>.Collection.OneActive);

			if (typeDefinition == allActiveTd)
			{
				return AddToOpenGenericCollection(child, conductor, conductorType, allActiveTd);
			}

			if (typeDefinition == oneActiveTd)
			{
				return AddToOpenGenericCollection(child, conductor, conductorType, oneActiveTd);
			}

			return false;
		}

		private static bool AddToOpenGenericCollection(object child, object conductor, Type conductorType,
			Type collectionBaseType)
		{
			var t = conductorType.BaseType;
			if (t == null) return false;
			// The first generic argument is the item type T; for a conductor deriving from
			// Conductor<Screen>.Collection.OneActive it is Screen.
			var argument = t.GetGenericArguments()[0];
			// Only a child whose type can be assigned to the item type is added to Items.
			if (!argument
				.IsAssignableFrom(child.GetType())) return false;


			// Closes the nested collection type over T so that Items is looked up where it is
			// declared.
			var baseGeneric = collectionBaseType.MakeGenericType(argument);
			var propertyInfo = baseGeneric.GetProperty("Items");
			if (propertyInfo == null) return false;
			var items = propertyInfo.GetValue(conductor);
			var addMethod = items.GetType()
				.GetMethod("Add");
			// ReSharper disable once PossibleNullReferenceException
			addMethod.Invoke(items, new[] { child });
			return true;
		}

		private static void CreateDesignTimeFeedback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var textBlock = new TextBlock
			{
				Text = $"Region '{e.NewValue}'",
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Center,
				TextWrapping = TextWrapping.Wrap,
				Foreground = Brushes.CornflowerBlue,
				Margin = new Thickness(10)
			};
			// The placeholder is stored in ContentPresenter.Content on the element itself.
			d.SetValue(ContentPresenter.ContentProperty, textBlock);
		}

		public static void SetName(UIElement element, string value)
		{
			// Setting a different value raises OnRegionNameChanged, which resolves and links the
			// view model.
			element.SetValue(NameProperty, value);
		}

		public static string GetName(UIElement element)
		{
			return (string)element.GetValue(NameProperty);
		}

		public static void SetConductor(UIElement element, string value)
		{
			element.SetValue(ConductorProperty, value);
		}

		public static string GetConductor(UIElement element)
		{
			return (string)element.GetValue(ConductorProperty);
		}
	}
}
