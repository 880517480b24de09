/*
 * Places one element on a page layout's grid with a position, span and visibility flag, and stores
 * that placement as a SQLite.Net row keyed to its layout and its element reference. Factory builds
 * placements and swaps a PersistedElement for its ElementReference, so such elements are stored
 * through their reference. The element is not a stored column: Element loads it lazily from the
 * owning layout's page by ElementReferenceId. Save and Remove run inside the page's save
 * transaction and act only when the element is an ElementReference. DoSave writes the layout and
 * the reference first, so their ids exist before this row is written.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using Snap.Core.Common;
using Snap.Core.DataModel;

namespace Snap.Core.EntityModel
{
    public class ElementPlacement : ISelectable, ISpanable, IPersistable, INotifyPropertyChanged
    {
        private bool _selected;
        private IElement _element;
        private int _id;
        private GridPosition _gridPosition;
        private bool _visible;
        private int _elementReferenceId;
        private int _pageLayoutId;
        private PageLayout _pageLayout;
        /// <summary>
        /// Defaults to a 1x1 span, so a placement covers one cell until another span is set.
        /// </summary>
        private GridSpan _gridSpan = new GridSpan(1, 1);

        /// <summary>
        /// Public parameterless constructor, used by the Factory object initializers and needed by
        /// SQLite.Net to build instances from rows it reads.
        /// </summary>
        public ElementPlacement()
        {
        }

        /// <summary>
        /// True iff this ElementPlacement instance is selected.
        /// </summary>
        [Ignore]
        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (_selected == value)
                {
                    return;
                }

                _selected = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        [Ignore]
        public IElement Element
        {
            // With no element cached, the element is looked up on PageLayout.Page by
            // ElementReferenceId and cached. This needs PageLayout to be set, and a lookup that
            // yields null is repeated on the next read.
            get { return _element ?? (_element = PageLayout.Page.GetElement(ElementReferenceId)); }
            private set
            {
                if (Equals(_element, value))
                {
                    return;
                }

                _element = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        [Ignore]
        public GridRect GridRect => new GridRect(GridPosition, GridSpan);

        /// <summary>
        /// Creates a new instance with the specified parameters.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="gridPosition"></param>
        /// <param name="visible"></param>
        /// <returns></returns>
        public static ElementPlacement Factory(IElement element, GridPosition gridPosition, bool visible = true)
        {
            return Factory(element, gridPosition, GridSpan.Unit, visible);
        }

        /// <summary>
        /// Creates a new instance that  represents the specfied element, gridPosition, gridSpan, and visibility.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="gridPosition"></param>
        /// <param name="gridSpan"></param>
        /// <param name="visible"></param>
        /// <returns></returns>
        public static ElementPlacement Factory(IElement element, GridPosition gridPosition, GridSpan gridSpan, bool visible = true)
        {
            // A PersistedElement is replaced by its ElementReference, the only element type that
            // Save and Remove will write.
            if (element is PersistedElement persistedElement)
            {
                element = persistedElement.ElementReference;
            }

            // The initializer goes through the private setters; no handler can be attached yet, so
            // nothing is notified.
            return new ElementPlacement()
            {
                Element = element,
                GridPosition = gridPosition,
                GridSpan = gridSpan,
                Visible = visible
            };
        }

        /// <summary>
        /// Sets the PageLayout for this instance.
        /// </summary>
        /// <param name="pageLayout"></param>
        public void __InternalSetPageLayout(PageLayout pageLayout)
        {
            // The __InternalSet methods expose the private setters so change notification still
            // runs; none of them saves anything.
            PageLayout = pageLayout;
        }

        /// <summary>
        /// Sets the GridPosition for this instance.
        /// </summary>
        /// <param name="gridPosition"></param>
        public void __InternalSetGridPosition(GridPosition gridPosition)
        {
            GridPosition = gridPosition;
        }

        /// <summary>
        /// Sets the Visible state for this instance.
        /// </summary>
        /// <param name="visible"></param>
        public void __InternalSetVisible(bool visible)
        {
            Visible = visible;
        }

        /// <summary>
        /// Sets the Element for this instance.
        /// </summary>
        /// <param name="element"></param>
        public void __InternalSetElement(IElement element)
        {
            Element = element;
        }


        /// <summary>
        /// Sets the grid span for this instance.
        /// </summary>
        /// <param name="gridSpan"></param>
        public void __InternalSetGridSpan(GridSpan gridSpan)
        {
            GridSpan = gridSpan;
        }

        #region Persisted Properties

        /// <summary>
        /// Auto-increment primary key of this instance.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id
        {
            get { return _id; }
            private set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public GridPosition GridPosition
        {
            get { return _gridPosition; }
            private set {
                if (Equals(_gridPosition, value))
                {
                    return;
                }

                _gridPosition = value;
                // GridRect is computed from position and span, so its change is announced as well;
                // the GridSpan setter does the same.
                OnPropertyChanged(nameof(GridRect));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True iff this instance should be rendered.
        /// Not visible elements may still take up space.
        /// </summary>
        public bool Visible
        {
            get { return _visible; }
            private set
            {
                if(_visible == value)
                {
                    return;
                }

                _visible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Foreign-key reference to an instance of <see cref="ElementReference"/>.
        /// </summary>
        public int ElementReferenceId
        {
            get { return _elementReferenceId; }
            private set
            {
                if(_elementReferenceId == value)
                {
                    return;
                }

                _elementReferenceId = value;
                // Element depends on this id through the lazy load, so listeners are told to read
                // it again.
                OnPropertyChanged(nameof(Element));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// See <see cref="PageLayout.Id"/>.
        /// </summary>
        [ForeignKey(typeof(PageLayout))]
        public int PageLayoutId
        {
            get { return _pageLayoutId; }
            private set
            {
                if (_pageLayoutId == value)
                {
                    return;
                }

                _pageLayoutId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Owning <see cref="PageLayout"/> implementation.
        /// </summary>
        [ManyToOne]
        public PageLayout PageLayout
        {
            get { return _pageLayout; }
            private set
            {
                if (Equals(_pageLayout, value))
                {
                    return;
                }

                _pageLayout = value;
                OnPropertyChanged(nameof(Element));
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        [NotNull]
        public GridSpan GridSpan
        {
            get { return _gridSpan; }
            private set
            {
                if (Equals(_gridSpan, value))
                {
                    return;
                }

                _gridSpan = value;
                OnPropertyChanged(nameof(GridRect));
                OnPropertyChanged();
            }
        }

        #endregion Persisted Properties

        #region Persistence

        /// <inheritdoc />
        public bool Save(bool bSaveChildren = true)
        {
            // We only support persisting instances whos Element type is ElementReference.
            if (!(Element is ElementReference elementReference))
            {
                // Placements of other element types have nothing to store, so saving reports
                // success.
                return true;
            }

            // See PageLayout.FactoryAddElementOperation and the inverse operation
            return elementReference.Page?.PerformSaveTransaction(DoSave) ?? false;
        }

        /// <inheritdoc />
        public bool Remove()
        {
            // Id 0 means the row was never inserted, so there is nothing to delete.
            if(Id == 0)
            {
                return true;
            }

            // We only support persisting instances whos Element type is ElementReference.
            if (!(Element is ElementReference elementReference))
            {
                return true;
            }

            // See PageLayout.FactoryAddElementOperation and the inverse operation
            return elementReference.Page?.PerformSaveTransaction(DoRemove) ?? false;
        }

        /// <summary>
        /// Reached only through Save, inside the page's save transaction. A reference with no page
        /// makes Save return false before this runs.
        /// </summary>
        private bool DoSave()
        {
            if (!(Element is ElementReference elementReference))
            {
                return true;
            }

            // An unsaved layout is saved together with its children instead, and that result is
            // returned without running the steps below.
            if (PageLayout.Id == 0)
            {
                return PageLayout.Save(true);
            }

            // Copies the layout key into the foreign key column before the row is written.
            PageLayoutId = PageLayout.Id;
            // A new reference is saved first so it has an Id to store in ElementReferenceId. If
            // that save fails, the placement is not written.
            if (elementReference.Id == 0 && !elementReference.Save(true))
            {
                return false;
            }
            ElementReferenceId = elementReference.Id;

            // Id 0 selects Insert, which fills the AutoIncrement Id; otherwise Update rewrites the
            // existing row by primary key. Either call is run on the page set's connection, and 0
            // affected rows is reported as failure.
            if (Id == 0)
            {
                if (((IConnectionOwner<SQLiteConnection>)PageLayout.Page.PageSet).Execute(db => db.Insert(this) == 0))
                    return false;
            }
            else
            {
                if (((IConnectionOwner<SQLiteConnection>)PageLayout.Page.PageSet).Execute(db => db.Update(this) == 0))
                    return false;
            }

            return true;
        }

        private bool DoRemove()
        {
            // Deletes by primary key; when 0 rows are affected, failure is returned and the ids
            // are left unchanged.
            if (((IConnectionOwner<SQLiteConnection>)PageLayout.Page.PageSet).Execute(db => db.Delete(this) == 0))
                return false;

            // Resetting Id and PageLayoutId marks the object unsaved, so a later Remove returns
            // early and a later Save inserts a new row.
            Id = 0;
            PageLayoutId = 0;

            return true;
        }
        #endregion Persistence

        #region Events
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc />
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Through CallerMemberName, a setter calling OnPropertyChanged() passes its own
            // property name.
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <inheritdoc />
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
        #endregion Events
    }
}
