using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DesktopArrangeOnly.Models;
using DesktopArrangeOnly.ViewModels;

namespace DesktopArrangeOnly;

/// <summary>
/// The desktop: the icon grid, the partition, their menus, keys, selection, drag and drop and
/// rename. Every job goes to MainViewModel.
/// </summary>
public partial class MainWindow : Window
{
    private const string DraggedPathsFormat = "DesktopArrangeOnly.Paths";

    private readonly MainViewModel viewModel;
    private DesktopGroup? focusedGroup;
    private Point? dragStart;
    private Point? selectionStart;
    private int appliedRowsPerColumn;

    public MainWindow(MainViewModel viewModel)
    {
        InitializeComponent();
        this.viewModel = viewModel;
        DataContext = viewModel;
        var workArea = SystemParameters.WorkArea;
        Left = workArea.Left;
        Top = workArea.Top;
        Width = workArea.Width;
        Height = workArea.Height;
        viewModel.ApplyVisibleAreaSize(Width, Height);
        ApplyIconSize();
        viewModel.Refreshed += ViewModel_Refreshed;
        viewModel.DesktopItemRenameRequested += (_, _) => Activate();
    }

    private int RowsPerColumn => Math.Max(1, (int)(Height / MainViewModel.DesktopIconSlotHeight));

    /// <summary>
    /// The rows are applied once the first scan has put the icons in place: applying them saves
    /// the icon layout, which must not happen while the grid is still empty. After that they are
    /// applied whenever the window's height or the icon size gives another count.
    /// </summary>
    private void ViewModel_Refreshed(object? sender, EventArgs e)
    {
        ApplyIconSize();
        ApplyRowsPerColumn();
    }

    private void ApplyRowsPerColumn()
    {
        var rows = RowsPerColumn;
        if (rows != appliedRowsPerColumn)
        {
            appliedRowsPerColumn = rows;
            viewModel.ApplyDesktopIconRowsPerColumn(rows);
        }
    }

    private void ApplyIconSize()
    {
        Resources["IconItemWidth"] = MainViewModel.DesktopIconItemWidth;
        Resources["IconItemHeight"] = MainViewModel.DesktopIconItemHeight;
        Resources["IconSize"] = App.Config.IconSize * 0.75;
    }

