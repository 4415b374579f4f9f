using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Collections;

namespace System.Windows.Forms 
{
	/// <summary>
	/// Represents a collection of <see cref="StatusReportItem" /> objects.
	/// </summary>
	///<filterpriority>2</filterpriority>
	public class StatusReportItemCollection : CollectionBase, IDisposable
	{
        /// <summary>
        /// The action value is the integer form of CollectionChangeAction; only Insert raises it,
        /// with Add.
        /// </summary>
        public delegate void CollectionChangedHandler(int action, StatusReportItem item);
        public event CollectionChangedHandler CollectionChanged;

        /// <summary>
        /// The owning report that is given to every inserted item and is redrawn whenever the list
        /// changes.
        /// </summary>
        private StatusReport _owner;

        protected void OnCollectionChanged(int action, StatusReportItem item)
        {
            if (CollectionChanged != null) CollectionChanged(action, item);
        }

        #region Methods

		/// <summary>
		/// Initializes a new instance of the <see cref="StatusReportItemCollection" /> class.
		/// </summary>
		public StatusReportItemCollection(StatusReport owner) 
        { 
            // The owner is used in every insert, remove and clear hook, so a null owner would fail
            // later instead of here.
            if (owner == null) throw new ArgumentNullException("owner");
            _owner = owner; 
        }

		/// <summary>
		/// Gets a value indicating whether the collection is read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get 
			{
				return List.IsReadOnly;
			}
		}

		/// <summary>
		/// Gets the <see cref="StatusReportItem"></see> at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the member to get.</param>
		/// <returns>The <see cref="StatusReportItem"></see> at the specified index.</returns>
		[System.Runtime.CompilerServices.IndexerName("Item")]
		public StatusReportItem this[int index]
		{
			get 
			{
				return ((StatusReportItem)(List[index]));
			}
		}

		/// <summary>
		/// Inserts an item into the collection at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index to insert item.</param>
		/// <param name="item">The <see cref="StatusReportItem"></see> object to insert.</param>
		/// <exception cref="System.InvalidCastException">item is not a <see cref="StatusReportItem"></see> object.</exception>
		public void Insert(int index, StatusReportItem item) 
        { 
            List.Insert(index, item);
            // Only Insert raises CollectionChanged; Add, Remove and Clear do not, so listeners see
            // inserts made through this method alone.
            OnCollectionChanged((int)CollectionChangeAction.Add, item);
        }

		/// <summary>
		/// Removes the specified item from the collection.
		/// </summary>
		/// <param name="item">The item to remove from the collection.</param>
		/// <exception cref="System.InvalidCastException">item is not a <see cref="StatusReportItem"></see> object.</exception>
		public void Remove(StatusReportItem item)	
        {
            List.Remove(item);
        }

		/// <overload>
		/// Determines the index in the collection of the specified element.
		/// </overload>
		/// <summary>
		/// Gets a value indicating whether the collection contains a specified item.
		/// </summary>
		/// <param name="item">The item for which to search.</param>
		/// <returns>true if item is contained in the collection; otherwise, false.</returns>
		/// <exception cref="System.InvalidCastException">item is not a <see cref="StatusReportItem"></see> object.</exception>
		public bool Contains(StatusReportItem item)
		{
			return (List.Contains(item));
		}

		/// <summary>
		/// Gets the zero-based <see cref="StatusReportItem"></see> index of a specified <see cref="StatusReportItem"></see>.
		/// </summary>
		/// <param name="item">The StatusReportItem for which to search.</param>
		/// <returns>The zero-based index of the item in the <see cref="StatusReportItem"></see> instance or -1 if the item could not be found in the collection.</returns>
		/// <exception cref="T:System.InvalidCastException">item is not a <see cref="StatusReportItem"></see> object.</exception>
		public int IndexOf(StatusReportItem item)
		{
			return (List.IndexOf(item));
		}

		/// <summary>
		/// Appends an item to this collection.
		/// </summary>
		/// <param name="item">The item to be added to the end of the collection.</param>
		/// <returns>The zero-based index of the added item.</returns>
		/// <exception cref="System.InvalidCastException">item is not a <see cref="StatusReportItem"></see> object.</exception>
		public int Add(StatusReportItem item)
        {
			return (List.Add(item));
        }

        #endregion

		/// <summary>
		/// Gets a value that indicates whether the collection control has a fixed size.
		/// </summary>
		/// <returns>false.</returns>
		public bool IsFixedSize
		{
			get
			{
				return (List.IsFixedSize);
			}
		}

        /// <summary>
        /// The base hooks run for Add and Insert alike, so every item added in either way gets its
        /// Owner set and the report is redrawn.
        /// </summary>
        protected override void OnInsertComplete(int index, object value)
        {
            base.OnInsertComplete(index, value);
            ((StatusReportItem)value).Owner = _owner;
            // The owner is redrawn after every change so that the report shows the current items.
            _owner.Invalidate();
        }
        
        /// <summary>
        /// The Owner of a removed item is left as it is.
        /// </summary>
        protected override void OnRemoveComplete(int index, object value)
        {
            base.OnRemoveComplete(index, value);
            _owner.Invalidate();
        }

        protected override void OnClearComplete()
        {
            base.OnClearComplete();
            _owner.Invalidate();
        }

		#region IEnumerable members

		/// <summary>
		/// Gets a value that indicates whether access to the collection object is synchronized (thread safe).
		/// </summary>
		/// <returns>false.</returns>
		public bool IsSynchronized
		{
			get
			{
				return (List.IsSynchronized);
			}
		}


		/// <summary>
		/// Copies a collection object into the specified array.
		/// </summary>
		/// <param name="array">The location to copy the collection to.</param>
		/// <param name="index">The first index within the collection to be copied.</param>
		public void CopyTo(Array array, int index)
		{
			List.CopyTo(array, index);
		}

		/// <summary>
		/// Gets an object used to synchronize access to the collection object
		/// </summary>
		/// <returns>The collection object itself.</returns>
		public object SyncRoot
		{
			get
			{
				return (List.SyncRoot);
			}
		}

		#endregion

		#region IDisposable members

		/// <summary>
		/// Disposes the items but does not remove them from the list, so disposed items stay in the
		/// collection.
		/// </summary>
		public void Dispose()
		{
			for (int i = 0; i < Count; i++)
				this[i].Dispose();
		}

		#endregion
	}
}
