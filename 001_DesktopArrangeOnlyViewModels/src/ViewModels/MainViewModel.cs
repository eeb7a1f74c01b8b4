/*
 * Keeps a free-form grid of desktop icons and one unified group, whose category tabs sort the
 * remaining desktop items, and stores both layouts in App.Config through the ConfigStore. A scan
 * runs on a worker thread, and ApplyItems then uses the saved group assignments to split its
 * result between the icon grid and the group. It places grid icons into row/column slots and
 * rebuilds the group with its tabs. Version counters make sure only the newest scan or restore
 * applies its result. Selection, cut/copy/paste, rename and moves find items by case-insensitive
 * full path across the grid, the group's visible list and every tab list. They then edit
 * assignments and layouts in App.Config, call Save to persist them, and raise Refreshed so the
 * view redraws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DesktopArrangeOnly.Models;
using DesktopArrangeOnly.Services;

namespace DesktopArrangeOnly.ViewModels;

public sealed class MainViewModel : ViewModelBase
{
    /// <summary>
    /// Group keys stored in DesktopGroupAssignments. DesktopIconAreaKey marks an item kept on the
    /// icon grid. The legacy keys are still accepted when saved assignments and layouts are read
    /// back.
    /// </summary>
    private const string DesktopIconAreaKey = "DesktopIcons";
    private const string UnifiedGroupKey = "AllGroup";
    /// <summary>
    /// Has the same text as FoldersCategoryKey, but this one is a group key and the other is a tab
    /// key, so the two are never compared with each other.
    /// </summary>
    private const string LegacyFoldersGroupKey = "Folders";
    private const string LegacyDocumentGroupKey = "DocumentGroup";
    /// <summary>
    /// Consulted only in the group-layout fallback chain; GetGroupAssignments does not accept it as
    /// an assignment group.
    /// </summary>
    private const string LegacyDocumentsGroupKey = "Documents";
    /// <summary>
    /// Tab keys of the unified group. NormalizeCategoryKey maps any other text to OtherCategoryKey.
    /// </summary>
    private const string AllCategoryKey = "All";
    private const string FoldersCategoryKey = "Folders";
    private const string DocumentsCategoryKey = "Documents";
    private const string ImagesCategoryKey = "Images";
    private const string OtherCategoryKey = "Other";

    private readonly DesktopScanner scanner = new();
    private readonly ConfigStore configStore;
    /// <summary>
    /// Paths this view has marked as cut, compared case-insensitively. The set outlives rescans,
    /// which build new item objects, so ApplyCutState reapplies the marks by path.
    /// </summary>
    private readonly HashSet<string> cutDesktopIconPaths = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// True when at least one cut item sat in a group rather than on the icon grid. A plain desktop
    /// paste moves cut items only when this is set, because grid items are already on the desktop.
    /// </summary>
    private bool hasCutDesktopIconsFromGroup;
    private bool isDesktopContentVisible = true;
    private bool isLoading;
    private string loadingText = "正在获取桌面图标...";
    /// <summary>
    /// Raised by every scan and by every restore. A scan whose number is no longer current drops
    /// its result and leaves the loading state and Refreshed to the newer run.
    /// </summary>
    private int refreshVersion;
    /// <summary>
    /// Counts hide-and-show refresh effects, so only the newest effect makes the content visible
    /// again.
    /// </summary>
    private int refreshEffectVersion;
    /// <summary>
    /// Set only while RestoreDefaultPartitionsAsync runs ApplyItems, so that saved group layouts
    /// are ignored and the group gets its default position.
    /// </summary>
    private bool forceDefaultPartitionLayout;
    /// <summary>
    /// Start at the primary screen size until ApplyVisibleAreaSize reports the real area.
    /// CreateDefaultLayout reads them to position and size the group.
    /// </summary>
    private double visibleAreaWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
    private double visibleAreaHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
    private double desktopIconAreaWidth;

    /// <summary>
    /// Item sizes come from config. The slot adds a 4 px horizontal gap and a 5 px vertical gap.
    /// For an 80 px wide item the slot is 84 px, so column 3 starts at 252 px.
    /// </summary>
    public static double DesktopIconItemWidth => App.Config.DesktopIconItemWidth;
    public static double DesktopIconItemHeight => App.Config.DesktopIconItemHeight;
    public static double DesktopIconSlotWidth => App.Config.DesktopIconItemWidth + 4d;
    public static double DesktopIconSlotHeight => App.Config.DesktopIconItemHeight + 5d;

    public ObservableCollection<DesktopItem> DesktopIcons { get; } = [];

    public ObservableCollection<DesktopGroup> Groups { get; } = [];

    public event EventHandler? Refreshed;

    public event EventHandler<DesktopItemRenameRequestedEventArgs>? DesktopItemRenameRequested;

    /// <summary>
    /// Lists the first-selected item ahead of the rest, so single-item actions act on the selection
    /// anchor.
    /// </summary>
    public IEnumerable<DesktopItem> SelectedDesktopIcons => GetSelectedItems();

    public MainViewModel(ConfigStore configStore)
    {
        this.configStore = configStore;
        RefreshCommand = new RelayCommand(Refresh);
        SaveCommand = new RelayCommand(Save);
        ToggleNativeIconsCommand = new RelayCommand(ToggleNativeIcons);
        // The empty-path fallback is never reached through the command, because the can-execute
        // check rejects null items.
        OpenItemCommand = new RelayCommand<DesktopItem>(item => ShellOperations.Open(item?.FullPath ?? string.Empty), item => item is not null);
        ShowItemCommand = new RelayCommand<DesktopItem>(item => ShellOperations.ShowInExplorer(item?.FullPath ?? string.Empty), item => item?.CanShowInExplorer == true);
        SelectDocumentCategoryCommand = new RelayCommand<DesktopDocumentCategory>(SelectDocumentCategory, item => item is not null);
        BeginRenameDesktopIconCommand = new RelayCommand(BeginRenameSelectedDesktopIcon);
        OpenSelectedDesktopIconsCommand = new RelayCommand(OpenSelectedDesktopIcons);
        ShowSelectedDesktopIconPropertiesCommand = new RelayCommand(ShowSelectedDesktopIconProperties);
        SelectAllDesktopIconsCommand = new RelayCommand(SelectAllDesktopIcons);
        CopyDesktopIconsCommand = new RelayCommand(CopySelectedDesktopIcons);
        CutDesktopIconsCommand = new RelayCommand(CutSelectedDesktopIcons);
        DeleteSelectedDesktopIconsCommand = new RelayCommand(DeleteSelectedDesktopIcons);
        ShiftDeleteSelectedDesktopIconsCommand = new RelayCommand(ShiftDeleteSelectedDesktopIcons);
        PasteDesktopIconsCommand = new RelayCommand(PasteDesktopIcons);
        NewDesktopFolderCommand = new RelayCommand(NewDesktopFolder);
        OpenDesktopFolderCommand = new RelayCommand(() =>
        {
            ShellOperations.Open("shell:Desktop");
        });
        CancelDesktopIconSelectionCommand = new RelayCommand(CancelDesktopIconSelection);
        // The task is discarded; RestoreDefaultPartitionsAsync does all its work before its first
        // await.
        RestoreDefaultPartitionsCommand = new RelayCommand(() => RestoreDefaultPartitionsAsync());
    }

    /// <summary>
    /// A non-positive width or height is ignored and the previous value kept. The new size affects
    /// only group layouts created after this call.
    /// </summary>
    public void ApplyVisibleAreaSize(double width, double height)
    {
        if (width > 0)
        {
            visibleAreaWidth = width;
        }

        if (height > 0)
        {
            visibleAreaHeight = height;
        }
    }

    public bool IsLoading
    {
        get => isLoading;
        set => Set(ref isLoading, value);
    }

    public string LoadingText
    {
        get => loadingText;
        set => Set(ref loadingText, value);
    }

    public bool IsDesktopContentVisible
    {
        get => isDesktopContentVisible;
        set => Set(ref isDesktopContentVisible, value);
    }

    public double DesktopIconAreaWidth
    {
        get => desktopIconAreaWidth;
        private set => Set(ref desktopIconAreaWidth, value);
    }

    public RelayCommand RefreshCommand { get; }

    public RelayCommand SaveCommand { get; }

    public RelayCommand ToggleNativeIconsCommand { get; }

    public RelayCommand<DesktopItem> OpenItemCommand { get; }

    public RelayCommand<DesktopItem> ShowItemCommand { get; }

    public RelayCommand<DesktopDocumentCategory> SelectDocumentCategoryCommand { get; }

    public RelayCommand BeginRenameDesktopIconCommand { get; }

    public RelayCommand OpenSelectedDesktopIconsCommand { get; }

    public RelayCommand ShowSelectedDesktopIconPropertiesCommand { get; }

    public RelayCommand SelectAllDesktopIconsCommand { get; }

    public RelayCommand CopyDesktopIconsCommand { get; }

    public RelayCommand CutDesktopIconsCommand { get; }

    public RelayCommand DeleteSelectedDesktopIconsCommand { get; }

    public RelayCommand ShiftDeleteSelectedDesktopIconsCommand { get; }

    public RelayCommand PasteDesktopIconsCommand { get; }

    public RelayCommand NewDesktopFolderCommand { get; }

    public RelayCommand OpenDesktopFolderCommand { get; }

    public RelayCommand CancelDesktopIconSelectionCommand { get; }

    public RelayCommand RestoreDefaultPartitionsCommand { get; }

    /// <summary>
    /// Fire-and-forget entry point for the command; RefreshWithEffectAsync handles the scan's
    /// exceptions itself.
    /// </summary>
    public void Refresh()
    {
        _ = RefreshWithEffectAsync();
    }

    /// <summary>
    /// Hides the content, asks DesktopWindowService to refresh the desktop and starts a quiet scan
    /// at the same time. After 70 ms it shows the content again even if the scan is still running,
    /// then waits for the scan to end.
    /// </summary>
    private async Task RefreshWithEffectAsync()
    {
        var currentEffect = ++refreshEffectVersion;
        IsDesktopContentVisible = false;
        DesktopWindowService.RefreshDesktop();
        var refreshTask = RefreshAsync(showLoading: false);
        try
        {
            await Task.Delay(70);
        }
        finally
        {
            // If another refresh started during the delay, that newer effect shows the content, so
            // this one leaves it hidden.
            if (currentEffect == refreshEffectVersion)
            {
                IsDesktopContentVisible = true;
            }
        }

        // Scan failures are swallowed here because Refresh discards this task and nothing else
        // would observe the exception.
        try
        {
            await refreshTask;
        }
        catch
        {
        }
    }

    /// <summary>
    /// The loading overlay and message are shown only when showLoading is true. A null message
    /// falls back to the default text.
    /// </summary>
    public async Task RefreshAsync(string? message = null, bool showLoading = true)
    {
        var currentRefresh = ++refreshVersion;
        if (showLoading)
        {
            LoadingText = message ?? "正在获取桌面图标...";
            IsLoading = true;
        }

        try
        {
            // The scan runs on the thread pool. The await resumes on the caller's context, so
            // ApplyItems changes the bound collections on the UI thread when this was called from
            // the UI.
            var result = await Task.Run(scanner.Scan);
            // A newer refresh or restore started while scanning, so this result is stale and
            // dropped.
            if (currentRefresh != refreshVersion)
            {
                return;
            }

            ApplyItems(result);
        }
        finally
        {
            // Only the current run clears the overlay and notifies the view. This also happens
            // when the scan throws, and the exception still propagates to the caller.
            if (currentRefresh == refreshVersion)
            {
                IsLoading = false;
                Refreshed?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Icon slots are saved first. While no group exists, as before the first scan has been
    /// applied, the saved group layouts are kept as they are instead of being wiped.
    /// </summary>
    public void Save()
    {
        SaveDesktopIconLayouts();
        if (Groups.Count == 0)
        {
            configStore.Save(App.Config);
            return;
        }

        // Rebuilt from the live groups, so layouts stored under legacy keys are dropped once the
        // unified group has been saved.
        App.Config.GroupLayouts.Clear();
        foreach (var group in Groups)
        {
            App.Config.GroupLayouts.Add(new GroupLayout
            {
                Key = group.Key,
                Left = group.Left,
                Top = group.Top,
                Width = group.Width,
                Height = group.Height,
                IsCollapsed = group.IsCollapsed,
                IsListLayout = group.IsListLayout,
                IsPinned = group.IsPinned
            });
        }

        configStore.Save(App.Config);
    }

    /// <summary>
    /// Stores the size, then recomputes every icon's pixel position and the area width from its
    /// slot before saving and notifying the view.
    /// </summary>
    public void SetDesktopIconSize(double iconSize)
    {
        App.Config.IconSize = iconSize;
        UpdateDesktopIconPositions();
        Save();
        Refreshed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// EnsureDesktopIconSlots keeps saved slots but clamps their rows to the new count. With 6
    /// rows, an icon saved at row 9 moves to row 5, or to the next free slot if that is taken.
    /// </summary>
    public void ApplyDesktopIconRowsPerColumn(int rowsPerColumn)
    {
        EnsureDesktopIconSlots(rowsPerColumn);
        Save();
        Refreshed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// System icons always come first. ModifiedTime and Size sort in descending order, and
    /// unreadable items fall back to MinValue or 0, so they land at the end. The name is the final
    /// tiebreaker in every mode.
    /// </summary>
    public void SortDesktopIcons(DesktopIconSortMode sortMode)
    {
        IEnumerable<DesktopItem> sorted = sortMode switch
        {
            DesktopIconSortMode.Type => DesktopIcons
                .OrderBy(item => item.IsSystemIcon ? 0 : 1)
                .ThenBy(item => item.IsDirectory ? 0 : 1)
                .ThenBy(item => Path.GetExtension(item.FullPath), StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(item => item.Name, StringComparer.CurrentCultureIgnoreCase),
            DesktopIconSortMode.ModifiedTime => DesktopIcons
                .OrderBy(item => item.IsSystemIcon ? 0 : 1)
                .ThenByDescending(GetModifiedTime)
                .ThenBy(item => item.Name, StringComparer.CurrentCultureIgnoreCase),
            DesktopIconSortMode.Size => DesktopIcons
                .OrderBy(item => item.IsSystemIcon ? 0 : 1)
                .ThenByDescending(GetFileSize)
                .ThenBy(item => item.Name, StringComparer.CurrentCultureIgnoreCase),
            _ => DesktopIcons
                .OrderBy(item => item.IsSystemIcon ? 0 : 1)
                .ThenBy(item => item.Name, StringComparer.CurrentCultureIgnoreCase)
        };

        // The query reads DesktopIcons, which ReplaceItems clears, so it is materialized first.
        var sortedItems = sorted.ToList();
        ReplaceItems(DesktopIcons, sortedItems);
        // Saved slots are discarded. Icons are repacked column by column, so with 8 rows the icon
        // at index 10 goes to row 2, column 1, and Save then overwrites the stored slots.
        ArrangeDesktopIconsSequentially(DesktopIcons, GetDefaultDesktopRowsPerColumn());
        Save();
        Refreshed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Moves every shown item back to its default place. All group layouts, assignments and icon
    /// slots are cleared, and the current items are reapplied as if they were a fresh scan.
    /// </summary>
    public async Task RestoreDefaultPartitionsAsync()
    {
        // Materialized before ApplyItems rebuilds the collections this query reads.
        var itemsToRestore = GetSelectableItems()
            .Where(item => !string.IsNullOrWhiteSpace(item.FullPath))
            .ToList();

        App.Config.GroupLayouts.Clear();
        App.Config.DesktopGroupAssignments.Clear();
        App.Config.DesktopIconLayouts.Clear();
        // Cut marks are dropped, but the clipboard is left as it is.
        ClearCutState(clearClipboard: false);

        // Raising the version makes any scan still running discard its result, so it cannot
        // overwrite the restored layout.
        var version = ++refreshVersion;
        forceDefaultPartitionLayout = true;
        try
        {
            // With no assignments, grid membership and tabs are worked out from each item's type
            // alone, and grid icons get first-free slots in system-icon-then-name order.
            ApplyItems(itemsToRestore);
            Save();
        }
        finally
        {
            forceDefaultPartitionLayout = false;
            if (version == refreshVersion)
            {
                IsLoading = false;
                Refreshed?.Invoke(this, EventArgs.Empty);
            }
        }

        // Nothing in the method awaits real work; this only satisfies the async signature.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Single selection across the grid and the group. The clicked item becomes the anchor and
    /// every other item is cleared.
    /// </summary>
    public void SelectDesktopIcon(DesktopItem selectedItem)
    {
        foreach (var item in GetSelectableItems())
        {
            item.IsSelected = ReferenceEquals(item, selectedItem);
            item.IsFirstSelected = ReferenceEquals(item, selectedItem);
        }
    }

    /// <summary>
    /// Clears the selection everywhere, but only grid icons can be hit. An empty or zero-sized
    /// rectangle leaves nothing selected.
    /// </summary>
    public void SelectDesktopIconsInRectangle(Rect selectionBounds)
    {
        DesktopItem? firstSelectedItem = null;
        foreach (var item in GetSelectableItems())
        {
            item.IsSelected = false;
            item.IsFirstSelected = false;
        }

        if (selectionBounds.Width <= 0 || selectionBounds.Height <= 0)
        {
            return;
        }

        foreach (var item in DesktopIcons)
        {
            // The hit box is the item size, not the slot size, so a rectangle that covers only the
            // gap between icons selects nothing.
            var itemBounds = new Rect(item.DesktopLeft, item.DesktopTop, DesktopIconItemWidth, DesktopIconItemHeight);
            var selected = selectionBounds.IntersectsWith(itemBounds);
            item.IsSelected = selected;
            if (selected && firstSelectedItem is null)
            {
                // DesktopIcons is kept in column-then-row order, so the anchor is the hit icon
                // furthest up in the leftmost column.
                firstSelectedItem = item;
            }
        }

        SetFirstSelectedDesktopIcon(firstSelectedItem);
    }

    /// <summary>
    /// Works only on grid icons. A newly selected item becomes the anchor. Deselecting the last
    /// selected icon clears the anchor everywhere. In the other cases the current anchor marks are
    /// left as they are.
    /// </summary>
    public void ToggleDesktopIconSelection(DesktopItem item)
    {
        if (!DesktopIcons.Contains(item))
        {
            return;
        }

        item.IsSelected = !item.IsSelected;
        if (!item.IsSelected && DesktopIcons.Any(x => x.IsSelected))
        {
            return;
        }

        SetFirstSelectedDesktopIcon(item.IsSelected ? item : null);
    }

    /// <summary>
    /// Adds to the current selection instead of replacing it, and works for group items too.
    /// </summary>
    public void FocusDesktopIcon(DesktopItem item)
    {
        if (!GetSelectableItems().Contains(item))
        {
            return;
        }

        item.IsSelected = true;
        SetFirstSelectedDesktopIcon(item);
    }

    /// <summary>
    /// The range runs from the anchor (or else any selected icon, or else the item itself) to the
    /// clicked icon by list index, which follows column-major grid order. Icons already selected
    /// stay selected.
    /// </summary>
    public void SelectDesktopIconRange(DesktopItem item)
    {
        if (!DesktopIcons.Contains(item))
        {
            return;
        }

        var anchor = DesktopIcons.FirstOrDefault(x => x.IsFirstSelected) ??
                     DesktopIcons.FirstOrDefault(x => x.IsSelected) ??
                     item;
        SelectDesktopIconRange(anchor, item);
    }

    /// <summary>
    /// Returns -1 when no grid icon is selected.
    /// </summary>
    public int GetDesktopIconFocusIndex()
    {
        var focusedItem = DesktopIcons.FirstOrDefault(x => x.IsFirstSelected) ??
                          DesktopIcons.FirstOrDefault(x => x.IsSelected);
        return focusedItem is null ? -1 : DesktopIcons.IndexOf(focusedItem);
    }

    /// <summary>
    /// The index is clamped into range: with 12 icons, -1 becomes 0 and 20 becomes 11. Extending
    /// replaces the current grid selection with the range from the anchor.
    /// </summary>
    public void SelectDesktopIconAt(int index, bool extendSelection)
    {
        if (DesktopIcons.Count == 0)
        {
            return;
        }

        index = Math.Max(0, Math.Min(DesktopIcons.Count - 1, index));
        var target = DesktopIcons[index];
        if (!extendSelection)
        {
            SelectDesktopIcon(target);
            return;
        }

        var anchor = DesktopIcons.FirstOrDefault(x => x.IsFirstSelected) ??
                     DesktopIcons.FirstOrDefault(x => x.IsSelected) ??
                     target;
        SelectDesktopIconRange(anchor, target, clearExisting: true);
    }

    /// <summary>
    /// Keyboard navigation on the grid. With no focused icon it selects the icon furthest up in the
    /// leftmost column. Otherwise it targets the focused row and column shifted by the deltas.
    /// </summary>
    public void SelectDesktopIconNearCurrent(int rowDelta, int columnDelta, bool extendSelection)
    {
        if (DesktopIcons.Count == 0)
        {
            return;
        }

        var focusedItem = DesktopIcons.FirstOrDefault(x => x.IsFirstSelected) ??
                          DesktopIcons.FirstOrDefault(x => x.IsSelected);
        if (focusedItem is null)
        {
            SelectDesktopIcon(DesktopIcons.OrderBy(item => item.DesktopColumn).ThenBy(item => item.DesktopRow).First());
            return;
        }

        var targetRow = focusedItem.DesktopRow + rowDelta;
        var targetColumn = focusedItem.DesktopColumn + columnDelta;
        // The target is the icon nearest the wanted cell by grid distance. Ties go first to the
        // smaller column distance and then to the smaller row distance. Example: moving right from
        // row 3, column 2 into an empty cell (3,3), the icons at (2,3) and (3,4) are both 1 away,
        // and (2,3) wins because its column distance is 0. At the grid edge the focused icon
        // itself can be the nearest, so the selection stays put.
        var target = DesktopIcons
            .OrderBy(item => Math.Abs(item.DesktopColumn - targetColumn) + Math.Abs(item.DesktopRow - targetRow))
            .ThenBy(item => Math.Abs(item.DesktopColumn - targetColumn))
            .ThenBy(item => Math.Abs(item.DesktopRow - targetRow))
            .FirstOrDefault();
        if (target is null)
        {
            return;
        }

        if (!extendSelection)
        {
            SelectDesktopIcon(target);
            return;
        }

        var anchor = DesktopIcons.FirstOrDefault(x => x.IsFirstSelected) ??
                     DesktopIcons.FirstOrDefault(x => x.IsSelected) ??
                     focusedItem;
        // Extending selects every icon inside the grid rectangle spanned by the anchor and the
        // target, and clears the other grid icons.
        SelectDesktopIconRectangle(anchor, target);
    }

    /// <summary>
    /// Returns false when none of the paths match a movable item. Each moved item leaves the grid
    /// and all groups and gets an assignment to the target group. Its saved grid slot is dropped
    /// and its selection, rename and cut flags are reset.
    /// </summary>
    public bool MoveDesktopIconsToGroup(IEnumerable<string> paths, DesktopGroup targetGroup)
    {
        var movedItems = FindMovableItems(paths).ToList();
        if (movedItems.Count == 0)
        {
            return false;
        }

        // The tab the user has open. It is null when no tab is selected, and then each item's tab
        // is derived from its type.
        var targetDocumentCategoryKey = targetGroup.DocumentCategories.FirstOrDefault(category => category.IsSelected)?.Key;

        foreach (var item in movedItems)
        {
            // If the open tab is All, GetTargetCategoryKey derives the tab from the item, so items
            // dropped on All still land in a type tab.
            var targetCategoryKey = targetGroup.HasDocumentCategories
                ? GetTargetCategoryKey(item, targetDocumentCategoryKey)
                : null;
            DesktopIcons.Remove(item);
            RemoveFromGroups(item);
            UpsertGroupAssignment(item.FullPath, targetGroup.Key, targetCategoryKey);
            RemoveDesktopIconLayout(item.FullPath);
            AddToGroup(targetGroup, item, targetCategoryKey);
            item.IsSelected = false;
            item.IsFirstSelected = false;
            item.IsRenaming = false;
            item.IsCutPending = false;
        }

        Save();
        Refreshed?.Invoke(this, EventArgs.Empty);
        return true;
    }

    /// <summary>
    /// Without a drop slot, moved items are given first-free slots in the grid.
    /// </summary>
    public bool MoveDesktopIconsToDesktop(IEnumerable<string> paths)
    {
        return MoveDesktopIconsToDesktop(paths, null, GetDefaultDesktopRowsPerColumn());
    }

    public bool MoveDesktopIconsToDesktop(IEnumerable<string> paths, int targetRow, int targetColumn, int rowsPerColumn)
    {
        return MoveDesktopIconsToDesktop(paths, new DesktopGridSlot(targetRow, targetColumn), rowsPerColumn);
    }

    /// <summary>
    /// Shared by both public overloads. Items already on the grid keep their position in
    /// DesktopIcons. A drop slot places all moved items around that cell; otherwise the normal slot
    /// assignment runs.
    /// </summary>
    private bool MoveDesktopIconsToDesktop(IEnumerable<string> paths, DesktopGridSlot? targetSlot, int rowsPerColumn)
    {
        var movedItems = FindMovableItems(paths).ToList();
        if (movedItems.Count == 0)
        {
            return false;
        }

        // Recorded before anything moves, so CreateMovePattern can tell whether every item came
        // from the grid. FindMovableItems yields one item per path, so the keys cannot collide.
        var wasOnDesktop = movedItems.ToDictionary(item => item.FullPath, item => DesktopIcons.Contains(item), StringComparer.OrdinalIgnoreCase);
        foreach (var item in movedItems)
        {
            RemoveFromGroups(item);
            // Items the scanner puts on the grid by default need no assignment, so theirs is
            // removed. Any other item needs an explicit icon-area assignment, or the next scan
            // would return it to the group.
            if (DesktopScanner.IsDesktopIconItem(item))
            {
                RemoveGroupAssignment(item.FullPath);
            }
            else
            {
                UpsertGroupAssignment(item.FullPath, DesktopIconAreaKey, null);
            }
            InsertDesktopIcon(item);
            item.IsSelected = false;
            item.IsFirstSelected = false;
            item.IsRenaming = false;
            item.IsCutPending = false;
        }

        if (targetSlot is { } slot)
        {
            PlaceDesktopIcons(movedItems, slot.Row, slot.Column, rowsPerColumn, wasOnDesktop);
        }
        else
        {
            EnsureDesktopIconSlots(rowsPerColumn);
        }

        Save();
        Refreshed?.Invoke(this, EventArgs.Empty);
        return true;
    }

    /// <summary>
    /// Removes items from the view and from config, for example after the files were deleted. Paths
    /// that are blank or not shown are ignored. All cut marks are then cleared, but the clipboard
    /// is not touched.
    /// </summary>
    public void RemoveDesktopIconsFromView(IEnumerable<string> paths)
    {
        var pathSet = new HashSet<string>(paths.Where(path => !string.IsNullOrWhiteSpace(path)), StringComparer.OrdinalIgnoreCase);
        if (pathSet.Count == 0)
        {
            return;
        }

        var removedItems = GetSelectableItems()
            .Where(item => pathSet.Contains(item.FullPath))
            .ToList();
        if (removedItems.Count == 0)
        {
            return;
        }

        foreach (var item in removedItems)
        {
            DesktopIcons.Remove(item);
            RemoveFromGroups(item);
            RemoveGroupAssignment(item.FullPath);
            RemoveDesktopIconLayout(item.FullPath);
            item.IsSelected = false;
            item.IsFirstSelected = false;
            item.IsRenaming = false;
            item.IsCutPending = false;
        }

        ClearCutState(clearClipboard: false);
        Save();
        Refreshed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// async void, so callers continue at the first await. The old name and path are captured
    /// before anything changes so a failed rename can restore them.
    /// </summary>
    public async void EndDesktopIconRename(DesktopItem item, string? newName)
    {
        var oldName = item.Name;
        var oldPath = item.FullPath;
        item.IsRenaming = false;

        // Leaving the box empty or pressing cancel (null) only ends rename mode.
        if (!item.CanRename || newName is null || string.IsNullOrWhiteSpace(newName))
        {
            return;
        }

        var trimmedName = newName.Trim();
        // The comparison is case-sensitive, so a rename that only changes case still goes ahead.
        if (string.Equals(item.Name, trimmedName, StringComparison.CurrentCulture))
        {
            return;
        }

        // The expected name is shown at once while the real rename runs in the background.
        item.Name = GetOptimisticRenamedName(item, trimmedName);

        // Yielding lets the optimistic name render before the shell rename is queued.
        await Task.Yield();
        var rename = await Task.Run(() =>
        {
            var success = ShellOperations.Rename(oldPath, trimmedName, out var newPath);
            return new FileRenameResult(success, newPath);
        });
        if (rename.Success)
        {
            // Config entries still hold the old path, so they are rewritten before the item's own
            // path changes. Otherwise the item would lose its group and slot on the next scan.
            UpdateGroupAssignmentPath(oldPath, rename.Path);
            UpdateDesktopIconLayoutPath(oldPath, rename.Path);
            item.FullPath = rename.Path;
            // The shell display name is preferred. If it is null, the file name is used, without
            // its extension for shortcuts.
            item.Name = IconService.GetDisplayName(rename.Path) ?? GetFallbackRenamedName(rename.Path, item.IsShortcut);
            Save();
            return;
        }

        item.FullPath = oldPath;
        item.Name = oldName;
    }

    /// <summary>
    /// Renames the anchor if it can be renamed, or else the first selected item that can. If no
    /// selected item can be renamed, nothing happens.
    /// </summary>
    private void BeginRenameSelectedDesktopIcon()
    {
        var selectedItems = GetSelectedItems().ToArray();
        var firstSelected = selectedItems.FirstOrDefault(x => x.IsFirstSelected && x.CanRename) ??
                            selectedItems.FirstOrDefault(x => x.CanRename);
        if (firstSelected is not null)
        {
            SetFirstSelectedDesktopIcon(firstSelected);
            firstSelected.IsRenaming = true;
        }
    }

    /// <summary>
    /// Makes the item the only selected one and stops any other rename in progress. It then raises
    /// the event so the view can open and focus the name editor, with the whole name selected if
    /// selectAllText is set.
    /// </summary>
    private void BeginRenameDesktopItem(string path, bool selectAllText)
    {
        var selectableItems = GetSelectableItems().ToList();
        var item = selectableItems.FirstOrDefault(x => string.Equals(x.FullPath, path, StringComparison.OrdinalIgnoreCase));
        if (item is null || !item.CanRename)
        {
            return;
        }

        foreach (var selectableItem in selectableItems)
        {
            selectableItem.IsSelected = ReferenceEquals(selectableItem, item);
            selectableItem.IsFirstSelected = ReferenceEquals(selectableItem, item);
            selectableItem.IsRenaming = false;
        }

        item.SelectAllNameOnRename = selectAllText;
        item.IsRenaming = true;
        DesktopItemRenameRequested?.Invoke(this, new DesktopItemRenameRequestedEventArgs(item));
    }

    private void OpenSelectedDesktopIcons()
    {
        // Snapshotted before opening, because the selection query is lazy.
        foreach (var item in SelectedDesktopIcons.ToArray())
        {
            ShellOperations.Open(item.FullPath);
        }
    }

    private void ShowSelectedDesktopIconProperties()
    {
        // SelectedDesktopIcons lists the anchor first, so properties are shown for the anchor.
        var selectedItem = SelectedDesktopIcons.FirstOrDefault();
        if (selectedItem is not null)
        {
            ShellOperations.ShowProperties(selectedItem.FullPath);
        }
    }

    /// <summary>
    /// Selects grid icons only; group items keep their current state. The first icon in grid order
    /// becomes the anchor.
    /// </summary>
    private void SelectAllDesktopIcons()
    {
        foreach (var item in DesktopIcons)
        {
            item.IsSelected = true;
            item.IsFirstSelected = false;
        }

        if (DesktopIcons.Count > 0)
        {
            DesktopIcons[0].IsFirstSelected = true;
        }
    }

    /// <summary>
    /// A pending cut inside this view wins over the clipboard. With a target group, the cut items
    /// move into it. Without one, cut items that came from a group move to the grid; if all of them
    /// were already on the grid, the cut is only cancelled. Every cut path ends by clearing the
    /// clipboard.
    /// </summary>
    public void PasteDesktopIconsToGroup(DesktopGroup? targetGroup)
    {
        if (cutDesktopIconPaths.Count > 0)
        {
            var cutPaths = cutDesktopIconPaths.ToArray();
            if (targetGroup is not null)
            {
                MoveDesktopIconsToGroup(cutPaths, targetGroup);
                ClearCutState(clearClipboard: true);
                return;
            }

            if (hasCutDesktopIconsFromGroup)
            {
                MoveDesktopIconsToDesktop(cutPaths);
                ClearCutState(clearClipboard: true);
                return;
            }

            ClearCutState(clearClipboard: true);
            return;
        }

        // With nothing cut: a paste with no group is a normal desktop paste, and otherwise the
        // pasted items are assigned to the target group.
        if (targetGroup is null)
        {
            PasteDesktopIcons();
            return;
        }

        // Files always land in the desktop directory; belonging to a group is only an assignment
        // in config.
        var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        var paths = ShellOperations.PasteFromClipboard(desktopPath);
        AddPastedDesktopItems(paths, targetGroup);
    }

    private void CopySelectedDesktopIcons()
    {
        // Copying cancels pending cut marks. The clipboard is left alone here because
        // CopyToClipboard replaces its contents next.
        ClearCutState(clearClipboard: false);
        ShellOperations.CopyToClipboard(SelectedDesktopIcons.Where(x => x.CanCopy).Select(x => x.FullPath), cut: false);
    }

    /// <summary>
    /// Only items that can be moved and have a path can be cut. If none qualify, the method returns
    /// and any earlier cut state stays.
    /// </summary>
    private void CutSelectedDesktopIcons()
    {
        var paths = SelectedDesktopIcons
            .Where(x => x.CanMove)
            .Select(x => x.FullPath)
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .ToArray();
        if (paths.Length == 0)
        {
            return;
        }

        ClearCutState(clearClipboard: false);
        var selectableItems = GetSelectableItems().ToList();
        // True if any cut item is found outside DesktopIcons, that is, only in the group.
        hasCutDesktopIconsFromGroup = selectableItems
            .Where(item => paths.Contains(item.FullPath, StringComparer.OrdinalIgnoreCase))
            .Any(item => !DesktopIcons.Contains(item));
        foreach (var item in selectableItems)
        {
            if (!paths.Contains(item.FullPath, StringComparer.OrdinalIgnoreCase))
            {
                continue;
            }

            item.IsCutPending = true;
            cutDesktopIconPaths.Add(item.FullPath);
        }

        ShellOperations.CopyToClipboard(paths, cut: true);
    }

    /// <summary>
    /// Items are removed from the view only when the shell reports that the recycle-bin delete
    /// succeeded.
    /// </summary>
    private void DeleteSelectedDesktopIcons()
    {
        var paths = SelectedDesktopIcons
            .Where(x => x.CanDelete)
            .Select(x => x.FullPath)
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .ToArray();
        if (ShellOperations.Delete(paths, useRecycleBin: true))
        {
            RemoveDesktopIconsFromView(paths);
        }
    }

    /// <summary>
    /// Same as the recycle-bin delete, but asks the shell to delete permanently.
    /// </summary>
    private void ShiftDeleteSelectedDesktopIcons()
    {
        var paths = SelectedDesktopIcons
            .Where(x => x.CanDelete)
            .Select(x => x.FullPath)
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .ToArray();
        if (ShellOperations.Delete(paths, useRecycleBin: false))
        {
            RemoveDesktopIconsFromView(paths);
        }
    }

    /// <summary>
    /// A pending cut inside this view is resolved without touching files: items that came from a
    /// group move back to the grid, and the cut then ends. Otherwise the clipboard is pasted into
    /// the desktop directory and the new entries are shown.
    /// </summary>
    private void PasteDesktopIcons()
    {
        if (cutDesktopIconPaths.Count > 0)
        {
            if (hasCutDesktopIconsFromGroup)
            {
                MoveDesktopIconsToDesktop(cutDesktopIconPaths.ToArray());
            }

            ClearCutState(clearClipboard: true);
            return;
        }

        ClearCutState(clearClipboard: false);
        var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        var paths = ShellOperations.PasteFromClipboard(desktopPath);
        AddPastedDesktopItems(paths);
    }

    /// <summary>
    /// Snapshot of the user and common desktop entries, taken before a shell action so the entry
    /// that action creates can be found afterwards.
    /// </summary>
    public static HashSet<string> CaptureDesktopFileSystemPaths()
    {
        return new HashSet<string>(EnumerateDesktopFileSystemPaths(), StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Of the entries not in the snapshot, returns the one created most recently (UTC), or null
    /// when nothing new exists.
    /// </summary>
    public static string? FindNewestNewDesktopItemPath(IEnumerable<string> previousPaths)
    {
        var previousPathSet = new HashSet<string>(
            previousPaths.Where(path => !string.IsNullOrWhiteSpace(path)),
            StringComparer.OrdinalIgnoreCase);
        return EnumerateDesktopFileSystemPaths()
            .Where(path => !previousPathSet.Contains(path))
            .OrderByDescending(GetCreationTime)
            .FirstOrDefault();
    }

    /// <summary>
    /// The icon-area assignment is saved first, so a rescan keeps the new item on the grid. The
    /// item is then added and selected. Yielding lets the view create the item's visual before
    /// rename mode starts.
    /// </summary>
    public async Task AddDesktopItemAndBeginRenameAsync(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        AssignToDesktopIconArea(path);
        AddDesktopItemToIconArea(path);
        await Task.Yield();
        BeginRenameDesktopItem(path, selectAllText: true);
    }

    /// <summary>
    /// Does no rescan; it hands the path straight to the add-and-rename flow.
    /// </summary>
    public Task RefreshAndBeginRenameDesktopItemAsync(string path)
    {
        return AddDesktopItemAndBeginRenameAsync(path);
    }

    /// <summary>
    /// If no new entry appears in time, it optionally falls back to a quiet rescan without a
    /// loading overlay.
    /// </summary>
    public async Task RefreshAndBeginRenameNewDesktopItemAsync(IEnumerable<string> previousPaths, bool refreshIfNoNew)
    {
        var newPath = await WaitForNewDesktopItemPathAsync(previousPaths);
        if (!string.IsNullOrEmpty(newPath))
        {
            await AddDesktopItemAndBeginRenameAsync(newPath!);
            return;
        }

        if (refreshIfNoNew)
        {
            await RefreshAsync(showLoading: false);
        }
    }

    /// <summary>
    /// Polls up to 15 times, 50 ms apart, so about 750 ms in all, because a new file may appear on
    /// disk after the shell call has returned. Returns null if nothing new shows up.
    /// </summary>
    public async Task<string?> WaitForNewDesktopItemPathAsync(IEnumerable<string> previousPaths)
    {
        var previousPathSet = new HashSet<string>(
            previousPaths.Where(path => !string.IsNullOrWhiteSpace(path)),
            StringComparer.OrdinalIgnoreCase);
        string? newPath = null;
        for (var attempt = 0; attempt < 15; attempt++)
        {
            newPath = FindNewestNewDesktopItemPath(previousPathSet);
            if (!string.IsNullOrWhiteSpace(newPath))
            {
                break;
            }

            await Task.Delay(50);
        }

        return newPath;
    }

    /// <summary>
    /// async void command handler. A null path means the folder was not created, and nothing is
    /// added.
    /// </summary>
    private async void NewDesktopFolder()
    {
        var path = ShellOperations.CreateNewFolder(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
        if (path is not null)
        {
            await AddDesktopItemAndBeginRenameAsync(path);
        }
    }

    /// <summary>
    /// Clears selection and rename mode everywhere, cancels the cut and clears the clipboard's cut
    /// files.
    /// </summary>
    private void CancelDesktopIconSelection()
    {
        foreach (var item in GetSelectableItems())
        {
            item.IsSelected = false;
            item.IsFirstSelected = false;
            item.IsRenaming = false;
        }

        ClearCutState();
    }

    /// <summary>
    /// An item goes on the grid if it is assigned to the icon area. It also goes there if the
    /// scanner classes it as a desktop icon item and it is either a system icon or has no
    /// assignment. Example: an unassigned item of that kind goes on the grid, but the same item
    /// assigned to AllGroup goes to the group. Grid icons are ordered system icons first, then by
    /// name.
    /// </summary>
    private void ApplyItems(IReadOnlyList<DesktopItem> items)
    {
        var groupAssignments = GetGroupAssignments();
        var desktopIcons = items
            .Where(item => IsAssignedTo(item, groupAssignments, DesktopIconAreaKey) ||
                           DesktopScanner.IsDesktopIconItem(item) && (item.IsSystemIcon || !groupAssignments.ContainsKey(item.FullPath)))
            .OrderBy(item => item.IsSystemIcon ? 0 : 1)
            .ThenBy(item => item.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        ReplaceItems(DesktopIcons, desktopIcons);
        // Icons are slotted in that order, so icons with no saved slot fill the free cells in the
        // same order.
        EnsureDesktopIconSlots(GetDefaultDesktopRowsPerColumn());

        var layouts = forceDefaultPartitionLayout
            ? new Dictionary<string, GroupLayout>(StringComparer.OrdinalIgnoreCase)
            : App.Config.GroupLayouts.ToDictionary(p => p.Key, StringComparer.OrdinalIgnoreCase);
        // The group is rebuilt from scratch on every apply, so its tab contents always match the
        // latest items.
        Groups.Clear();

        // Items the scanner does not class as desktop icon items and that have no assignment, plus
        // non-system items assigned to any group other than the icon area. The union is reduced to
        // one item per path.
        var fileItems = items.Where(item => !DesktopScanner.IsDesktopIconItem(item) && !groupAssignments.ContainsKey(item.FullPath)).ToList();
        var assignedFiles = items
            .Where(item => !item.IsSystemIcon && groupAssignments.ContainsKey(item.FullPath) && !IsAssignedTo(item, groupAssignments, DesktopIconAreaKey))
            .ToList();

        var unifiedGroup = CreateUnifiedGroup(
            fileItems.Concat(assignedFiles).GroupBy(item => item.FullPath, StringComparer.OrdinalIgnoreCase).Select(group => group.First()),
            groupAssignments);
        // Saved position and size, or else a legacy layout, or else the default placement.
        ApplyLayout(unifiedGroup, GetUnifiedGroupLayout(layouts));
        Groups.Add(unifiedGroup);

        // The items are new objects after a rescan, so cut marks are set again by path.
        ApplyCutState();
    }

    /// <summary>
    /// Creates five tabs in a fixed order: All, Folders, Documents, Images, Other. Every item goes
    /// into All and into one type tab. A key with no matching tab falls back to the last tab,
    /// Other. All is selected at the end.
    /// </summary>
    private static DesktopGroup CreateUnifiedGroup(IEnumerable<DesktopItem> sourceItems, IReadOnlyDictionary<string, DesktopGroupAssignment> assignments)
    {
        var group = new DesktopGroup
        {
            Key = UnifiedGroupKey,
            Title = DesktopScanner.GetGroupTitle(UnifiedGroupKey)
        };

        foreach (var key in new[] { AllCategoryKey, FoldersCategoryKey, DocumentsCategoryKey, ImagesCategoryKey, OtherCategoryKey })
        {
            group.DocumentCategories.Add(new DesktopDocumentCategory
            {
                Key = key,
                Title = DesktopScanner.GetDocumentCategoryTitle(key),
                Owner = group
            });
        }

        // Raised once after all tabs are added, instead of once per tab.
        group.RaiseDocumentCategoriesChanged();

        foreach (var item in sourceItems)
        {
            var allCategory = group.DocumentCategories.FirstOrDefault(x => x.Key == AllCategoryKey);
            allCategory?.Items.Add(item);

            // A saved tab is used if present; a saved All, or no assignment, means the tab is
            // derived from the item's type.
            var categoryKey = assignments.TryGetValue(item.FullPath, out var assignment)
                ? GetTargetCategoryKey(item, assignment.CategoryKey)
                : GetTargetCategoryKey(item, null);
            var targetCategory = group.DocumentCategories.FirstOrDefault(x => x.Key == categoryKey) ??
                                 group.DocumentCategories.Last();
            // Keeps an item from appearing twice in All if its key resolves to All.
            if (!ReferenceEquals(targetCategory, allCategory))
            {
                targetCategory.Items.Add(item);
            }
        }

        group.SelectDocumentCategory(group.DocumentCategories.First());
        return group;
    }

    /// <summary>
    /// Selects the tab through its owning group, then raises Refreshed so the view redraws.
    /// </summary>
    private void SelectDocumentCategory(DesktopDocumentCategory category)
    {
        category?.Owner?.SelectDocumentCategory(category);
        Refreshed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Keeps only assignments that have a path and one of the four accepted group keys. If a path
    /// appears more than once, the last entry in the config list wins.
    /// </summary>
    private Dictionary<string, DesktopGroupAssignment> GetGroupAssignments()
    {
        var validGroups = new HashSet<string>([UnifiedGroupKey, LegacyFoldersGroupKey, LegacyDocumentGroupKey, DesktopIconAreaKey], StringComparer.OrdinalIgnoreCase);
        return App.Config.DesktopGroupAssignments
            .Where(assignment => !string.IsNullOrWhiteSpace(assignment.Path) && validGroups.Contains(assignment.GroupKey))
            .GroupBy(assignment => assignment.Path, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.Last(), StringComparer.OrdinalIgnoreCase);
    }

    private static bool IsAssignedTo(DesktopItem item, IReadOnlyDictionary<string, DesktopGroupAssignment> assignments, string groupKey)
    {
        return assignments.TryGetValue(item.FullPath, out var assignment) &&
               string.Equals(assignment.GroupKey, groupKey, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Lazy query, which callers materialize before they change the collections. It searches the
    /// grid and each group's visible Items, not the tab lists. System icons are never movable, and
    /// each path yields one item.
    /// </summary>
    private IEnumerable<DesktopItem> FindMovableItems(IEnumerable<string> paths)
    {
        var pathSet = new HashSet<string>(
            paths.Where(path => !string.IsNullOrWhiteSpace(path)),
            StringComparer.OrdinalIgnoreCase);
        if (pathSet.Count == 0)
        {
            return [];
        }

        return DesktopIcons
            .Concat(Groups.SelectMany(group => group.Items))
            .Where(item => !item.IsSystemIcon && pathSet.Contains(item.FullPath))
            .GroupBy(item => item.FullPath, StringComparer.OrdinalIgnoreCase)
            .Select(group => group.First());
    }

    /// <summary>
    /// Appends at the end; the slot logic that follows decides where the icon is placed.
    /// </summary>
    private void InsertDesktopIcon(DesktopItem item)
    {
        if (DesktopIcons.Contains(item))
        {
            return;
        }

        DesktopIcons.Add(item);
    }

    /// <summary>
    /// Does nothing if the path no longer exists on disk. An item already shown is reused, and
    /// otherwise a new one is created. It is moved to the grid, where a new item with no saved slot
    /// takes the first free cell, and it becomes the only selected item and the anchor.
    /// </summary>
    private void AddDesktopItemToIconArea(string path)
    {
        if (!File.Exists(path) && !Directory.Exists(path))
        {
            return;
        }

        var item = GetSelectableItems().FirstOrDefault(item => string.Equals(item.FullPath, path, StringComparison.OrdinalIgnoreCase)) ??
                   DesktopScanner.CreateItem(path);
        foreach (var existingItem in GetSelectableItems())
        {
            existingItem.IsSelected = false;
            existingItem.IsFirstSelected = false;
            existingItem.IsRenaming = false;
        }

        RemoveFromGroups(item);
        InsertDesktopIcon(item);
        EnsureDesktopIconSlots(GetDefaultDesktopRowsPerColumn());
        item.IsSelected = true;
        item.IsFirstSelected = true;
        item.IsRenaming = false;

        Refreshed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Keeps paths that exist on disk and are not already shown. If none remain, the current
    /// selection is left unchanged. Otherwise the new items become the selection, with the first
    /// one as the anchor.
    /// </summary>
    private void AddPastedDesktopItems(IEnumerable<string> paths, DesktopGroup? targetGroup = null)
    {
        var items = paths
            .Where(path => File.Exists(path) || Directory.Exists(path))
            .Where(path => !GetSelectableItems().Any(existing => string.Equals(existing.FullPath, path, StringComparison.OrdinalIgnoreCase)))
            .Select(DesktopScanner.CreateItem)
            .ToList();
        if (items.Count == 0)
        {
            return;
        }

        foreach (var item in GetSelectableItems())
        {
            item.IsSelected = false;
            item.IsFirstSelected = false;
            item.IsRenaming = false;
        }

        var firstItem = true;
        foreach (var item in items)
        {
            AddPastedDesktopItem(item, targetGroup);
            item.IsSelected = true;
            item.IsFirstSelected = firstItem;
            firstItem = false;
        }

        Refreshed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// With a target group, each item is assigned, added and saved one at a time. Without one,
    /// items the scanner puts on the grid go to the grid. Other items join the unified group
    /// without an assignment, which matches where ApplyItems puts unassigned items. The grid is the
    /// fallback when no group exists.
    /// </summary>
    private void AddPastedDesktopItem(DesktopItem item, DesktopGroup? targetGroup = null)
    {
        if (targetGroup is not null)
        {
            var categoryKey = targetGroup.DocumentCategories.FirstOrDefault(category => category.IsSelected)?.Key;
            var normalizedCategoryKey = targetGroup.HasDocumentCategories
                ? GetTargetCategoryKey(item, categoryKey)
                : null;
            UpsertGroupAssignment(item.FullPath, targetGroup.Key, normalizedCategoryKey);
            AddToGroup(targetGroup, item, normalizedCategoryKey);
            Save();
            return;
        }

        if (DesktopScanner.IsDesktopIconItem(item))
        {
            InsertDesktopIcon(item);
            EnsureDesktopIconSlots(GetDefaultDesktopRowsPerColumn());
            return;
        }

        var unifiedGroup = Groups.FirstOrDefault(x => string.Equals(x.Key, UnifiedGroupKey, StringComparison.OrdinalIgnoreCase));
        if (unifiedGroup is null)
        {
            InsertDesktopIcon(item);
            EnsureDesktopIconSlots(GetDefaultDesktopRowsPerColumn());
            return;
        }

        var unifiedCategoryKey = unifiedGroup.HasDocumentCategories ? GetTargetCategoryKey(item, null) : null;
        AddToGroup(unifiedGroup, item, unifiedCategoryKey);
    }

    /// <summary>
    /// Takes the item out of every group list and every tab list; removing an item that is not
    /// there does nothing.
    /// </summary>
    private void RemoveFromGroups(DesktopItem item)
    {
        foreach (var group in Groups)
        {
            group.Items.Remove(item);
            foreach (var category in group.DocumentCategories)
            {
                category.Items.Remove(item);
            }
        }
    }

    /// <summary>
    /// By default the clipboard's cut files are also cleared. The marks and flags are reset only
    /// when something was cut.
    /// </summary>
    private void ClearCutState(bool clearClipboard = true)
    {
        if (cutDesktopIconPaths.Count > 0)
        {
            foreach (var item in GetSelectableItems())
            {
                item.IsCutPending = false;
            }

            cutDesktopIconPaths.Clear();
            hasCutDesktopIconsFromGroup = false;
        }

        if (clearClipboard)
        {
            ShellOperations.ClearCutFilesOnClipboard();
        }
    }

    /// <summary>
    /// Sets each shown item's mark from the path set, so items that were not cut are unmarked.
    /// </summary>
    private void ApplyCutState()
    {
        if (cutDesktopIconPaths.Count == 0)
        {
            return;
        }

        foreach (var item in GetSelectableItems())
        {
            item.IsCutPending = cutDesktopIconPaths.Contains(item.FullPath);
        }
    }

    /// <summary>
    /// In a group with tabs, the item goes into All and into its resolved tab, falling back to
    /// Other and then to the first tab. It joins the group's visible Items only when the open tab
    /// is All or that tab. Example: with Images open, an item that resolves to Documents is added
    /// to the All and Documents lists but stays hidden until the user switches tabs. No list gets a
    /// duplicate.
    /// </summary>
    private static void AddToGroup(DesktopGroup group, DesktopItem item, string? categoryKey)
    {
        if (group.HasDocumentCategories)
        {
            var allCategory = group.DocumentCategories.FirstOrDefault(x => x.Key == AllCategoryKey);
            if (allCategory is not null && !allCategory.Items.Contains(item))
            {
                allCategory.Items.Add(item);
            }

            var normalizedCategoryKey = GetTargetCategoryKey(item, categoryKey);
            var category = group.DocumentCategories.FirstOrDefault(x => string.Equals(x.Key, normalizedCategoryKey, StringComparison.OrdinalIgnoreCase)) ??
                           group.DocumentCategories.FirstOrDefault(x => x.Key == OtherCategoryKey) ??
                           group.DocumentCategories.FirstOrDefault();

            if (category is not null && !ReferenceEquals(category, allCategory) && !category.Items.Contains(item))
            {
                category.Items.Add(item);
            }

            var selectedCategory = group.DocumentCategories.FirstOrDefault(x => x.IsSelected);
            if (ReferenceEquals(selectedCategory, allCategory) || ReferenceEquals(selectedCategory, category))
            {
                if (!group.Items.Contains(item))
                {
                    group.Items.Add(item);
                }
            }

            return;
        }

        if (!group.Items.Contains(item))
        {
            group.Items.Add(item);
        }
    }

    /// <summary>
    /// A blank or All request means the tab is taken from the item's type via the scanner. Any
    /// other request is used as given. Both are normalized: "images" becomes "Images" and "Music"
    /// becomes "Other".
    /// </summary>
    private static string GetTargetCategoryKey(DesktopItem item, string? requestedCategoryKey)
    {
        if (string.IsNullOrWhiteSpace(requestedCategoryKey) || string.Equals(requestedCategoryKey, AllCategoryKey, StringComparison.OrdinalIgnoreCase))
        {
            return NormalizeCategoryKey(DesktopScanner.GetDocumentCategoryKey(item));
        }

        return NormalizeCategoryKey(requestedCategoryKey!);
    }

    /// <summary>
    /// Maps keys case-insensitively to their exact spelling; any unknown key becomes Other. All is
    /// returned as All, so callers that add to a type tab must guard against it.
    /// </summary>
    private static string NormalizeCategoryKey(string categoryKey)
    {
        if (string.Equals(categoryKey, AllCategoryKey, StringComparison.OrdinalIgnoreCase))
        {
            return AllCategoryKey;
        }

        if (string.Equals(categoryKey, DocumentsCategoryKey, StringComparison.OrdinalIgnoreCase))
        {
            return DocumentsCategoryKey;
        }

        if (string.Equals(categoryKey, FoldersCategoryKey, StringComparison.OrdinalIgnoreCase))
        {
            return FoldersCategoryKey;
        }

        if (string.Equals(categoryKey, ImagesCategoryKey, StringComparison.OrdinalIgnoreCase))
        {
            return ImagesCategoryKey;
        }

        return OtherCategoryKey;
    }

    /// <summary>
    /// Removes every entry for the path, walking backwards so RemoveAt does not skip entries, then
    /// adds one fresh entry. Nothing is saved here.
    /// </summary>
    private static void UpsertGroupAssignment(string path, string groupKey, string? categoryKey)
    {
        for (var i = App.Config.DesktopGroupAssignments.Count - 1; i >= 0; i--)
        {
            var assignment = App.Config.DesktopGroupAssignments[i];
            if (string.Equals(assignment.Path, path, StringComparison.OrdinalIgnoreCase))
            {
                App.Config.DesktopGroupAssignments.RemoveAt(i);
            }
        }

        App.Config.DesktopGroupAssignments.Add(new DesktopGroupAssignment
        {
            Path = path,
            GroupKey = groupKey,
            CategoryKey = categoryKey
        });
    }

    /// <summary>
    /// Blank paths are ignored. Unlike the other assignment helpers, this one saves at once, so the
    /// assignment survives a scan that runs before the caller saves.
    /// </summary>
    private void AssignToDesktopIconArea(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        UpsertGroupAssignment(path, DesktopIconAreaKey, null);
        Save();
    }

    /// <summary>
    /// Rewrites matching entries in place. Nothing happens when either path is blank or the two
    /// differ only in case, because lookups already ignore case.
    /// </summary>
    private static void UpdateGroupAssignmentPath(string oldPath, string newPath)
    {
        if (string.IsNullOrWhiteSpace(oldPath) || string.IsNullOrWhiteSpace(newPath) ||
            string.Equals(oldPath, newPath, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        foreach (var assignment in App.Config.DesktopGroupAssignments)
        {
            if (string.Equals(assignment.Path, oldPath, StringComparison.OrdinalIgnoreCase))
            {
                assignment.Path = newPath;
            }
        }
    }

    /// <summary>
    /// Same rules as UpdateGroupAssignmentPath, applied to the saved grid slots.
    /// </summary>
    private static void UpdateDesktopIconLayoutPath(string oldPath, string newPath)
    {
        if (string.IsNullOrWhiteSpace(oldPath) || string.IsNullOrWhiteSpace(newPath) ||
            string.Equals(oldPath, newPath, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        foreach (var layout in App.Config.DesktopIconLayouts)
        {
            if (string.Equals(layout.Path, oldPath, StringComparison.OrdinalIgnoreCase))
            {
                layout.Path = newPath;
            }
        }
    }

    private static void RemoveGroupAssignment(string path)
    {
        for (var i = App.Config.DesktopGroupAssignments.Count - 1; i >= 0; i--)
        {
            if (string.Equals(App.Config.DesktopGroupAssignments[i].Path, path, StringComparison.OrdinalIgnoreCase))
            {
                App.Config.DesktopGroupAssignments.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Flips the stored flag and applies it. The flag reaches disk only on the next Save.
    /// </summary>
    private static void ToggleNativeIcons()
    {
        App.Config.HideNativeDesktopIcons = !App.Config.HideNativeDesktopIcons;
        DesktopWindowService.SetNativeDesktopIconsVisible(!App.Config.HideNativeDesktopIcons);
    }

    private static GroupLayout GetLayout(Dictionary<string, GroupLayout> layouts, string key, GroupLayout fallback)
    {
        return layouts.TryGetValue(key, out var layout) ? layout : fallback;
    }

    /// <summary>
    /// Tries AllGroup first, then the Folders, DocumentGroup and Documents layouts. The default
    /// layout is built on every call, even when a saved layout is found.
    /// </summary>
    private GroupLayout GetUnifiedGroupLayout(Dictionary<string, GroupLayout> layouts)
    {
        return GetLayout(layouts, UnifiedGroupKey, GetLayout(layouts, LegacyFoldersGroupKey, GetLayout(layouts, LegacyDocumentGroupKey, GetLayout(layouts, LegacyDocumentsGroupKey, CreateDefaultLayout(0)))));
    }

    private static void ApplyLayout(DesktopGroup group, GroupLayout layout)
    {
        group.Left = layout.Left;
        group.Top = layout.Top;
        group.Width = layout.Width;
        group.Height = layout.Height;
        group.IsCollapsed = layout.IsCollapsed;
        group.IsListLayout = layout.IsListLayout;
        group.IsPinned = layout.IsPinned;
    }

    /// <summary>
    /// Groups are 305 px wide, sit 5 px from the right edge and move 321 px further left per index.
    /// The height is 75% of the visible area, at least 120 px. Example: 1920x1080 at index 0 gives
    /// Left = 1920 - 5 - 305 = 1610 and a height of 810. Left never drops below 5.
    /// </summary>
    private GroupLayout CreateDefaultLayout(int index)
    {
        var groupHeight = Math.Max(120, visibleAreaHeight * 0.75);
        var left = Math.Max(5, visibleAreaWidth - 5 - 305 - index * 321);
        return new GroupLayout
        {
            Left = left,
            Top = 5,
            Width = 305,
            Height = groupHeight
        };
    }

    /// <summary>
    /// Replaces the whole saved list with the current slots of the grid icons, so items now in a
    /// group lose their saved slots.
    /// </summary>
    private void SaveDesktopIconLayouts()
    {
        App.Config.DesktopIconLayouts.Clear();
        foreach (var item in DesktopIcons.Where(item => !string.IsNullOrWhiteSpace(item.FullPath)))
        {
            App.Config.DesktopIconLayouts.Add(new DesktopIconLayout
            {
                Path = item.FullPath,
                Row = item.DesktopRow,
                Column = item.DesktopColumn
            });
        }
    }

    /// <summary>
    /// Each grid icon keeps its saved slot, with the row clamped to rowsPerColumn - 1 and the
    /// column kept at 0 or more. Icons with no saved slot take the first free cell. When two icons
    /// claim the same cell, the one earlier in the list keeps it and the other takes the first free
    /// cell. Example: with 8 rows, a saved row of 10 becomes row 7.
    /// </summary>
    private void EnsureDesktopIconSlots(int rowsPerColumn)
    {
        rowsPerColumn = Math.Max(1, rowsPerColumn);
        // If a path has more than one saved slot, the last entry wins.
        var savedSlots = App.Config.DesktopIconLayouts
            .Where(layout => !string.IsNullOrWhiteSpace(layout.Path))
            .GroupBy(layout => layout.Path, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.Last(), StringComparer.OrdinalIgnoreCase);
        var occupied = new Dictionary<DesktopGridSlot, DesktopItem>();
        foreach (var item in DesktopIcons)
        {
            DesktopGridSlot slot;
            if (savedSlots.TryGetValue(item.FullPath, out var savedSlot))
            {
                slot = new DesktopGridSlot(Math.Max(0, Math.Min(rowsPerColumn - 1, savedSlot.Row)), Math.Max(0, savedSlot.Column));
            }
            else
            {
                slot = FindFirstFreeSlot(occupied, rowsPerColumn);
            }

            if (occupied.ContainsKey(slot))
            {
                slot = FindFirstFreeSlot(occupied, rowsPerColumn);
            }

            ApplyDesktopIconSlot(item, slot);
            occupied[slot] = item;
        }

        OrderDesktopIconsByLayout();
        UpdateDesktopIconPositions();
    }

    private void ArrangeDesktopIconsSequentially(IEnumerable<DesktopItem> items, int rowsPerColumn)
    {
        rowsPerColumn = Math.Max(1, rowsPerColumn);
        var index = 0;
        foreach (var item in items)
        {
            ApplyDesktopIconSlot(item, new DesktopGridSlot(index % rowsPerColumn, index / rowsPerColumn));
            index++;
        }

        UpdateDesktopIconPositions();
    }

    /// <summary>
    /// Drops items near a target cell. The row is clamped into the grid and the column to 0 or
    /// more. The moving items are left out of the occupied map, so they may land on their own
    /// former cells. The shape is built first, then a base cell where the whole shape fits.
    /// </summary>
    private void PlaceDesktopIcons(IReadOnlyList<DesktopItem> items, int targetRow, int targetColumn, int rowsPerColumn, IReadOnlyDictionary<string, bool> wasOnDesktop)
    {
        if (items.Count == 0)
        {
            return;
        }

        rowsPerColumn = Math.Max(1, rowsPerColumn);
        targetRow = Math.Max(0, Math.Min(rowsPerColumn - 1, targetRow));
        targetColumn = Math.Max(0, targetColumn);

        var movingItems = new HashSet<DesktopItem>(items);
        var occupied = DesktopIcons
            .Where(item => !movingItems.Contains(item))
            .GroupBy(item => new DesktopGridSlot(item.DesktopRow, item.DesktopColumn))
            .ToDictionary(group => group.Key, group => group.First());
        var pattern = CreateMovePattern(items, rowsPerColumn, wasOnDesktop);
        var targetSlot = FindNearestAvailablePatternSlot(new DesktopGridSlot(targetRow, targetColumn), pattern, occupied, rowsPerColumn);

        foreach (var entry in pattern)
        {
            ApplyDesktopIconSlot(entry.Item, new DesktopGridSlot(targetSlot.Row + entry.RowOffset, targetSlot.Column + entry.ColumnOffset));
        }

        OrderDesktopIconsByLayout();
        UpdateDesktopIconPositions();
    }

    /// <summary>
    /// Keeps the items' relative shape when there is more than one item, all of them came from the
    /// grid, no two share a cell and the shape fits within the row count. Example: icons at (2,5),
    /// (3,5) and (2,6) give offsets (0,0), (1,0) and (0,1). Otherwise the items are packed column
    /// by column; with 8 rows, index 9 gets offset (1,1).
    /// </summary>
    private static List<DesktopMovePatternEntry> CreateMovePattern(IReadOnlyList<DesktopItem> items, int rowsPerColumn, IReadOnlyDictionary<string, bool> wasOnDesktop)
    {
        if (items.Count > 1 && items.All(item => wasOnDesktop.TryGetValue(item.FullPath, out var wasVisible) && wasVisible))
        {
            var minRow = items.Min(item => item.DesktopRow);
            var minColumn = items.Min(item => item.DesktopColumn);
            var pattern = items
                .Select(item => new DesktopMovePatternEntry(item, item.DesktopRow - minRow, item.DesktopColumn - minColumn))
                .ToList();
            // Icons with the same saved cell would overlap, so such a shape is rejected.
            var distinctSlots = pattern.Select(entry => new DesktopGridSlot(entry.RowOffset, entry.ColumnOffset)).Distinct().Count();
            if (distinctSlots == pattern.Count && pattern.Max(entry => entry.RowOffset) < rowsPerColumn)
            {
                return pattern;
            }
        }

        rowsPerColumn = Math.Max(1, rowsPerColumn);
        return items
            .Select((item, index) => new DesktopMovePatternEntry(item, index % rowsPerColumn, index / rowsPerColumn))
            .ToList();
    }

    /// <summary>
    /// Searches rings of growing grid distance around the target for a base cell where every cell
    /// of the shape is free and inside the grid. Within a ring, the upper rows are tried first and
    /// left before right. The base row is capped so the tallest offset still fits: with 8 rows and
    /// a shape two offsets tall, the cap is row 5.
    /// </summary>
    private static DesktopGridSlot FindNearestAvailablePatternSlot(
        DesktopGridSlot target,
        IReadOnlyList<DesktopMovePatternEntry> pattern,
        IReadOnlyDictionary<DesktopGridSlot, DesktopItem> occupied,
        int rowsPerColumn)
    {
        var maxPatternRow = pattern.Max(entry => entry.RowOffset);
        var maxPatternColumn = pattern.Max(entry => entry.ColumnOffset);
        var maxBaseRow = Math.Max(0, rowsPerColumn - 1 - maxPatternRow);
        var desiredBaseRow = Math.Max(0, Math.Min(maxBaseRow, target.Row));
        var desiredBaseColumn = Math.Max(0, target.Column);
        // The ring limit grows with the grid's crowding. Example: 8 rows, 20 occupied cells, 3
        // moving items and a largest column offset of 1 give 64, the minimum.
        var maxRadius = Math.Max(rowsPerColumn + occupied.Count + pattern.Count + maxPatternColumn + 32, 64);

        for (var radius = 0; radius <= maxRadius; radius++)
        {
            for (var rowDelta = -radius; rowDelta <= radius; rowDelta++)
            {
                // On a ring of radius r, the row and column offsets together add up to r, which
                // gives one cell on the axis or a left and a right cell otherwise.
                var columnAbs = radius - Math.Abs(rowDelta);
                foreach (var columnDelta in columnAbs == 0 ? new[] { 0 } : new[] { -columnAbs, columnAbs })
                {
                    var baseRow = desiredBaseRow + rowDelta;
                    var baseColumn = desiredBaseColumn + columnDelta;
                    if (baseRow < 0 || baseRow > maxBaseRow || baseColumn < 0)
                    {
                        continue;
                    }

                    var baseSlot = new DesktopGridSlot(baseRow, baseColumn);
                    if (CanPlacePattern(baseSlot, pattern, occupied, rowsPerColumn))
                    {
                        return baseSlot;
                    }
                }
            }
        }

        // Fallback scan in column-major order. It ends because the shape always fits in the row
        // count and columns to the right of all occupied cells are empty.
        for (var column = 0; ; column++)
        {
            for (var row = 0; row <= maxBaseRow; row++)
            {
                var baseSlot = new DesktopGridSlot(row, column);
                if (CanPlacePattern(baseSlot, pattern, occupied, rowsPerColumn))
                {
                    return baseSlot;
                }
            }
        }
    }

    /// <summary>
    /// Removes every saved slot for the path, walking backwards so RemoveAt does not skip entries;
    /// nothing is saved here.
    /// </summary>
    private static void RemoveDesktopIconLayout(string path)
    {
        for (var i = App.Config.DesktopIconLayouts.Count - 1; i >= 0; i--)
        {
            if (string.Equals(App.Config.DesktopIconLayouts[i].Path, path, StringComparison.OrdinalIgnoreCase))
            {
                App.Config.DesktopIconLayouts.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// The shape fits only if each of its cells has a row inside the grid and a non-negative
    /// column, is not occupied, and is not used twice by the shape itself.
    /// </summary>
    private static bool CanPlacePattern(
        DesktopGridSlot baseSlot,
        IEnumerable<DesktopMovePatternEntry> pattern,
        IReadOnlyDictionary<DesktopGridSlot, DesktopItem> occupied,
        int rowsPerColumn)
    {
        var targetSlots = new HashSet<DesktopGridSlot>();
        foreach (var entry in pattern)
        {
            var slot = new DesktopGridSlot(baseSlot.Row + entry.RowOffset, baseSlot.Column + entry.ColumnOffset);
            if (slot.Row < 0 || slot.Row >= rowsPerColumn || slot.Column < 0 || occupied.ContainsKey(slot) || !targetSlots.Add(slot))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Column-major scan, so all rows of column 0 fill before column 1. It always returns, because
    /// the occupied map is finite.
    /// </summary>
    private static DesktopGridSlot FindFirstFreeSlot(IReadOnlyDictionary<DesktopGridSlot, DesktopItem> occupied, int rowsPerColumn)
    {
        rowsPerColumn = Math.Max(1, rowsPerColumn);
        for (var column = 0; ; column++)
        {
            for (var row = 0; row < rowsPerColumn; row++)
            {
                var slot = new DesktopGridSlot(row, column);
                if (!occupied.ContainsKey(slot))
                {
                    return slot;
                }
            }
        }
    }

    /// <summary>
    /// Compared by value so it can serve as a dictionary key. Negative coordinates become 0 when
    /// the slot is built, so (-1, 3) is equal to (0, 3).
    /// </summary>
    private readonly struct DesktopGridSlot(int row, int column) : IEquatable<DesktopGridSlot>
    {
        public int Row { get; } = Math.Max(0, row);
        public int Column { get; } = Math.Max(0, column);
        public bool Equals(DesktopGridSlot other) => Row == other.Row && Column == other.Column;
        public override bool Equals(object? obj) => obj is DesktopGridSlot other && Equals(other);
        public override int GetHashCode() => Row * 397 ^ Column;
    }

    /// <summary>
    /// One item's row and column offset from the shape's base cell; negative offsets become 0.
    /// </summary>
    private readonly struct DesktopMovePatternEntry
    {
        public DesktopMovePatternEntry(DesktopItem item, int rowOffset, int columnOffset)
        {
            Item = item;
            RowOffset = Math.Max(0, rowOffset);
            ColumnOffset = Math.Max(0, columnOffset);
        }

        public DesktopItem Item { get; }
        public int RowOffset { get; }
        public int ColumnOffset { get; }
    }

    /// <summary>
    /// Puts the list in column-then-row order, with names breaking ties. Index-based range
    /// selection and the first hit of a rectangle selection depend on this order.
    /// </summary>
    private void OrderDesktopIconsByLayout()
    {
        var ordered = DesktopIcons
            .OrderBy(item => item.DesktopColumn)
            .ThenBy(item => item.DesktopRow)
            .ThenBy(item => item.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
        ReplaceItems(DesktopIcons, ordered);
    }

    /// <summary>
    /// Recomputes pixel positions from slots. The area width is the rightmost icon's right edge
    /// plus one spare slot. Example: with 84 px slots, 80 px items and a largest column of 3, the
    /// width is 3 * 84 + 80 + 84 = 416.
    /// </summary>
    private void UpdateDesktopIconPositions()
    {
        foreach (var item in DesktopIcons)
        {
            item.DesktopLeft = item.DesktopColumn * DesktopIconSlotWidth;
            item.DesktopTop = item.DesktopRow * DesktopIconSlotHeight;
        }

        DesktopIconAreaWidth = CalculateDesktopIconAreaWidth(DesktopIcons) + DesktopIconSlotWidth;
    }

    /// <summary>
    /// Sets the slot and the matching pixel position together so they cannot drift apart.
    /// </summary>
    private static void ApplyDesktopIconSlot(DesktopItem item, DesktopGridSlot slot)
    {
        item.DesktopRow = slot.Row;
        item.DesktopColumn = slot.Column;
        item.DesktopLeft = slot.Column * DesktopIconSlotWidth;
        item.DesktopTop = slot.Row * DesktopIconSlotHeight;
    }

    /// <summary>
    /// Rows that fit in the work area height, at least 1. Example: a 1040 px work area with 85 px
    /// slots gives floor(12.2) = 12.
    /// </summary>
    private static int GetDefaultDesktopRowsPerColumn()
    {
        var workAreaHeight = Math.Max(
            DesktopIconSlotHeight,
            SystemParameters.WorkArea.Height);
        return Math.Max(1, (int)Math.Floor(workAreaHeight / DesktopIconSlotHeight));
    }

    /// <summary>
    /// An empty grid has width 0. Otherwise the width runs to the right edge of the item in the
    /// largest column.
    /// </summary>
    private static double CalculateDesktopIconAreaWidth(IReadOnlyCollection<DesktopItem> icons)
    {
        if (icons.Count <= 0)
        {
            return 0;
        }

        var maxColumn = icons.Max(item => Math.Max(0, item.DesktopColumn));
        return maxColumn * DesktopIconSlotWidth + DesktopIconItemWidth;
    }

    /// <summary>
    /// Selects by list index, which follows column-major grid order. When clearExisting is false,
    /// icons already selected stay selected. If either item is missing from the grid, nothing
    /// changes, and the anchor stays first-selected.
    /// </summary>
    private void SelectDesktopIconRange(DesktopItem anchor, DesktopItem item, bool clearExisting = false)
    {
        var anchorIndex = DesktopIcons.IndexOf(anchor);
        var itemIndex = DesktopIcons.IndexOf(item);
        if (anchorIndex < 0 || itemIndex < 0)
        {
            return;
        }

        if (clearExisting)
        {
            foreach (var desktopIcon in DesktopIcons)
            {
                desktopIcon.IsSelected = false;
                desktopIcon.IsFirstSelected = false;
            }
        }

        var start = Math.Min(anchorIndex, itemIndex);
        var end = Math.Max(anchorIndex, itemIndex);
        for (var i = start; i <= end; i++)
        {
            DesktopIcons[i].IsSelected = true;
        }

        SetFirstSelectedDesktopIcon(anchor);
    }

    /// <summary>
    /// Selects by grid coordinates instead of list order. Every grid icon is reset, but group items
    /// are left untouched.
    /// </summary>
    private void SelectDesktopIconRectangle(DesktopItem anchor, DesktopItem item)
    {
        var minRow = Math.Min(anchor.DesktopRow, item.DesktopRow);
        var maxRow = Math.Max(anchor.DesktopRow, item.DesktopRow);
        var minColumn = Math.Min(anchor.DesktopColumn, item.DesktopColumn);
        var maxColumn = Math.Max(anchor.DesktopColumn, item.DesktopColumn);

        foreach (var desktopIcon in DesktopIcons)
        {
            desktopIcon.IsSelected = desktopIcon.DesktopRow >= minRow &&
                                     desktopIcon.DesktopRow <= maxRow &&
                                     desktopIcon.DesktopColumn >= minColumn &&
                                     desktopIcon.DesktopColumn <= maxColumn;
            desktopIcon.IsFirstSelected = false;
        }

        SetFirstSelectedDesktopIcon(anchor);
    }

    /// <summary>
    /// Leaves at most one anchor across the grid and the group; passing null clears the anchor
    /// everywhere.
    /// </summary>
    private void SetFirstSelectedDesktopIcon(DesktopItem? selectedItem)
    {
        foreach (var item in GetSelectableItems())
        {
            item.IsFirstSelected = ReferenceEquals(item, selectedItem);
        }
    }

    private static string GetFallbackRenamedName(string path, bool isShortcut)
    {
        return isShortcut ? Path.GetFileNameWithoutExtension(path) : Path.GetFileName(path);
    }

    /// <summary>
    /// Gives the name the rename is expected to produce. A file keeps its old extension when the
    /// new name lacks it, and shortcuts hide their extension. Examples: "report.txt" renamed to
    /// "notes" shows "notes.txt", and "App.lnk" renamed to "Tool" shows "Tool".
    /// </summary>
    private static string GetOptimisticRenamedName(DesktopItem item, string trimmedName)
    {
        var requestedName = trimmedName;
        if (!item.IsDirectory)
        {
            var originalExtension = Path.GetExtension(item.FullPath);
            if (!string.IsNullOrEmpty(originalExtension) &&
                !Path.GetExtension(requestedName).Equals(originalExtension, StringComparison.OrdinalIgnoreCase))
            {
                requestedName += originalExtension;
            }
        }

        return item.IsShortcut ? Path.GetFileNameWithoutExtension(requestedName) : requestedName;
    }

    /// <summary>
    /// Local last-write time for files and folders. Paths that do not exist or cannot be read give
    /// MinValue, so they sort last in the newest-first order.
    /// </summary>
    private static DateTime GetModifiedTime(DesktopItem item)
    {
        try
        {
            if (File.Exists(item.FullPath))
            {
                return File.GetLastWriteTime(item.FullPath);
            }

            if (Directory.Exists(item.FullPath))
            {
                return Directory.GetLastWriteTime(item.FullPath);
            }
        }
        catch
        {
        }

        return DateTime.MinValue;
    }

    /// <summary>
    /// Folders and missing or unreadable paths count as size 0.
    /// </summary>
    private static long GetFileSize(DesktopItem item)
    {
        try
        {
            return File.Exists(item.FullPath) ? new FileInfo(item.FullPath).Length : 0;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Entries from both the user and the common desktop directory, compared case-insensitively. A
    /// directory that is missing or fails to list is skipped.
    /// </summary>
    private static IEnumerable<string> EnumerateDesktopFileSystemPaths()
    {
        var directories = new[]
        {
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory)
        }.Where(Directory.Exists);

        return directories
            .SelectMany(directory =>
            {
                try
                {
                    return Directory.EnumerateFileSystemEntries(directory);
                }
                catch
                {
                    return Enumerable.Empty<string>();
                }
            })
            .Distinct(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// UTC creation time; paths that are missing or unreadable give MinValue, so they never win the
    /// newest-first pick.
    /// </summary>
    private static DateTime GetCreationTime(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                return File.GetCreationTimeUtc(path);
            }

            if (Directory.Exists(path))
            {
                return Directory.GetCreationTimeUtc(path);
            }
        }
        catch
        {
        }

        return DateTime.MinValue;
    }

    /// <summary>
    /// Clears and then re-adds, so bound views see a reset followed by adds. A source that reads
    /// the target must be materialized before this call.
    /// </summary>
    private static void ReplaceItems<T>(ObservableCollection<T> target, IEnumerable<T> source)
    {
        target.Clear();
        foreach (var item in source)
        {
            target.Add(item);
        }
    }

    /// <summary>
    /// Carries the worker-thread rename outcome back to the UI continuation, including the new
    /// path.
    /// </summary>
    private readonly struct FileRenameResult
    {
        public FileRenameResult(bool success, string path)
        {
            Success = success;
            Path = path;
        }

        public bool Success { get; }
        public string Path { get; }
    }

    /// <summary>
    /// Lazy union of the grid, each group's visible list and every tab list, with one item per
    /// path. The grid instance wins, then the visible list, then the tabs. Items sitting only in a
    /// hidden tab are still included.
    /// </summary>
    private IEnumerable<DesktopItem> GetSelectableItems()
    {
        return DesktopIcons
            .Concat(Groups.SelectMany(group => group.Items))
            .Concat(Groups.SelectMany(group => group.DocumentCategories.SelectMany(category => category.Items)))
            .GroupBy(item => item.FullPath, StringComparer.OrdinalIgnoreCase)
            .Select(group => group.First());
    }

    /// <summary>
    /// false sorts before true, so the anchor comes first, and the stable OrderBy keeps the other
    /// items in their order.
    /// </summary>
    private IEnumerable<DesktopItem> GetSelectedItems()
    {
        return GetSelectableItems().Where(item => item.IsSelected).OrderBy(item => !item.IsFirstSelected);
    }
}
