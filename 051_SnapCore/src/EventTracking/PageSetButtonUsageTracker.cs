/*
 * Records button activations into hour-long usage blocks stored through the page set's SQLite
 * access, and keeps a cached usage count on each visible button in step with those records for
 * display. The tracker takes its display options from the user and the user settings through
 * one-way bindings. Every setter reloads counts for the toolbar, message bar and current page,
 * while toolbar and page change events reload only the page that changed; nothing is loaded while
 * both show flags are false. TrackButtonActivation writes through the nested ButtonUsageDatabase,
 * then bumps the cached count in memory instead of querying again. The nested class builds SQL
 * from column descriptors, caches loaded blocks by unique id and holds the block for the current
 * hour.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using SQLite.Net;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.Services;
using Snap.Core.WeakSubscription;
using Briteza.Access;
using Briteza.DataStructures;
using System.Collections.Immutable;
using Snap.Core.Ioc;

namespace Snap.Core.EventTracking
{   
    /// <summary>
    /// Responsible for tracking button usage events and persisting them to a SQLite database, as well as relaying
    /// this data to various UI elements.
    /// </summary>
    public class PageSetButtonUsageTracker : IDisposable, INotifyPropertyChanged
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Created here for the same page set; every read and write of usage rows below goes
        /// through it.
        /// </summary>
        private readonly ButtonUsageDatabase _buttonUsageDatabase;
        private readonly PageSet _ownerPageSet;
        /// <summary>
        /// Both subscriptions are released in Dispose.
        /// </summary>
        private IDisposable _currentPageSubscription;
        private IDisposable _currentToolBarSubscription;
        private bool _showButtonModelingUsageCounts;
        private bool _showButtonUsageCounts;
        /// <summary>
        /// A default end is treated as open-ended both by the SQL filter in GetUsageCounts and by
        /// the in-memory increment in TrackButtonActivation.
        /// </summary>
        private DateTime _usageCountPeriodEnd;
        private DateTime _usageCountPeriodStart;
        private SimpleOneWayBindingContext<PageSetButtonUsageTracker, IUser> _userBinding;
        private SimpleOneWayBindingContext<PageSetButtonUsageTracker, UserSettings> _userSettingsBinding;
        private ButtonUsageCountViewMode _viewMode;

        public PageSetButtonUsageTracker(PageSet ownerPageSet)
        {
            // Checked before anything else, since every later step reads the page set.
            _ownerPageSet = ownerPageSet ?? throw new ArgumentNullException(nameof(ownerPageSet));

            _logger = CoreIoc.Provider.Resolve<ILogger<PageSetButtonUsageTracker>>();
            _buttonUsageDatabase = new ButtonUsageDatabase(_ownerPageSet);

            // Bind page set usage to user settings
            if (ownerPageSet.User != null)
            {
                // Bindings are created only when the page set has a user. Without one, the display
                // options keep their default values, both show flags stay false, and no counts are
                // ever loaded.
                _userSettingsBinding = new SimpleOneWayBindingContext<PageSetButtonUsageTracker, UserSettings>(
                    this, 
                    ownerPageSet.User.Settings,
                    UserSettingsBindingDescription,
                    true);

                _userBinding = new SimpleOneWayBindingContext<PageSetButtonUsageTracker, IUser>(
                    this,
                    ownerPageSet.User,
                    UserBindingDescription,
                    true);
            }

            // Toolbar changes refresh only the new toolbar, and navigation refreshes only the new
            // current page.
            _currentToolBarSubscription = _ownerPageSet.SafeWeakSubscribe<Page>(nameof(PageSet.CurrentToolBar),
                OnCurrentToolBarChanged);
            _currentPageSubscription =
                _ownerPageSet.Navigator.SafeWeakSubscribe<Page>(nameof(DataModel.IPageSetNavigator.CurrentPage), OnCurrentPageChanged);

            // Runs after the bindings are created, so it sees whatever option values they have set
            // by then; with counts hidden it returns without querying.
            UpdateUsageCountsIfNecessary();
        }
        
        #region Bindings

        /// <summary>
        /// Each entry maps a tracker property to a UserSettings property. Values flow one way into
        /// the setters below, which then trigger a count refresh.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<PageSetButtonUsageTracker, UserSettings>
            UserSettingsBindingDescription =
                new SimpleOneWayBindingDescription<PageSetButtonUsageTracker, UserSettings>
                {
                    {
                        t => t.ShowButtonUsageCounts,
                        settings => settings.ShowButtonUsageCounts
                    },
                    {
                        t => t.ShowButtonModelingUsageCounts,
                        settings => settings.ShowButtonModelingUsageCounts
                    }
                };

        /// <summary>
        /// Same one-way mapping from the user, feeding the view mode and period setters.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<PageSetButtonUsageTracker, IUser>
            UserBindingDescription =
                new SimpleOneWayBindingDescription<PageSetButtonUsageTracker, IUser>
                {
                    {
                        t => t.ButtonUsageCountViewMode,
                        user => user.ButtonUsageCountViewMode
                    },
                    {
                        t => t.UsageCountPeriodStart,
                        user => user.ButtonUsageCountPeriodStart
                    },
                    {
                        t => t.UsageCountPeriodEnd,
                        user => user.ButtonUsageCountPeriodEnd
                    }
                };

        #endregion

        #region Properties

        /// <summary>
        /// Returns true if buttons should display their numeric usage counts, otherwise false.
        /// </summary>
        /// <remarks>
        /// This property is ignored if <see cref="ShowButtonModelingUsageCounts"/> is true.
        /// </remarks>
        public bool ShowButtonUsageCounts
        {
            get => _showButtonUsageCounts;
            set
            {
                // A write of the same value returns here, so an unchanged value raises no event
                // and causes no database query; the other setters guard the same way.
                if (_showButtonUsageCounts == value)
                {
                    return;
                }

                _showButtonUsageCounts = value;
                OnPropertyChanged();
                // Turning both flags off leaves existing cached counts on the buttons untouched,
                // because the refresh returns early in that case.
                UpdateUsageCountsIfNecessary();
            }
        }

        /// <summary>
        /// Returns true if buttons should display their "Modeling" usage counts, otherwise false.
        /// </summary>
        /// <remarks>
        /// This property takes precedence over <see cref="ShowButtonUsageCounts"/>.
        /// </remarks>
        public bool ShowButtonModelingUsageCounts
        {
            get => _showButtonModelingUsageCounts;
            set
            {
                if (_showButtonModelingUsageCounts == value)
                {
                    return;
                }

                _showButtonModelingUsageCounts = value;
                OnPropertyChanged();
                UpdateUsageCountsIfNecessary();
            }
        }

        /// <summary>
        /// Gets or sets the method in which button usage counts should be queried.
        /// </summary>
        public ButtonUsageCountViewMode ButtonUsageCountViewMode
        {
            get => _viewMode;
            set
            {
                if (_viewMode == value)
                {
                    return;
                }

                _viewMode = value;
                OnPropertyChanged();
                // A new mode no longer matches the mode stored on the sample button's cache, so
                // ShouldUpdateUsageCounts reloads the visible pages.
                UpdateUsageCountsIfNecessary();
            }
        }

        /// <summary>
        /// The start of the date range in which button usage counts should be queried. This value is ignored if <see cref="ButtonUsageCountViewMode"/> is does not equal <see cref="ButtonUsageCountViewMode.Range"/>.
        /// </summary>
        public DateTime UsageCountPeriodStart
        {
            get => _usageCountPeriodStart;
            set
            {
                // DateTime.Equals compares ticks only, so a value differing only in DateTimeKind
                // counts as unchanged.
                if (_usageCountPeriodStart.Equals(value))
                {
                    return;
                }

                _usageCountPeriodStart = value;
                OnPropertyChanged();
                // A period change forces a reload only when the cached counts were loaded in Range
                // mode.
                UpdateUsageCountsIfNecessary();
            }
        }

        /// <summary>
        /// The end of the date range in which button usage counts should be queried. This value is ignored if <see cref="ButtonUsageCountViewMode"/> is does not equal <see cref="ButtonUsageCountViewMode.Range"/>.
        /// </summary>
        public DateTime UsageCountPeriodEnd
        {
            get => _usageCountPeriodEnd;
            set
            {
                if (_usageCountPeriodEnd.Equals(value))
                {
                    return;
                }

                _usageCountPeriodEnd = value;
                OnPropertyChanged();
                UpdateUsageCountsIfNecessary();
            }
        }

        #endregion

        /// <summary>
        /// Releases the bindings and subscriptions, and nulls each field so a second call does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            _userSettingsBinding?.Dispose();
            _userSettingsBinding = null;
            _userBinding?.Dispose();
            _userBinding = null;
            _currentToolBarSubscription?.Dispose();
            _currentToolBarSubscription = null;
            _currentPageSubscription?.Dispose();
            _currentPageSubscription = null;
        }

        /// <summary>
        /// Tracks a button activation event.
        /// </summary>
        public void TrackButtonActivation(Button button, AccessMethodType activationMethod, bool isModeling)
        {
            // A null button, a button without a page, or a button from another page set all fail
            // this check, because the chain yields null or a different set. The exception is
            // thrown outside the try, so it reaches the caller.
            if (button?.Page?.PageSet != _ownerPageSet)
            {
                throw new ArgumentException("Button does not belong to this page set", nameof(button));
            }

            try
            {
                // The stored write comes first. If it throws, the catch logs it and the cached
                // count is left unchanged.
                _buttonUsageDatabase.TrackButtonUsage(button, isModeling, activationMethod);

                // Update cached usage count on the button
                if (button.CachedUsageCount == null)
                {
                    // While counts are hidden, no cache is created, so the next display loads
                    // the real counts.
                    if (!ShowButtonUsageCounts && !ShowButtonModelingUsageCounts)
                    {
                        return;
                    }

                    // A null cache on a shown page means the last query returned no row for this
                    // button, so starting at zero and incrementing below gives 1. The cache
                    // records the current mode and period, so ShouldUpdateUsageCounts accepts it
                    // as current.
                    button.CachedUsageCount = new ButtonUsageCount(ButtonUsageCountViewMode, UsageCountPeriodStart,
                        UsageCountPeriodEnd, 0, 0);
                }

                // In Lifetime mode every activation counts. Otherwise it counts only when now is
                // after the cached period start and before its end, where a default end means no
                // end. For example, a Range cache starting yesterday with a default end counts
                // this press, while one whose end has passed does not.
                var now = DateTime.UtcNow;
                if (ButtonUsageCountViewMode == ButtonUsageCountViewMode.Lifetime ||
                    (button.CachedUsageCount.PeriodStart < now &&
                     (button.CachedUsageCount.PeriodEnd == default(DateTime) || button.CachedUsageCount.PeriodEnd > now)))
                {
                    // The flag picks which of the two counters grows, matching the Modeling split
                    // used in GetUsageCounts.
                    if (!isModeling)
                    {
                        ++button.CachedUsageCount.Count;
                    }
                    else
                    {
                        ++button.CachedUsageCount.ModelingCount;
                    }
                }
            }
            catch (Exception exception)
            {
                // Storage failures are logged and swallowed, so they do not interrupt the
                // activation.
                _logger.LogError(exception, "Failed to track button activation event");
            }
        }

        /// <summary>
        /// Removes all usages for the specified button.
        /// </summary>
        public void RemoveButtonUsages(Button button)
        {
            // As with the other removal methods, failures are logged and swallowed rather than
            // passed to the caller.
            try
            {
                _buttonUsageDatabase.RemoveButtonUsages(button);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Failed to remove button usages");
            }
        }

        public void RemoveButtonUsages(Page page)
        {
            try
            {
                _buttonUsageDatabase.RemoveButtonUsages(page);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Failed to remove button usages for page");
            }
        }


        public void RemoveAllButtonUsages()
        {
            try
            {
                _buttonUsageDatabase.RemoveAllButtonUsages();
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Failed to remove button usages");
            }
        }


        
        /// <summary>
        /// Unlike the removal methods, GetBlock and RemoveBlock are not wrapped, so database errors
        /// reach the caller.
        /// </summary>
        public ButtonUsageBlock GetBlock(Guid blockId)
        {
            return _buttonUsageDatabase.GetBlock(blockId);
        }

        public void RemoveBlock(ButtonUsageBlock block)
        {
            _buttonUsageDatabase.RemoveBlock(block);
        }

        private void OnCurrentToolBarChanged(object sender, PropertyChangedEventArgs args)
        {
            // Reloads only the newly shown toolbar; the message bar and current page are left as
            // they are.
            UpdateUsageCountsIfNecessary(_ownerPageSet.CurrentToolBar);
        }

        private void OnCurrentPageChanged(object sender, PropertyChangedEventArgs args)
        {
            UpdateUsageCountsIfNecessary(_ownerPageSet.Navigator?.CurrentPage);
        }

        private void UpdateUsageCountsIfNecessary()
        {
            // Covers the three pages that can show buttons at once; each call skips a null page.
            UpdateUsageCountsIfNecessary(_ownerPageSet.CurrentToolBar);
            UpdateUsageCountsIfNecessary(_ownerPageSet.MessageBar);
            UpdateUsageCountsIfNecessary(_ownerPageSet.Navigator?.CurrentPage);
        }

        private void UpdateUsageCountsIfNecessary(Page page)
        {
            // A null page is possible when there is no toolbar, message bar or navigator page.
            if (page == null)
            {
                return;
            }

            if (!ShowButtonUsageCounts && !ShowButtonModelingUsageCounts)
            {
                return;
            }

            // The first button's cache stands for the whole page, because each refresh rewrites
            // all buttons of a page together. An empty page gives null, so the query still runs
            // but changes nothing.
            var sampleCachedUsage = page.Buttons.FirstOrDefault()?.CachedUsageCount;
            if (!ShouldUpdateUsageCounts(sampleCachedUsage))
            {
                return;
            }

            // Returns only buttons that have usage rows in the period, keyed by button unique id.
            var usage = _buttonUsageDatabase.GetUsageCounts(page, ButtonUsageCountViewMode, UsageCountPeriodStart,
                UsageCountPeriodEnd);

            foreach (var button in page.Buttons)
            {
                if (usage.TryGetValue(button.UniqueId, out var usageCount))
                {
                    button.CachedUsageCount = usageCount;
                }
                else
                {
                    // A button with no usages gets null rather than a zero count. If that button
                    // is first on the page, the sample is null and the page is queried again on
                    // every refresh.
                    button.CachedUsageCount = null;
                }
            }
        }

        /// <summary>
        /// Returns true when the cache is missing, when it was loaded under a different view mode,
        /// or when it was loaded in Range mode with different bounds.
        /// </summary>
        private bool ShouldUpdateUsageCounts(ButtonUsageCount sampleCachedUsage)
        {
            if (sampleCachedUsage == null)
            {
                return true;
            }

            if (sampleCachedUsage.ViewMode != ButtonUsageCountViewMode)
            {
                return true;
            }

            // Bounds are compared only in Range mode, so in any other mode a period change alone
            // does not trigger a reload.
            if (sampleCachedUsage.ViewMode == ButtonUsageCountViewMode.Range)
            {
                if (sampleCachedUsage.PeriodStart != UsageCountPeriodStart ||
                    sampleCachedUsage.PeriodEnd != UsageCountPeriodEnd)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Responsible for reading and writing button usages to a SQLite database.
        /// </summary>
        private class ButtonUsageDatabase
        {
            #region Table columns

            /// <summary>
            /// Usages are grouped into blocks that start on whole UTC hours; see GetCurrentBlock.
            /// </summary>
            private static readonly TimeSpan BlockTimeSpan = TimeSpan.FromHours(1);

            /// <summary>
            /// Each descriptor is built from a property expression and supplies the table and
            /// column names placed into the raw SQL below.
            /// </summary>
            private static readonly TableColumn Button_IdColumn = TableColumn.Factory<Button, int>(b => b.Id);
            private static readonly TableColumn Button_UniqueIdColumn =
                TableColumn.Factory<Button, Guid>(b => b.UniqueId);

            private static readonly TableColumn Button_ElementReferenceIdColumn =
                TableColumn.Factory<Button, int>(b => b.ElementReferenceId);

            private static readonly TableColumn ButtonUsage_ButtonUniqueIdColumn =
                TableColumn.Factory<ButtonUsage, Guid>(b => b.ButtonUniqueId);

            private static readonly TableColumn ButtonUsage_ModelingColumn =
                TableColumn.Factory<ButtonUsage, bool>(b => b.Modeling);

            private static readonly TableColumn ButtonUsage_BlockIdColumn =
                TableColumn.Factory<ButtonUsage, int>(b => b.BlockId);

            private static readonly TableColumn ButtonUsage_TimestampColumn =
                TableColumn.Factory<ButtonUsage, DateTime>(b => b.Timestamp);

            private static readonly TableColumn ButtonUsageBlock_IdColumn =
                TableColumn.Factory<ButtonUsageBlock, int>(b => b.Id);

            private static readonly TableColumn ButtonUsageBlock_UniqueIdColumn =
                TableColumn.Factory<ButtonUsageBlock, Guid>(b => b.UniqueId);

            private static readonly TableColumn ButtonUsageBlock_StartTimeColumn =
                TableColumn.Factory<ButtonUsageBlock, DateTime>(b => b.StartTime);

            private static readonly TableColumn ElementReference_PageIdColumn =
                TableColumn.Factory<ElementReference, int>(e => e.PageId);

            private static readonly TableColumn ElementReference_IdColumn =
                TableColumn.Factory<ElementReference, int>(e => e.Id);

            #endregion

            /// <summary>
            /// Keyed by block UniqueId. GetBlock fills it on a miss, GetCurrentBlock registers new
            /// blocks, and RemoveBlock evicts them.
            /// </summary>
            private readonly WeakObjectCache<Guid, ButtonUsageBlock> _blockCache;
            private readonly PageSet _ownerPageSet;

            /// <summary>
            /// Held so that consecutive activations within the same hour skip the lookup query.
            /// Cleared whenever the block it points to may have been deleted.
            /// </summary>
            private ButtonUsageBlock _currentBlock;

            /// <summary>
            /// The hasher is only created the first time a button needs a unique id.
            /// </summary>
            private readonly Lazy<MD5> _md5Hasher = new Lazy<MD5>(MD5.Create);

            public ButtonUsageDatabase(PageSet ownerPageSet)
            {
                _ownerPageSet = ownerPageSet;
                _blockCache = new WeakObjectCache<Guid, ButtonUsageBlock>();
            }

            public ButtonUsageBlock GetBlock(Guid blockId)
            {
                // On a cache miss the row is loaded by unique id, and a missing row yields null. A
                // loaded block is attached to this page set before it is cached and returned.
                return _blockCache.Get(blockId, () =>
                {
                    var block = _ownerPageSet
                        .Execute(db =>
                            db.Query<ButtonUsageBlock>(
                                $"SELECT * FROM {ButtonUsageBlock_UniqueIdColumn.TableName} WHERE {ButtonUsageBlock_UniqueIdColumn}='{blockId}'")
                                .FirstOrDefault());
                    block?.__InternalSetPageSet(_ownerPageSet);
                    return block;
                });
            }

            /// <summary>
            /// Removes the specified block.
            /// </summary>
            public void RemoveBlock(ButtonUsageBlock block)
            {
                // Evicting before deleting means a later GetBlock cannot return the removed
                // instance from the cache.
                _blockCache.Remove(block.UniqueId);
                block.Remove();

                // Without this, the next activation in the same hour would add usages to the
                // deleted block object.
                if (block == _currentBlock)
                {
                    _currentBlock = null;
                }
            }

            public void TrackButtonUsage(Button button, bool isModeling, AccessMethodType accessMethod)
            {
                // Usage rows refer to buttons by UniqueId, so the id must exist before the usage
                // is recorded.
                AssignUniqueIdIfNecessary(button);

                var currentBlock = GetCurrentBlock();
                currentBlock.AddButtonUsage(button, isModeling, accessMethod);
                // Each activation is saved right away, not batched.
                currentBlock.Save(true);
            }


            public void RemoveButtonUsages(Button button)
            {
                _ownerPageSet.Execute(db =>
                {
                    // Selects the unique id of the block for each usage row of this button,
                    // joining blocks to usages on the block's integer id. GetBlock then resolves
                    // each id through the cache.
                    var blockIdsQuery =
                        $"SELECT {ButtonUsageBlock_UniqueIdColumn.FullColumnName} AS Item " +
                        $"FROM {ButtonUsageBlock_IdColumn.TableName} " +
                        $"INNER JOIN {ButtonUsage_BlockIdColumn.TableName} ON {ButtonUsage_BlockIdColumn.FullColumnName}={ButtonUsageBlock_IdColumn.FullColumnName} " +
                        $"WHERE {ButtonUsage_ButtonUniqueIdColumn}=\"{button.UniqueId}\"";

                    var blockIds = db.Query<GenericObjectWrapper<Guid>>(blockIdsQuery);
                    foreach (var blockId in blockIds)
                    {
                        var block = GetBlock(blockId.Item);
                        block.__InternalSetPageSet(_ownerPageSet);
                        block.RemoveUsages(button);
                    }
                });
            }

            public void RemoveButtonUsages(Page page)
            {
                _ownerPageSet.Execute(db =>
                {
                    // The inner query collects the block ids of usages whose button's element
                    // reference lies on this page, grouped so each block appears once. The outer
                    // join turns those ids into block unique ids.
                    var blockIdsQuery =
                        new[]
                        {
                            $"SELECT {ButtonUsageBlock_UniqueIdColumn.FullColumnName} AS Item " +
                            $"FROM {ButtonUsageBlock_IdColumn.TableName}",
                            "INNER JOIN",
                            "(",
                            $"SELECT {ButtonUsage_BlockIdColumn.FullColumnName} as blockID " +
                            $"FROM {ButtonUsage_BlockIdColumn.TableName}",
                            $"INNER JOIN {Button_UniqueIdColumn.TableName} ON {Button_UniqueIdColumn.FullColumnName} = {ButtonUsage_ButtonUniqueIdColumn.FullColumnName}",
                            $"INNER JOIN {ElementReference_IdColumn.TableName} ON {ElementReference_IdColumn.FullColumnName} = {Button_ElementReferenceIdColumn.FullColumnName}",
                            $"WHERE {ElementReference_PageIdColumn.FullColumnName} = {page.Id}",
                            "GROUP BY blockID",
                            ")",
                            $"WHERE {ButtonUsageBlock_IdColumn.FullColumnName} = blockID"
                        }.Combine("\n");

                    var usageBlocks = db.Query<GenericObjectWrapper<Guid>>(blockIdsQuery);

                    // No block holds usages for this page, so there is nothing to remove.
                    if (!usageBlocks.Any())
                    {
                        return;
                    }

                    foreach (var usageBlock in usageBlocks)
                    {
                        GetBlock(usageBlock.Item).RemoveUsages(page);
                    }
                });
            }

            public void RemoveAllButtonUsages()
            {
                _ownerPageSet.Execute(db =>
                {
                    // Selects every stored block, whoever its buttons are.
                    var blockUniqueIdsQuery =
                        $"SELECT {ButtonUsageBlock_UniqueIdColumn} AS Item FROM {ButtonUsageBlock_UniqueIdColumn.TableName}";

                    var blockIds = db.Query<GenericObjectWrapper<Guid>>(blockUniqueIdsQuery);
                    if (!blockIds.Any())
                    {
                        return;
                    }

                    foreach (var blockId in blockIds)
                    {
                        var block = GetBlock(blockId.Item);
                        block.Remove();
                    }
                });
                // Cleared after the loop because the current block was among those removed. The
                // next activation then looks up or creates a fresh block.
                _currentBlock = null;
            }

            public Dictionary<Guid, ButtonUsageCount> GetUsageCounts(Page page, ButtonUsageCountViewMode viewMode, DateTime start = default(DateTime), DateTime end = default(DateTime))
            {
                return _ownerPageSet.Execute(db =>
                {
                    // Produces one row per button on the page that has usages. Item2 counts rows
                    // with Modeling 0 and Item3 rows with Modeling 1, matching the MutableTuple
                    // fields read below. Buttons without rows are absent from the result.
                    var components = new[]
                    {
                        "SELECT",
                        $"{ButtonUsage_ButtonUniqueIdColumn.FullColumnName} AS Item1,",
                        $"COUNT(CASE WHEN {ButtonUsage_ModelingColumn.ColumnName} = 0 THEN 1 END) AS Item2,",
                        $"COUNT(CASE WHEN {ButtonUsage_ModelingColumn.ColumnName} = 1 THEN 1 END) AS Item3",
                        $"FROM {ButtonUsage_ButtonUniqueIdColumn.TableName}",
                        $"INNER JOIN {Button_UniqueIdColumn.TableName} ON {ButtonUsage_ButtonUniqueIdColumn.FullColumnName} = {Button_UniqueIdColumn.FullColumnName}",
                        $"INNER JOIN {ElementReference_IdColumn.TableName} ON {ElementReference_IdColumn.FullColumnName} = {Button_ElementReferenceIdColumn.FullColumnName}"
                    };

                    var whereClause = $"WHERE {ElementReference_PageIdColumn.FullColumnName} = {page.Id}";
                    var groupByClause = $"GROUP BY {ButtonUsage_ButtonUniqueIdColumn.ColumnName}";

                    // Every mode except Lifetime filters timestamps as ticks, and BETWEEN includes
                    // both ends. A default end becomes DateTime.MaxValue, so a start with a
                    // default end counts everything from the start onward. A default start has 0
                    // ticks and excludes nothing.
                    if (viewMode != ButtonUsageCountViewMode.Lifetime)
                    {
                        var startTimestamp = start;
                        var endTimestamp = end == default(DateTime) ? DateTime.MaxValue : end;

                        whereClause +=
                            $" AND {ButtonUsage_TimestampColumn.FullColumnName} BETWEEN {startTimestamp.Ticks} AND {endTimestamp.Ticks}";
                    }

                    // Puts the parts in SQL order: select and joins, then WHERE, then GROUP BY.
                    var query = components.Concat(whereClause.AsEnumerable()).Concat(groupByClause.AsEnumerable()).Combine("\n");
                    var result = db.Query<MutableTuple<Guid, int, int>>(query);

                    var dict = new Dictionary<Guid, ButtonUsageCount>();
                    foreach (var usage in result)
                    {
                        // The original end is stored, not MaxValue. A default end therefore still
                        // reads as open-ended in TrackButtonActivation, and
                        // ShouldUpdateUsageCounts compares against the user's own value.
                        dict[usage.Item1] = new ButtonUsageCount(viewMode, start, end, usage.Item2, usage.Item3);
                    }

                    return dict;
                });
            }

            /// <summary>
            /// Guid.Empty marks a button without a unique id. The new id is generated from the
            /// page's unique id and the button's grid position in the current layout, using the MD5
            /// hasher. If no placement matches, the default grid position is used.
            /// </summary>
            private void AssignUniqueIdIfNecessary(Button button)
            {
                if (button.UniqueId != Guid.Empty)
                {
                    return;
                }

                var elementPlacement =
                    button.Page.CurrentLayout.ElementPlacements.FirstOrDefault(
                        ep => ep.ElementReferenceId == button.ElementReferenceId);

                var guid = PageSetUtilities.GenerateButtonHashGuid(
                    button.Page.UniqueId,
                    elementPlacement?.GridPosition ?? default, _md5Hasher.Value);

                // The button row is updated before the in-memory button. If the update throws, the
                // button keeps Guid.Empty and the next activation tries again.
                _ownerPageSet.Execute(db =>
                {
                    db.Execute(
                        $"UPDATE {Button_UniqueIdColumn.TableName} SET {Button_UniqueIdColumn}=\"{guid}\" WHERE {Button_IdColumn}={button.Id}");
                });

                button.__InternalSetUniqueId(guid);
            }

            private ButtonUsageBlock GetCurrentBlock()
            {
                // Integer division floors the current UTC time to the start of its hour: with a
                // one-hour span, 10:45:30 becomes 10:00:00, so every activation in that hour lands
                // in the same block.
                var ticks = DateTime.UtcNow.Ticks;
                var blockStartTimeTicks = ticks / BlockTimeSpan.Ticks * BlockTimeSpan.Ticks;
                var startTimeOfCurrentBlock = new DateTime(blockStartTimeTicks, DateTimeKind.Utc);

                // The held block is reused only while the hour is unchanged.
                if (_currentBlock != null)
                {
                    if (_currentBlock.StartTime.Equals(startTimeOfCurrentBlock))
                    {
                        return _currentBlock;
                    }
                }

                // With no held block, or a new hour, looks for a stored block with this start
                // time, such as one written earlier in the hour by another tracker instance.
                var blockGuidToOpen = _ownerPageSet.Execute(db =>
                {
                    return db.Query<GenericObjectWrapper<Guid>>(
                            $"SELECT {ButtonUsageBlock_UniqueIdColumn} AS Item FROM {ButtonUsageBlock_StartTimeColumn.TableName} WHERE {ButtonUsageBlock_StartTimeColumn}={startTimeOfCurrentBlock.Ticks} LIMIT 1")
                        .FirstOrDefault();
                });

                if (blockGuidToOpen != null)
                {
                    _currentBlock = GetBlock(blockGuidToOpen.Item);
                }
                else
                {
                    // A new block is registered in the cache so GetBlock can find it by unique id.
                    // It reaches the database through the Save in TrackButtonUsage.
                    _currentBlock = new ButtonUsageBlock(_ownerPageSet, startTimeOfCurrentBlock);
                    _blockCache[_currentBlock.UniqueId] = _currentBlock;
                }

                return _currentBlock;
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
