namespace PelsaVik.WindowsPresentation.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Defines the group item.</summary>
    public class RadialMenuGroup : RadialMenuGroupBase, IList
    {
        /// <summary>
        /// Children are kept in insertion order; that order is what the menu enumerates.
        /// </summary>
        private readonly List<IRadialMenuItem> _children = new List<IRadialMenuItem>();

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this instance is enabled.</summary>
        /// <value><see langword="true" /> if this instance is enabled; otherwise, <see langword="false" />.</value>
        public override bool IsEnabled
        {
            get
            {
                // An empty group is disabled, so a group only becomes usable once it holds at
                // least one entry.
                return HasChildren;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has children.</summary>
        /// <value><see langword="true" /> if this instance has children; otherwise, <see langword="false" />.</value>
        public override bool HasChildren
        {
            get
            {
                return _children.Count > 0;
            }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that iterates through the sub items.</summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion

        #region ICollection Members

        /// <summary>
        /// Copies the elements to another array.</summary>
        /// <param name="array">
        /// The one-dimensional <see cref="T:System.Array" /> that is the destination of the elements copied from value
        /// <see cref="T:System.Collections.ICollection" />. The <see cref="T:System.Array" /> must have zero-based indexing.</param>
        /// <param name="index">The zero-based index in a specified array at which copying begins.</param>
        public void CopyTo(Array array, int index)
        {
            ((IList)_children).CopyTo(array, index);
        }

        /// <summary>
        /// Gets the number of arrays contained in the <see cref="T:ICollection" />.</summary>
        public int Count
        {
            get
            {
                return _children.Count;
            }
        }

        /// <summary>
        /// Gets an object that synchronizes access to the <see cref="T:System.Collections.ICollection" />.</summary>
        public object SyncRoot
        {
            get
            {
                return ((ICollection)_children).SyncRoot;
            }
        }

        /// <summary>
        /// Gets a value indicating whether access to the <see cref="T:System.Collections.ICollection" /> is synchronized (thread safe).</summary>
        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region IList Members

        /// <summary>
        /// Adds the specified item to children.</summary>
        /// <param name="value">The item.</param>
        /// <returns>A <see cref="System.Int32"/> that contains the index where the value was inserted. -1 if the item is not a <see cref="IRadialMenuItem"/>.</returns>
        public int Add(object value)
        {
            // Values that are not IRadialMenuItem are ignored and reported as -1, as IList allows.
            var item = value as IRadialMenuItem;
            if (item != null)
            {
                // The group subscribes to each child's Executing event so it can track which child
                // ran last.
                _children.Add(item);
                NotifyOfCountChange();
                item.Executing += SubItemExecuting;
                item.HasParent = true;
                // When the same item is added twice, this returns the index of its first
                // occurrence rather than the new slot.
                return _children.IndexOf(item);
            }

            return -1;
        }

        /// <summary>
        /// Determines whether the specified value is in children.</summary>
        /// <param name="value">The value.</param>
        /// <returns><see langword="true" /> if this instance is contains the specified value; otherwise, <see langword="false" />.</returns>
        public bool Contains(object value)
        {
            // A value of another type becomes null here, so it is only found if a null entry is
            // stored.
            return _children.Contains(value as IRadialMenuItem);
        }

        /// <summary>
        /// Clears the collection.</summary>
        public void Clear()
        {
            foreach (var child in _children)
            {
                child.Executing -= SubItemExecuting;
                child.HasParent = false;
            }

            _children.Clear();
            NotifyOfCountChange();
        }

        /// <summary>
        /// Gets the index of the specified value.</summary>
        /// <param name="value">The value.</param>
        /// <returns>index of the specified value if found in the collection otherwise -1.</returns>
        public int IndexOf(object value)
        {
            // Returns -1 for values of another type or values not in the list.
            return _children.IndexOf(value as IRadialMenuItem);
        }

        /// <summary>
        /// Inserts the specified index.</summary>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        public void Insert(int index, object value)
        {
            var item = value as IRadialMenuItem;
            if (item != null)
            {
                // Throws ArgumentOutOfRangeException for an index below zero or above Count.
                _children.Insert(index, item);
                // Inserted items are wired to the group the same way as added ones, so they can
                // become the active item.
                item.Executing += SubItemExecuting;
                item.HasParent = true;
                NotifyOfCountChange();
            }
        }

        /// <summary>
        /// Removes the specified value.</summary>
        /// <param name="value">The value.</param>
        public void Remove(object value)
        {
            var item = value as IRadialMenuItem;
            if (item != null)
            {
                // The remaining steps run only when the item was actually found, so removing an
                // unknown item changes nothing.
                if (_children.Remove(item))
                {
                    // Unsubscribing keeps a removed item from changing this group's active item
                    // later.
                    item.Executing -= SubItemExecuting;
                    item.HasParent = false;
                    // The active item is cleared on any successful removal, even when the removed
                    // item was not the active one.
                    ActiveItem = null;
                    NotifyOfCountChange();
                }
            }
        }

        /// <summary>
        /// Removes at the specified index.</summary>
        /// <param name="index">The index.</param>
        public void RemoveAt(int index)
        {
            // Throws ArgumentOutOfRangeException for an index outside the list.
            IRadialMenuItem value = _children[index];
            if (value != null)
            {
                // Routing through Remove gives the same unsubscribe and notify steps; with
                // duplicates, Remove drops the first equal entry.
                Remove(value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="System.Object"/> at the specified index.</summary>
        /// <value>
        /// The <see cref="object"/> at the specified index.</value>
        public object this[int index]
        {
            get
            {
                return _children[index];
            }

            set
            {
                // Values that are not IRadialMenuItem leave the slot unchanged.
                var item = value as IRadialMenuItem;
                if (item != null)
                {
                    IRadialMenuItem old = _children[index];
                    old.Executing -= SubItemExecuting;
                    old.HasParent = false;
                    _children[index] = item;
                    item.Executing += SubItemExecuting;
                    item.HasParent = true;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.IList" /> has a fixed size.</summary>
        public override bool IsFixedSize
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the active enumerator.</summary>
        /// <returns>The active <see cref="T:System.Collections.IEnumerator" />.</returns>
        public override IEnumerator<IRadialMenuItem> GetEnumerator()
        {
            return _children.GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Notifies the parent of a count change on the <see cref="_children" /> collection.</summary>
        private void NotifyOfCountChange()
        {
            // Both values depend on the child count, so they are announced after every add,
            // insert, remove or clear.
            this.OnPropertyChanged("IsEnabled");
            this.OnPropertyChanged("HasChildren");
        }

        /// <summary>
        /// Adds the item.</summary>
        /// <param name="item">The item.</param>
        public void Add(IRadialMenuItem item)
        {
            // Null items are skipped, so no null child is ever stored through this overload.
            if (item != null)
            {
                _children.Add(item);
                item.Executing += SubItemExecuting;
                item.HasParent = true;
                NotifyOfCountChange();
            }
        }

        private void SubItemExecuting(object sender, EventArgs e)
        {
            // Whichever child raised Executing becomes the active item; a sender that is not an
            // IRadialMenuItem clears it.
            ActiveItem = sender as IRadialMenuItem;
        }
    }
}