    private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        viewModel.ApplyVisibleAreaSize(ActualWidth, ActualHeight);
        if (appliedRowsPerColumn > 0)
        {
            ApplyRowsPerColumn();
        }
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.OriginalSource is TextBox)
        {
            return;
        }

        var ctrl = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        var shift = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        e.Handled = true;
        switch (key)
        {
            case Key.F5:
                viewModel.RefreshCommand.Execute(null);
                break;
            case Key.F2:
                viewModel.BeginRenameDesktopIconCommand.Execute(null);
                break;
            case Key.Escape:
                viewModel.CancelDesktopIconSelectionCommand.Execute(null);
                break;
            case Key.Delete when shift:
                viewModel.ShiftDeleteSelectedDesktopIconsCommand.Execute(null);
                break;
            case Key.Delete:
                viewModel.DeleteSelectedDesktopIconsCommand.Execute(null);
                break;
            case Key.Enter when Keyboard.Modifiers.HasFlag(ModifierKeys.Alt):
                viewModel.ShowSelectedDesktopIconPropertiesCommand.Execute(null);
                break;
            case Key.Enter:
                viewModel.OpenSelectedDesktopIconsCommand.Execute(null);
                break;
            case Key.A when ctrl:
                viewModel.SelectAllDesktopIconsCommand.Execute(null);
                break;
            case Key.C when ctrl:
                viewModel.CopyDesktopIconsCommand.Execute(null);
                break;
            case Key.X when ctrl:
                viewModel.CutDesktopIconsCommand.Execute(null);
                break;
            case Key.V when ctrl:
                viewModel.PasteDesktopIconsToGroup(focusedGroup);
                break;
            case Key.N when ctrl && shift:
                viewModel.NewDesktopFolderCommand.Execute(null);
                break;
            case Key.Up:
                viewModel.SelectDesktopIconNearCurrent(-1, 0, shift);
                break;
            case Key.Down:
                viewModel.SelectDesktopIconNearCurrent(1, 0, shift);
                break;
            case Key.Left:
                viewModel.SelectDesktopIconNearCurrent(0, -1, shift);
                break;
            case Key.Right:
                viewModel.SelectDesktopIconNearCurrent(0, 1, shift);
                break;
            case Key.Home:
                viewModel.SelectDesktopIconAt(0, shift);
                break;
            case Key.End:
                viewModel.SelectDesktopIconAt(viewModel.DesktopIcons.Count - 1, shift);
                break;
            case Key.PageUp:
                viewModel.SelectDesktopIconAt(Math.Max(0, viewModel.GetDesktopIconFocusIndex()) - RowsPerColumn, shift);
                break;
            case Key.PageDown:
                viewModel.SelectDesktopIconAt(viewModel.GetDesktopIconFocusIndex() + RowsPerColumn, shift);
                break;
            default:
                e.Handled = false;
                break;
        }
    }

    private void Item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var item = (DesktopItem)((FrameworkElement)sender).DataContext;
        if (item.IsRenaming)
        {
            return;
        }

        e.Handled = true;
        Focus();
        if (e.ClickCount == 2)
        {
            viewModel.OpenItemCommand.Execute(item);
            return;
        }

        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
        {
            viewModel.ToggleDesktopIconSelection(item);
        }
        else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
        {
            viewModel.SelectDesktopIconRange(item);
        }
        else if (!item.IsSelected)
        {
            viewModel.SelectDesktopIcon(item);
        }

        dragStart = e.GetPosition(this);
    }

    private void Item_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        viewModel.FocusDesktopIcon((DesktopItem)((FrameworkElement)sender).DataContext);
    }

    private void Item_MouseMove(object sender, MouseEventArgs e)
    {
        if (dragStart is not { } start || e.LeftButton != MouseButtonState.Pressed)
        {
            dragStart = null;
            return;
        }

        var offset = e.GetPosition(this) - start;
        if (Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance &&
            Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance)
        {
            return;
        }

        dragStart = null;
        var paths = viewModel.SelectedDesktopIcons.Where(item => item.CanMove).Select(item => item.FullPath).ToArray();
        if (paths.Length > 0)
        {
            DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(DraggedPathsFormat, paths), DragDropEffects.Move);
        }
    }

    private void DropTarget_DragOver(object sender, DragEventArgs e)
    {
        e.Effects = e.Data.GetDataPresent(DraggedPathsFormat) ? DragDropEffects.Move : DragDropEffects.None;
        e.Handled = true;
    }

    private void Desktop_Drop(object sender, DragEventArgs e)
    {
        if (e.Data.GetData(DraggedPathsFormat) is string[] paths)
        {
            var point = e.GetPosition(DesktopIconsPanel);
            var row = (int)(point.Y / MainViewModel.DesktopIconSlotHeight);
            var column = (int)(point.X / MainViewModel.DesktopIconSlotWidth);
            viewModel.MoveDesktopIconsToDesktop(paths, row, column, RowsPerColumn);
        }
    }

    private void Group_Drop(object sender, DragEventArgs e)
    {
        if (e.Data.GetData(DraggedPathsFormat) is string[] paths)
        {
            viewModel.MoveDesktopIconsToGroup(paths, (DesktopGroup)((FrameworkElement)sender).DataContext);
        }

        e.Handled = true;
    }

    private void Root_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        focusedGroup = null;
    }

    private void Group_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        focusedGroup = (DesktopGroup)((FrameworkElement)sender).DataContext;
    }

    private void Group_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Focus();
        e.Handled = true;
    }

    private void GroupMove_DragDelta(object sender, DragDeltaEventArgs e)
    {
        var group = (DesktopGroup)((FrameworkElement)sender).DataContext;
        if (!group.IsPinned)
        {
            group.Left = Math.Max(0, Math.Min(ActualWidth - 40, group.Left + e.HorizontalChange));
            group.Top = Math.Max(0, Math.Min(ActualHeight - 30, group.Top + e.VerticalChange));
        }
    }

    private void GroupResize_DragDelta(object sender, DragDeltaEventArgs e)
    {
        var group = (DesktopGroup)((FrameworkElement)sender).DataContext;
        if (!group.IsPinned)
        {
            group.Width = Math.Max(160, group.Width + e.HorizontalChange);
            group.Height = Math.Max(100, group.Height + e.VerticalChange);
        }
    }

    private void Group_DragCompleted(object sender, DragCompletedEventArgs e)
    {
        viewModel.Save();
    }

    private void Root_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Focus();
        selectionStart = e.GetPosition(DesktopIconsPanel);
        viewModel.SelectDesktopIconsInRectangle(Rect.Empty);
        Root.CaptureMouse();
    }

    private void Root_MouseMove(object sender, MouseEventArgs e)
    {
        if (selectionStart is not { } start)
        {
            return;
        }

        var bounds = new Rect(start, e.GetPosition(DesktopIconsPanel));
        Canvas.SetLeft(SelectionRectangle, bounds.Left);
        Canvas.SetTop(SelectionRectangle, bounds.Top);
        SelectionRectangle.Width = bounds.Width;
        SelectionRectangle.Height = bounds.Height;
        SelectionRectangle.Visibility = Visibility.Visible;
        viewModel.SelectDesktopIconsInRectangle(bounds);
    }

    private void Root_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        selectionStart = null;
        SelectionRectangle.Visibility = Visibility.Collapsed;
        Root.ReleaseMouseCapture();
    }

    private void RenameBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        var box = (TextBox)sender;
        if (!box.IsVisible)
        {
            return;
        }

        var item = (DesktopItem)box.DataContext;
        box.Text = item.Name;
        box.Focus();
        var nameLength = item.IsDirectory || item.SelectAllNameOnRename ? item.Name.Length : Path.GetFileNameWithoutExtension(item.Name).Length;
        box.Select(0, nameLength);
    }

    private void RenameBox_KeyDown(object sender, KeyEventArgs e)
    {
        var box = (TextBox)sender;
        var item = (DesktopItem)box.DataContext;
        if (e.Key == Key.Enter)
        {
            viewModel.EndDesktopIconRename(item, box.Text);
            Focus();
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            viewModel.EndDesktopIconRename(item, null);
            Focus();
            e.Handled = true;
        }
    }

    private void RenameBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        var box = (TextBox)sender;
        if (box.DataContext is DesktopItem { IsRenaming: true } item)
        {
            viewModel.EndDesktopIconRename(item, box.Text);
        }
    }

    private void Paste_Click(object sender, RoutedEventArgs e)
    {
        viewModel.PasteDesktopIconsToGroup(focusedGroup);
    }

    private void Sort_Click(object sender, RoutedEventArgs e)
    {
        viewModel.SortDesktopIcons((DesktopIconSortMode)((FrameworkElement)sender).Tag);
    }

    private void IconSize_Click(object sender, RoutedEventArgs e)
    {
        viewModel.SetDesktopIconSize(double.Parse((string)((FrameworkElement)sender).Tag));
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
