using PelsaVik.Desktop.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows;

namespace PelsaVik.Desktop.Common.Controls;

/// <summary>
/// Settings for snapping items to a virtual grid; the parameterless constructor leaves snapping
/// disabled, while the full constructor enables it.
/// </summary>
public class SnapToGridAttributes {
	/// <summary>
	/// Defaults give a 125 by 125 cell grid centred at (10, 10), with a 20 pixel tolerance on each
	/// axis.
	/// </summary>
	public SnapToGridAttributes() {
		// gridCenter - determines the center location of the underlying virtual grid
		GridCenter = new Point(10, 10);

		// gridSize - determines the width and height of each cell in the virtual grid
		GridSize = new Point(125, 125);

		// snapTolerance - the tolerance in pixels for breaking out of snapping mode
		SnapTolerance = new Point(20, 20);

		// If not specified, these default to Bottom and Left
		VerticalSnapPosition = VerticalSnapPosition.Bottom;
		HorizontalSnapPosition = HorizontalSnapPosition.Left;

		// Snap to every grid line
		SnapOnlyToGridIntersections = false;
	}

	public SnapToGridAttributes(Point gridCenter, Point gridSize, Point snapTolerance, VerticalSnapPosition verticalSnapPositionPoint, HorizontalSnapPosition horizontalSnapPositionPoint, bool snapOnlyToGridIntersections) {
		// Passing explicit settings turns snapping on, unlike the parameterless constructor.
		IsSnapToGridEnabled = true;

		// gridCenter - determines the center location of the underlying virtual grid
		GridCenter = gridCenter;

		// gridSize - determines the width and height of each cell in the virtual grid
		GridSize = gridSize;

		// snapTolerance - the tolerance in pixels for breaking out of snapping mode
		SnapTolerance = snapTolerance;

		VerticalSnapPosition = verticalSnapPositionPoint;
		HorizontalSnapPosition = horizontalSnapPositionPoint;
		SnapOnlyToGridIntersections = snapOnlyToGridIntersections;
	}

	/// <summary>
	/// This is the only mutable member, so snapping can be toggled without rebuilding the grid
	/// settings.
	/// </summary>
	public bool IsSnapToGridEnabled { get; set; }

	public Point GridCenter { get; }
	public Point GridSize { get; }
	public Point SnapTolerance { get; }

	public VerticalSnapPosition VerticalSnapPosition { get; }
	public HorizontalSnapPosition HorizontalSnapPosition { get; }

	public bool SnapOnlyToGridIntersections { get; }
}

/// <summary>
/// Carries which axis changed snap state and which axes are snapped after the change.
/// </summary>
public class SnapToGridStateChangedEventArgs : EventArgs {
	public SnapToGridStateChangedEventArgs(SnapToGridAxis axisChanged, SnapToGridAxis axisCurrentlySnapped) {
		AxisChanged = axisChanged;
		AxisCurrentlySnapped = axisCurrentlySnapped;
	}

	public SnapToGridAxis AxisChanged { get; }
	public SnapToGridAxis AxisCurrentlySnapped { get; }

	/// <summary>
	/// Set after construction, so it may be null when the event is raised.
	/// </summary>
	public IEnumerable<IHavePosition> SnappedItems { get; set; }
}
