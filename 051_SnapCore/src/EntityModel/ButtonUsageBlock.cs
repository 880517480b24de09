/*
 * Stores a timed group of button usage records as one database row, synced through a stamped sync
 * value and owned by a PageSet that runs every database call. The usage list is read from the
 * database on first access and cached, so adding or removing usages changes the cache, and saving
 * writes the block row and then each usage. Save, Remove and RemoveUsages all go through
 * PerformSaveTransaction. It runs the work in one transaction, stamps new sync values on the block
 * and its page set, and on failure puts the in-memory id and usage list back before rethrowing.
 * PageSet must be set, through the constructor or __InternalSetPageSet, before any member that
 * touches the database.
 */
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Sync;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Snap.Core.EntityModel
{
	public class ButtonUsageBlock : IPersistable, ISyncableItem
	{
		/// <summary>
		/// Zero means the block has no stored row: DoSave inserts when it is zero and updates
		/// otherwise, and DoRemove sets it back to zero.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id { get; private set; } = 0;
		/// <summary>
		/// Derived from StartTime, so two blocks started at the same tick get the same value, and
		/// the unique index rejects inserting the second.
		/// </summary>
		[Indexed(Unique = true)]
		public Guid UniqueId { get; private set; }

		public DateTime StartTime { get; private set; }

		public DateTime Timestamp { get; private set; }
		public long SyncHash { get; private set; }

		/// <summary>
		/// Not a mapped column; the OneToMany attribute lets the extensions library fill it through
		/// the private setter, and the getter loads it lazily.
		/// </summary>
		[Ignore]
		[OneToMany]
		public IReadOnlyList<ButtonUsage> ButtonUsages
		{
			get
			{
				return GetButtonUsages();
			}
			private set // this setter should NOT be used by user code, but is needed by sqlite-net-extensions
			{
				SetButtonUsages(value);
			}
		}
		/// <summary>
		/// Null means not yet loaded; GetButtonUsages fills it on the next read.
		/// </summary>
		private List<ButtonUsage> _buttonUsages;

		/// <summary>
		/// Lets a transaction started inside another one run directly in the outer transaction
		/// instead of opening a second one.
		/// </summary>
		private bool _inSaveTransaction = false;

		/// <summary>
		/// Needed so SQLite.Net can build rows; PageSet stays null until __InternalSetPageSet is
		/// called.
		/// </summary>
		public ButtonUsageBlock()
		{
		}

		public ButtonUsageBlock(PageSet ownerPageSet, DateTime startTime)
		{
			PageSet = ownerPageSet;
			StartTime = startTime;
			UniqueId = GuidFromStartTime(startTime);
		}

		[Ignore]
		public PageSet PageSet { get; private set; }

		public void __InternalSetPageSet(PageSet ownerPageSet)
		{
			PageSet = ownerPageSet;
		}

		/// <summary>
		/// The page holding the button of the block's first usage. Guid.Empty when the block has no
		/// usages or that button is on no page.
		/// </summary>
		[Ignore]
		public Guid PageUniqueId
		{
			get
			{
				var firstUsage = ButtonUsages.FirstOrDefault();
				if (firstUsage == null)
				{
					return Guid.Empty;
				}

				// The button's UniqueId is the query parameter; FirstOrDefault on a Guid yields
				// Guid.Empty when the join finds no page.
				return PageSet.Execute(db => db.Query<GenericObjectWrapper<Guid>>(PageUniqueIdOfButtonQuery, firstUsage.ButtonUniqueId)
					.Select(row => row.Item).FirstOrDefault());
			}
		}

		/// <summary>
		/// Goes from the button through its ElementReference to the Page. Table and column names
		/// come from property expressions, so they follow the entity mappings.
		/// </summary>
		private static readonly string PageUniqueIdOfButtonQuery =
			$"SELECT {TableColumn.Factory<Page, Guid>(page => page.UniqueId).FullColumnName} AS Item FROM {TableColumn.Factory<Button, int>(button => button.Id).TableName}" +
			$" INNER JOIN {TableColumn.Factory<ElementReference, int>(reference => reference.Id).TableName} ON {TableColumn.Factory<ElementReference, int>(reference => reference.Id).FullColumnName} = {TableColumn.Factory<Button, int>(button => button.ElementReferenceId).FullColumnName}" +
			$" INNER JOIN {TableColumn.Factory<Page, int>(page => page.Id).TableName} ON {TableColumn.Factory<Page, int>(page => page.Id).FullColumnName} = {TableColumn.Factory<ElementReference, int>(reference => reference.PageId).FullColumnName}" +
			$" WHERE {TableColumn.Factory<Button, Guid>(button => button.UniqueId).FullColumnName} = ?";

		[Ignore]
		public SyncIdentifier SyncIdentifier => new SyncIdentifier(SyncableItemType.ButtonUsageBlock.ToString(), UniqueId.ToString());
		[Ignore]
		public SyncValue SyncValue
		{
			get => new SyncValue(Timestamp, SyncHash);
			// Used by DeepCopy; value.Timestamp is a tick count that is read back as a UTC
			// DateTime.
			private set
			{
				Timestamp = new DateTime(value.Timestamp, DateTimeKind.Utc);
				SyncHash = value.SyncHash;
			}
		}


		public void AddButtonUsage(Button button, bool isModeling, Briteza.Access.AccessMethodType accessMethod)
		{
			// Only the cached list changes, loaded first if needed; nothing is written until Save.
			GetButtonUsages().Add(new ButtonUsage(DateTime.UtcNow, button.UniqueId, isModeling, accessMethod, this));
		}

		public void RemoveUsages(Button button)
		{
			// ToList takes a snapshot because the loop below removes entries from _buttonUsages.
			// When nothing matches, no transaction runs, so no sync value is stamped.
			var usagesToDelete = GetButtonUsages().Where(usage => usage.ButtonUniqueId == button.UniqueId).ToList();
			if (usagesToDelete.Count == 0)
			{
				return;
			}
			PerformSaveTransaction(() => {
				foreach (var buttonUsage in usagesToDelete)
				{
					// Stops at the first failed delete; returning false makes
					// PerformSaveTransaction throw and restore the list snapshot, undoing removals
					// already made from the cache.
					if (!buttonUsage.Remove())
					{
						return false;
					}
					_buttonUsages.Remove(buttonUsage);
				}
				return true;
			});
		}

		public void RemoveUsages(Page page)
		{
			// Each button gets its own transaction and its own sync stamp.
			foreach (var b in page.Buttons)
			{
				RemoveUsages(b);
			}
		}

		private static readonly OneToManyQuery<ButtonUsageBlock, ButtonUsage> ButtonUsagesQuery =
			new OneToManyQuery<ButtonUsageBlock, ButtonUsage>(p => p.ButtonUsages);

		private List<ButtonUsage> GetButtonUsages()
		{
			if (_buttonUsages == null)
			{
				_buttonUsages = PageSet.Execute(db => ButtonUsagesQuery.Execute(db, this).ToList());
			}
			return _buttonUsages;
		}

		private void SetButtonUsages(IEnumerable<ButtonUsage> buttonUsages)
		{
			// The given sequence is copied; null resets the cache so the next read reloads from
			// the database.
			_buttonUsages = buttonUsages != null ? new List<ButtonUsage>(buttonUsages) : null;
		}

		/// <summary>
		/// Makes an unsaved copy with rebuilt usages. For a different page set the UniqueId and
		/// sync value are carried over. In the same page set the copy keeps its constructor-made
		/// UniqueId, which equals the original's because StartTime is the same, and a default sync
		/// value.
		/// </summary>
		public ButtonUsageBlock DeepCopy(PageSet toPageSet = null)
		{
			var blockCopy = new ButtonUsageBlock(toPageSet ?? PageSet, StartTime);
			if (!ReferenceEquals(blockCopy.PageSet, PageSet))
			{
				blockCopy.UniqueId = UniqueId;
				blockCopy.SyncValue = SyncValue;
			}

			// StartTime is copied and ButtonUsages gets the new list; owner, id and sync
			// properties are listed as not copied so the values set above stay.
			CopyMonitor.PerformCopy(this, blockCopy, context => {
				context.Copy(nameof(StartTime));

				var toCopy = new List<ButtonUsage>(this.ButtonUsages.Count);
				foreach (var oldUsage in this.ButtonUsages)
				{
					// Each new usage keeps its original timestamp and flags but belongs to
					// blockCopy and has no stored row yet.
					toCopy.Add(new ButtonUsage(oldUsage.Timestamp, oldUsage.ButtonUniqueId, oldUsage.Modeling, oldUsage.AccessMethod, blockCopy));
				}
				context.Set(nameof(ButtonUsages), toCopy);

				context.DontCopy(nameof(PageSet));
				context.DontCopy(nameof(Id));
				context.DontCopy(nameof(UniqueId));
				context.DontCopy(nameof(Timestamp));
				context.DontCopy(nameof(SyncHash));
				context.DontCopy(nameof(SyncValue));
				context.DontCopy(nameof(SyncIdentifier));
			});

			return blockCopy;
		}

		private static Guid GuidFromStartTime(DateTime startTime) //expects utc time
		{
			// XORs the ticks with a fixed constant and puts the eight bytes from BitConverter into
			// the first half of the Guid, leaving the last eight bytes zero, so equal ticks always
			// give an equal Guid.
			long salt = 10242018;
			long combined = salt ^ startTime.Ticks;
			var result = new byte[16];
			BitConverter.GetBytes(combined).CopyTo(result, 0);
			return new Guid(result);
		}

		public bool Save(bool bSaveChildren = true)
		{
			return PerformSaveTransaction(() => DoSave(bSaveChildren));
		}

		private bool DoSave(bool bSaveChildren)
		{
			if (PageSet == null)
			{
				return false;
			}

			// Insert fills Id from the AutoIncrement key, which the sync stamping in
			// PerformSaveTransaction then checks.
			if (Id != 0)
			{
				var rowsAffected = PageSet.Execute(db => db.Update(this));
				if (rowsAffected == 0)
				{
					return false;
				}
			}
			else
			{
				var rowsAffected = PageSet.Execute(db => db.Insert(this));
				if (rowsAffected == 0)
				{
					return false;
				}
			}

			if (bSaveChildren)
			{
				// Each usage is saved on its own; the first failure returns false, which makes the
				// whole transaction roll back.
				foreach (var item in ButtonUsages)
				{
					if (!item.Save())
					{
						return false;
					}
				}
			}

			return true;
		}

		public bool Remove()
		{
			// A block that was never stored has nothing to delete, so no transaction or sync stamp
			// happens.
			if (Id == 0)
			{
				return true;
			}

			return PerformSaveTransaction(DoRemove);
		}

		private bool DoRemove()
		{
			if (PageSet == null)
			{
				return false;
			}

			// Any stops at the first usage whose Remove fails, so later usages are not tried and
			// the failure rolls back the transaction.
			var atLeastOneChildRemoveFailed = ButtonUsages.Any(usage => !usage.Remove());

			if (atLeastOneChildRemoveFailed)
			{
				return false;
			}

			_buttonUsages.Clear();

			if ((Id != 0) && (PageSet.Execute(db => db.Delete(this)) == 0))
			{
				return false;
			}

			// A later Save on this object would insert it again as a new row.
			Id = 0;
			return true;
		}

		/// <summary>
		/// Returns true or throws; it never returns false. A nested call just runs the work. The
		/// outer call snapshots Id and a copy of the list, runs the work in RunInTransaction, and
		/// turns a false result into an exception so the transaction rolls back.
		/// </summary>
		public bool PerformSaveTransaction(Func<bool> saveTransaction)
		{
			if (_inSaveTransaction)
			{
				return saveTransaction();
			}

			_inSaveTransaction = true;
			var idBefore = Id;
			// ToList makes a separate copy, so mutations made during the work do not reach the
			// snapshot; an unloaded list stays null.
			var usagesBefore = _buttonUsages?.ToList();

			try
			{
				PageSet.Execute(db => {
					db.RunInTransaction(() => {
						bool wasStored = (Id != 0);
						if (!saveTransaction())
						{
							throw new Exception($"Saving block {StartTime} failed.");
						}

						bool wasSaved = (Id != 0);
						// Stamps when the block had a row before or has one now. A removal (id to
						// zero) is then recorded as deleted and an insert (zero to id) as new. A
						// block with a row neither before nor after has nothing to stamp.
						if (wasStored || wasSaved)
						{
							UpdateSyncValue(new SyncValue(DateTime.UtcNow));
							PageSet.UpdateSyncValue(new SyncValue(DateTime.UtcNow));
						}
					});
				});
			}
			catch (Exception)
			{
				// The transaction was rolled back, so the id and the usage list are put back to
				// match it. The failure still reaches the caller as an exception.
				Id = idBefore;
				_buttonUsages = usagesBefore;
				throw;
			}
			finally
			{
				// Cleared even when the work threw, so later calls open their own transaction.
				_inSaveTransaction = false;
			}

			return true;
		}

		private static readonly TableColumn TimestampTableColumn =
			TableColumn.Factory<ButtonUsageBlock, DateTime>(block => block.Timestamp);
		private static readonly TableColumn SyncHashTableColumn =
			TableColumn.Factory<ButtonUsageBlock, long>(block => block.SyncHash);
		private static readonly TableColumn IdTableColumn =
			TableColumn.Factory<ButtonUsageBlock, int>(block => block.Id);

		private static readonly string UpdateSyncValueQuery =
			$"UPDATE {TimestampTableColumn.TableName} SET {TimestampTableColumn} = ?, {SyncHashTableColumn} = ? WHERE {IdTableColumn} = ?";

		/// <summary>
		/// Sets the in-memory value and, while the block still has an Id, writes the timestamp
		/// ticks and hash straight into its row with a prepared statement. It then records a
		/// SyncData entry, marked deleted when Id is zero.
		/// </summary>
		public void UpdateSyncValue(SyncValue syncValue)
		{
			SyncValue = syncValue;
			var deleted = Id == 0;

			PageSet.Execute(db => {

				if (!deleted)
				{
					var statement = db.Platform.SQLiteApi.Prepare2(db.Handle, UpdateSyncValueQuery);

					// If preparing fails, the row update is skipped but the SyncData entry is
					// still written.
					if (statement != null)
					{
						db.Platform.SQLiteApi.BindInt64(statement, 1, SyncValue.Timestamp);
						db.Platform.SQLiteApi.BindInt64(statement, 2, SyncValue.SyncHash);
						db.Platform.SQLiteApi.BindInt(statement, 3, Id);
						db.Platform.SQLiteApi.Step(statement);
						db.Platform.SQLiteApi.Finalize(statement);
					}
				}

				SyncData.Update(db, SyncData.Factory(this, deleted));
			});
		}
	}
}
