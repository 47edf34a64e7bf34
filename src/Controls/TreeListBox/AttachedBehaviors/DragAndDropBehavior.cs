/*
 * Adds drag-and-drop to a TreeListBox through attached properties. Setting IsEnabled on a
 * TreeListBox, or AllowDrop on any element, creates a DragAndDropBehavior instance, subscribes its
 * handlers, and keeps it in a private attached slot so the same instance can be unsubscribed
 * later. On the source side, preview mouse events start a drag of the selected rows marked with
 * AllowDrag. They also show an adorner and auto-scroll while the drag runs. On the target side,
 * hovering a row starts a shared timer that expands it, and the static drop handler passes the
 * dragged list to a Drop method on the row's item, found by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.Core;
using NorveVia.UI.Framework.Extensions.Exceptions;
using NorveVia.UI.Framework.Guards;
using NorveVia.UI.Framework.NativeMethods.Api.User32;
using NorveVia.UI.Framework.NativeMethods.Common;
using NorveVia.UI.Framework.UiKit.Extensions;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.AttachedBehaviors
{
	/// <summary>
	/// Instances carry per-element drag state. The property-changed callbacks create one instance
	/// for each element that opts in.
	/// </summary>
	public class DragAndDropBehavior
	{
		/// <summary>
		/// Has no callback and is only read: on mouse down, to decide whether a press can start a
		/// drag, and for each selected container when the dragged list is built.
		/// </summary>
		public static readonly DependencyProperty AllowDragProperty = DependencyProperty
			.RegisterAttached("AllowDrag", typeof (bool), typeof (DragAndDropBehavior));

		/// <summary>
		/// Its callback wires or unwires the target-side handlers for the element it is set on.
		/// </summary>
		public static readonly DependencyProperty AllowDropProperty = DependencyProperty
			.RegisterAttached("AllowDrop", typeof (bool), typeof (DragAndDropBehavior),
				new PropertyMetadata(OnAllowDropChanged));

		/// <summary>
		/// Acts only when set on a TreeListBox; on other elements the value is stored but nothing
		/// is wired.
		/// </summary>
		public static readonly DependencyProperty IsEnabledProperty = DependencyProperty
			.RegisterAttached("IsEnabled", typeof (bool), typeof (DragAndDropBehavior),
				new PropertyMetadata(OnIsEnabledChanged));

		/// <summary>
		/// Holds the instance whose handlers are subscribed, so turning the property off can remove
		/// exactly those handlers.
		/// </summary>
		private static readonly DependencyProperty _dragAndDropBehaviorProperty = DependencyProperty
			.RegisterAttached("_DragAndDropBehavior", typeof (DragAndDropBehavior), typeof (DragAndDropBehavior));

		/// <summary>
		/// Data format key shared by SetData on the drag source and GetData in OnDrop.
		/// </summary>
		private const string DraggableTag = "DraggableTag";

		/// <summary>
		/// Read from the TreeListBox passed to ShowDraggedAdorner when the adorner is first built.
		/// </summary>
		public static readonly DependencyProperty DragDropTemplateProperty = DependencyProperty
			.RegisterAttached("DragDropTemplate", typeof (DataTemplate), typeof (DragAndDropBehavior),
				new UIPropertyMetadata(null));

		public static readonly DependencyProperty IsMouseOverProperty = DependencyProperty
			.RegisterAttached(
				"IsMouseOver",
				typeof (bool),
				typeof (DragAndDropBehavior),
				new PropertyMetadata(false));

		private Point _startPoint;
		private bool _canInitiateDrag;
		private ListViewItem _listViewItemFromMouseDown;
		private readonly PropertyInfo _anchorItemProperty;
		private DragAdorner _dragAdorner;
		/// <summary>
		/// The constructor always overwrites this initial value.
		/// </summary>
		private readonly uint _groupAutoExpandingIntervalInMs = 1500; //1.5 sec
		/// <summary>
		/// Pixel bands from the top and bottom of the TreeListBox in which GiveFeedback scrolls a
		/// line.
		/// </summary>
		private const int MinTopScrollOffset = 60;
		private const int MinBottomScrollOffset = 40;
		/// <summary>
		/// Static, so all instances share one pending auto-expand timer; starting a new one stops
		/// the previous one.
		/// </summary>
		private static DispatcherTimer _timer;

		public DragAndDropBehavior()
		{
			// For example, a 500 ms double-click time gives an expand delay of 1500 ms.
			_groupAutoExpandingIntervalInMs = 3 * User32Dll.GetDoubleClickTime();

			//UT-1898 we need this in order to set the anchor item to the list box to avoid pick shift additional items
			try
			{
				// GetProperty returns null when no such property exists, and UpdateAnchorItem then
				// does nothing.
				_anchorItemProperty = typeof(ListBox).GetProperty("AnchorItem", BindingFlags.NonPublic | BindingFlags.Instance);
			}
			catch (Exception exc)
			{
				exc.TraceExceptionSuppressed();
			}
		}

		public static bool GetIsMouseOver(UIElement element)
		{
			return (bool) element.GetValue(IsMouseOverProperty);
		}

		public static void SetIsMouseOver(UIElement element, bool value)
		{
			element.SetValue(IsMouseOverProperty, value);
		}

		public static DataTemplate GetDragDropTemplate(DependencyObject obj)
		{
			return (DataTemplate) obj.GetValue(DragDropTemplateProperty);
		}

		public static void SetDragDropTemplate(DependencyObject obj, DataTemplate value)
		{
			obj.SetValue(DragDropTemplateProperty, value);
		}

		public static bool GetAllowDrag(DependencyObject d)
		{
			return (bool) d.GetValue(AllowDragProperty);
		}

		public static void SetAllowDrag(DependencyObject d, bool allowDrag)
		{
			d.SetValue(AllowDragProperty, allowDrag);
		}

		public static bool GetAllowDrop(DependencyObject d)
		{
			return (bool) d.GetValue(AllowDropProperty);
		}

		public static void SetAllowDrop(DependencyObject d, bool allowDrop)
		{
			d.SetValue(AllowDropProperty, allowDrop);
		}

		public static bool GetIsEnabled(DependencyObject d)
		{
			return (bool) d.GetValue(IsEnabledProperty);
		}

		public static void SetIsEnabled(DependencyObject d, bool enableDragDrop)
		{
			d.SetValue(IsEnabledProperty, enableDragDrop);
		}

		private static void OnAllowDropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var uiElement = d as UIElement;
			if (uiElement == null) return;

			// WPF only raises drag events on elements whose own AllowDrop is true.
			uiElement.AllowDrop = (bool) e.NewValue;

			if (uiElement.AllowDrop)
			{
				Guard.Assert(uiElement.GetValue(_dragAndDropBehaviorProperty) == null,
					"uiElement.GetValue(_dragAndDropBehaviorProperty) == null");

				DragDrop.AddDropHandler(uiElement, OnDrop);

				var behavior = new DragAndDropBehavior();
				uiElement.DragEnter += behavior.ListViewItemOnDragOver;
				uiElement.DragLeave += behavior.ListViewItemOnDragLeave;

				uiElement.SetValue(_dragAndDropBehaviorProperty, behavior);
			}
			else
			{
				DragDrop.RemoveDropHandler(uiElement, OnDrop);
				// The stored instance is needed here because only its delegates can be removed
				// from DragEnter and DragLeave.
				if (uiElement.GetValue(_dragAndDropBehaviorProperty) is DragAndDropBehavior behavior)
				{
					uiElement.SetValue(_dragAndDropBehaviorProperty, null);

					uiElement.DragEnter -= behavior.ListViewItemOnDragOver;
					uiElement.DragLeave -= behavior.ListViewItemOnDragLeave;
				}
			}
		}

		private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is TreeListBox treeListBox)
			{
				// Compares against the boxed new value, so a null or false value takes the
				// unwiring branch.
				if (true.Equals(e.NewValue))
				{
					Guard.Assert(treeListBox.GetValue(_dragAndDropBehaviorProperty) == null,
						"uiElement.GetValue(_dragAndDropBehaviorProperty) == null");

					var behavior = new DragAndDropBehavior();

					treeListBox.PreviewMouseLeftButtonDown += behavior.OnTreeListBoxPreviewMouseLeftButtonDown;
					treeListBox.PreviewMouseLeftButtonUp += behavior.OnTreeListBoxPreviewMouseLeftButtonUp;
					treeListBox.PreviewMouseMove += behavior.OnTreeListBoxPreviewMouseMove;

					treeListBox.SetValue(_dragAndDropBehaviorProperty, behavior);
				}
				else
				{
					if (treeListBox.GetValue(_dragAndDropBehaviorProperty) is DragAndDropBehavior behavior)
					{
						treeListBox.PreviewMouseLeftButtonDown -= behavior.OnTreeListBoxPreviewMouseLeftButtonDown;
						treeListBox.PreviewMouseLeftButtonUp -= behavior.OnTreeListBoxPreviewMouseLeftButtonUp;
						treeListBox.PreviewMouseMove -= behavior.OnTreeListBoxPreviewMouseMove;

						treeListBox.SetValue(_dragAndDropBehaviorProperty, null);
					}
				}
			}
		}

		private void ListViewItemOnDragLeave(object sender, DragEventArgs dragEventArgs)
		{
			if (sender is ListViewItem listViewItem)
			{
				listViewItem.SetValue(IsMouseOverProperty, false);
			}

			// Stops whatever expand is pending, so leaving a row before the delay ends does not
			// expand it.
			if (_timer != null)
			{
				//UT-1717 auto expand not triggered after exiting and re-entering element
				_timer.Tick -= AutoExpandTimerOnTick;
				_timer.Stop();
			}
		}

		private void ListViewItemOnDragOver(object sender, DragEventArgs dragEventArgs)
		{
			if (!(sender is ListViewItem listViewItem))
			{
				return;
			}

			// DragEnter also arrives from the row's child elements, and the flag makes only the
			// first one restart the timer; DragLeave or a drop clears it.
			if (!GetIsMouseOver(listViewItem))
			{
				StartAutoExpandTimer(listViewItem);

				listViewItem.SetValue(IsMouseOverProperty, true);
			}
		}

		private void StartAutoExpandTimer(ListViewItem listViewItem)
		{
			if (_timer != null)
			{
				_timer.Tick -= AutoExpandTimerOnTick;
				_timer.Stop();
			}
			// If the row is not inside a ListView, listView is null and reading its generator
			// throws.
			var listView = listViewItem.FindVisualParent<ListView>();

			// The Tag holds the data item, not the container. For a container the ListView does
			// not own it is DependencyProperty.UnsetValue, and the tick then only stops.
			_timer = new DispatcherTimer
			{
				Interval = TimeSpan.FromMilliseconds(_groupAutoExpandingIntervalInMs),
				Tag = listView.ItemContainerGenerator.ItemFromContainer(listViewItem)
			};

			_timer.Tick += AutoExpandTimerOnTick;
			_timer.Start();
		}

		private void AutoExpandTimerOnTick(object o, EventArgs eventArgs)
		{
			var dispatcherTimer = (DispatcherTimer) o;
			if (dispatcherTimer.Tag is TreeItem treeItem)
			{
				if (treeItem.IsExpandable)
				{
					treeItem.IsExpanded = true;
				}
			}

			// Stopping here makes the timer fire once.
			dispatcherTimer.Stop();
		}

		private void UpdateAnchorItem(ListViewItem listViewItem)
		{
			if (_anchorItemProperty != null)
			{
				var listBox = ItemsControl.ItemsControlFromItemContainer(listViewItem) as ListBox;
				if (listBox == null)
				{
					return;
				}

				var item = listBox.ItemContainerGenerator.ItemFromContainer(listViewItem);
				try
				{
					// UnsetValue is mapped to null so the anchor is cleared rather than set to a
					// sentinel; any reflection failure is ignored.
					_anchorItemProperty.SetValue(listBox, (item == DependencyProperty.UnsetValue ? null : item), null);
				}
				catch (Exception)
				{
					// ignored
				}
			}
		}

		private void OnTreeListBoxPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var treeListBox = (TreeListBox) sender;
			// Cleared on every press, on a row or not, so a parked item from an earlier press is
			// never applied.
			treeListBox.Tag = null;
			var listViewItem = GetListViewItem((DependencyObject) e.OriginalSource);
			if (listViewItem == null) return;

			_startPoint = e.GetPosition(treeListBox);

			_canInitiateDrag = GetAllowDrag(listViewItem);
			if (_canInitiateDrag)
			{
				_listViewItemFromMouseDown = listViewItem;
			}

			// Pressing an already selected row in a multi-row selection is marked handled, so the
			// ListBox keeps the whole selection for a possible drag. The row is parked in Tag, and
			// the selection change is applied on button-up instead.
			if (listViewItem.IsSelected && treeListBox.SelectedItems.Count > 1)
			{
				e.Handled = true;
				treeListBox.Tag = listViewItem;

				UpdateAnchorItem(listViewItem);
			}
		}

		private void OnTreeListBoxPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			_listViewItemFromMouseDown = null;

			// Proceeds only when the matching button-down parked a row.
			var treeListBox = sender as TreeListBox;var listViewItem = treeListBox?.Tag as ListViewItem;
			if (listViewItem == null)
			{
				return;
			}

			treeListBox.Tag = null;
			if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
			{
				// With Ctrl the parked row toggles; without it the selection collapses to that
				// row, which is what the suppressed click would have done.
				listViewItem.IsSelected = !listViewItem.IsSelected;
			}
			else
			{
				var listBox = ItemsControl.ItemsControlFromItemContainer(listViewItem) as ListBox;
				if (listBox != null)
				{
					ClearListBoxSelectedItems(listBox);
				}

				listViewItem.IsSelected = true;
			}

			if (!listViewItem.IsKeyboardFocused) listViewItem.Focus();
		}

		private void OnTreeListBoxPreviewMouseMove(object sender, MouseEventArgs e)
		{
			// Do not drag when the Left Mouse Button is not pressed
			if (e.LeftButton != MouseButtonState.Pressed)
			{
				return;
			}

			if (!_canInitiateDrag)
			{
				return;
			}

			if (_listViewItemFromMouseDown == null)
			{
				return;
			}

			var listViewItem = GetListViewItem((DependencyObject) e.OriginalSource);
			if (listViewItem == null)
			{
				return;
			}

			var treeListBox = sender as TreeListBox;
			if (treeListBox == null)
			{
				return;
			}

			var mousePosition = e.GetPosition(treeListBox);

			// Small moves right after the press are ignored, so a click with slight jitter does
			// not start a drag.
			if (!HasCursorLeftDragThreshold(treeListBox, _listViewItemFromMouseDown, mousePosition))
			{
				return;
			}

			var draggedData = new List<object>();
			var listBox = ItemsControl.ItemsControlFromItemContainer(listViewItem) as ListBox;
			if (listBox == null)
			{
				return;
			}
			// Dragging an unselected row selects it first, replacing the selection unless Ctrl is
			// held.
			if (!listViewItem.IsSelected)
			{
				if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
				{
					ClearListBoxSelectedItems(listBox);
				}

				listViewItem.IsSelected = true;
			}

			var dragableObjects = new List<DependencyObject>();
			// Every selected item must be a TreeItem or Cast throws. Items without a realized
			// container or without AllowDrag are left out of the drag.
			foreach (var item in listBox.SelectedItems.Cast<TreeItem>())
			{
				var container = listBox.ItemContainerGenerator.ContainerFromItem(item);

				if (container == null || !GetAllowDrag(container))
				{
					continue;
				}

				// Dragged rows stop being drop targets during the drag. Turning AllowDrop off
				// unwires their behavior, and setting it back to true afterwards creates a new
				// instance.
				if (container.GetValue(AllowDropProperty).Equals(true))
				{
					container.SetValue(AllowDropProperty, false);
					dragableObjects.Add(container);
				}

				// The payload is the list of TreeItem.Value objects, not the TreeItems.
				draggedData.Add(item.Value);
			}

			if (draggedData.Count == 0)
			{
				return;
			}

			treeListBox.GiveFeedback += TreeListBoxOnGiveFeedback;
			treeListBox.QueryContinueDrag += TreeListBoxQueryContinueDrag;

			var dataObject = new DataObject();
			dataObject.SetData(DraggableTag, draggedData);

			ShowDraggedAdorner(mousePosition, treeListBox, draggedData);

			// DoDragDrop blocks until the drop or cancel, so the steps below run after the drag
			// has ended.
			DragDrop.DoDragDrop(treeListBox, dataObject, DragDropEffects.Move);

			treeListBox.GiveFeedback -= TreeListBoxOnGiveFeedback;
			treeListBox.QueryContinueDrag -= TreeListBoxQueryContinueDrag;

			RemoveDraggedAdorner();

			dragableObjects.ForEach(x => x.SetValue(AllowDropProperty, true));
		}

		private static void ClearListBoxSelectedItems(ListBox listBox)
		{
			// In Single mode setting IsSelected on the new row already replaces the old selection,
			// so nothing is cleared.
			if (listBox.SelectionMode == SelectionMode.Single)
			{
				return;
			}

			listBox.SelectedItems.Clear();
		}

		private bool HasCursorLeftDragThreshold(
			TreeListBox treeListBox,
			ListViewItem listViewItem,
			Point mousePosition)
		{
			// The no-drag box is centred on the press point. It is twice the system horizontal
			// minimum wide, and twice the smaller of the vertical minimum and the press's distance
			// to the nearest row edge high. With minimums of 4 and a press 1.5 px below the row
			// top, it is 8 by 3 before shrinking.
			var bounds = VisualTreeHelper.GetDescendantBounds(listViewItem);
			var point = treeListBox.TranslatePoint(_startPoint, listViewItem);

			var offsetFromTop = Math.Abs(point.Y);
			var offsetFromBottom = Math.Abs(bounds.Height - point.Y);
			var verticalOffset = Math.Min(offsetFromTop, offsetFromBottom);

			double dragDistanceX = SystemParameters.MinimumHorizontalDragDistance * 2;
			var dragDistanceY = Math.Min(SystemParameters.MinimumVerticalDragDistance, verticalOffset) * 2;

			var size = new Size(dragDistanceX, dragDistanceY);
			var area = new Rect(_startPoint, size);
			area.Offset(size.Width / -2, size.Height / -2);
			// Shrinks each side by one pixel; the 8 by 3 box becomes 6 by 1. If a side would go
			// negative the Rect becomes Empty, contains nothing, and any move starts the drag.
			area.Inflate(-1, -1);

			// Containment excludes the bottom and right edges
			return !area.Contains(mousePosition);
		}

		private static void OnDrop(object sender, DragEventArgs e)
		{
			if (!(sender is FrameworkElement formElement))
			{
				return;
			}

			// No DragLeave follows a drop, so the hover flag is cleared here, whether the drop is
			// taken or ignored.
			formElement.SetValue(IsMouseOverProperty, false);

			// The target must be bound to a TreeItem with a non-null Value.
			var currentDataContext = (formElement.DataContext as TreeItem)?.Value;

			if (currentDataContext == null)
			{
				return;
			}

			var draggable = e.Data.GetData(DraggableTag);
			// Reference check: dropping onto the same object as the payload is ignored.
			if (draggable == null || draggable == currentDataContext)
			{
				return;
			}

			// Collects every T for which the target value implements IDropTarget<T>; the payload
			// must be an instance of at least one of them.
			var expectedDraggableTypes = currentDataContext.GetType().GetInterfaces()
				.Where(type => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDropTarget<>))
				.Select(type => type.GetGenericArguments().First());
			if (!expectedDraggableTypes.Any(expectedDraggableType => expectedDraggableType.IsInstanceOfType(draggable)))
			{
				return;
			}

			// Finds a public Drop method whose parameter type matches the payload's runtime type
			// exactly; if none exists the drop does nothing.
			var methodInfo = currentDataContext.GetType().GetMethod(
					"Drop",
					new[] {draggable.GetType()});

			if (methodInfo != null)
			{
				// Exceptions thrown by Drop reach the caller wrapped in TargetInvocationException.
				methodInfo.Invoke(currentDataContext, new[] {draggable});
			}
		}

		private void TreeListBoxOnGiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			var treeListBox = (TreeListBox) sender;

			// GiveFeedback carries no position, so the cursor is read in screen coordinates and
			// mapped into the TreeListBox.
			NativePoint position = default;
			User32Dll.GetCursorPos(ref position);
			var point = treeListBox.PointFromScreen(new Point(position.X, position.Y));

			UpdateDraggedAdornerPosition(point);

			// Scrolls one line each time feedback is raised while the cursor is in a band, so
			// holding it there keeps scrolling.
			if (point.Y < MinTopScrollOffset)
			{
				var scrollViewer = GetDescendantByType<ScrollViewer>(treeListBox);
				scrollViewer?.LineUp();
			}
			else if (point.Y + MinBottomScrollOffset > treeListBox.ActualHeight)
			{
				var scrollViewer = GetDescendantByType<ScrollViewer>(treeListBox);
				scrollViewer?.LineDown();
			}
		}

		private void ShowDraggedAdorner(Point currentPosition, UIElement element, object data)
		{
			if (_dragAdorner == null)
			{
				// The adorner is built once per drag and then only moved.
				var adornerLayer = AdornerLayer.GetAdornerLayer(element);
				_dragAdorner = new DragAdorner(data, GetDragDropTemplate(element), element, adornerLayer);
			}

			_dragAdorner.SetPosition(currentPosition.X, currentPosition.Y);
		}

		private void UpdateDraggedAdornerPosition(Point currentPosition)
		{
			_dragAdorner?.SetPosition(currentPosition.X, currentPosition.Y);
		}

		private void RemoveDraggedAdorner()
		{
			if (_dragAdorner != null)
			{
				_dragAdorner.Detach();
				_dragAdorner = null;
			}
		}

		private void TreeListBoxQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			// This also clears the drag state; the second RemoveDraggedAdorner after DoDragDrop is
			// then a no-op.
			if (e.EscapePressed)
			{
				CleanUp();
				e.Action = DragAction.Cancel;
			}
		}

		private static ListViewItem GetListViewItem(DependencyObject obj)
		{
			// Returns the nearest ListViewItem among the visual parents, or null when the source
			// is not inside a row.
			return obj
				.TraverseVisualParents()
				.FirstOrDefault(o => o is ListViewItem) as ListViewItem;
		}

		private void CleanUp()
		{
			_listViewItemFromMouseDown = null;
			_canInitiateDrag = false;
			RemoveDraggedAdorner();
		}

		public static T GetDescendantByType<T>(Visual element) where T : class
		{
			if (element == null)
			{
				return null;
			}

			// Matches only the exact type, so subclasses of T are not found.
			if (element.GetType() == typeof (T))
			{
				return element as T;
			}

			T foundElement = null;
			if (element is FrameworkElement frameworkElement)
			{
				// Applies the template first so that templated parts such as the ScrollViewer are
				// in the visual tree before children are counted.
				frameworkElement.ApplyTemplate();
			}

			for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
			{
				var visual = VisualTreeHelper.GetChild(element, i) as Visual;
				foundElement = GetDescendantByType<T>(visual);
				if (foundElement != null)
				{
					break;
				}
			}

			return foundElement;
		}
	}
}
