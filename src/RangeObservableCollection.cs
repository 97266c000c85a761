/*
 * A collection that can batch additions and mute change events. AddRange into an empty collection
 * raises one Reset instead of one Add per item, while adding to a non-empty collection raises the
 * usual per-item events. ClearWithoutNotification leaves events muted until EnableNotifications or
 * a later AddRange turns them back on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Melratra
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// While true, OnCollectionChanged drops every event, so bound views go stale until a Reset
        /// (for example, from Refresh) is raised.
        /// </summary>
        private bool _suppressNotification = false;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
                base.OnCollectionChanged(e);
        }

        public void AddRange(IEnumerable<T> list)
        {
            int iInitialCount = this.Count;
            if (list == null)
                throw new ArgumentNullException("list");

            // Events are muted only when starting from zero items, since a single Reset can stand
            // in for all the adds only then.
            if (iInitialCount == 0)
                _suppressNotification = true;

            foreach (T item in list)
            {
                this.Add(item);
            }
            // Suppression is cleared even when it was set earlier by DisableNotifications or
            // ClearWithoutNotification.
            _suppressNotification = false;

            if (iInitialCount == 0)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Refresh()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void ClearWithoutNotification()
        {
            _suppressNotification = true;
            this.Clear();
        }

        public void EnableNotifications()
        {
            _suppressNotification = false;
        }

        public void DisableNotifications()
        {
            _suppressNotification = true;
        }
    }
}
