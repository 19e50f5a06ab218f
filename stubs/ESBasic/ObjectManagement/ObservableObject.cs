// Stand-in for ESBasic (the maker's closed library): an observable list (bound to WPF lists) with find, sort and sorted insert.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ESBasic.ObjectManagement
{
    public class ObservableObject<T> : ObservableCollection<T>
    {
        public ObservableObject()
        {
        }

        public ObservableObject(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>
        /// 第一个满足条件的对象，没有时为 default(T)。
        /// </summary>
        public T Find(Predicate<T> match)
        {
            foreach (T item in this.Items)
            {
                if (match(item))
                {
                    return item;
                }
            }
            return default(T);
        }

        public bool Contains(Predicate<T> match)
        {
            foreach (T item in this.Items)
            {
                if (match(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 稳定排序，完成后通知视图整体刷新。
        /// </summary>
        public void Sort(Comparison<T> comparison)
        {
            this.CheckReentrancy();
            List<T> list = new List<T>(this.Items);
            List<KeyValuePair<int, T>> indexed = new List<KeyValuePair<int, T>>();
            for (int i = 0; i < list.Count; i++)
            {
                indexed.Add(new KeyValuePair<int, T>(i, list[i]));
            }
            indexed.Sort((a, b) =>
            {
                int r = comparison(a.Value, b.Value);
                return r != 0 ? r : a.Key.CompareTo(b.Key);
            });
            this.Items.Clear();
            foreach (KeyValuePair<int, T> pair in indexed)
            {
                this.Items.Add(pair.Value);
            }
            this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// 插在第一个排在它后面的对象之前（列表已按 comparison 排好序时，插入后仍有序）。
        /// </summary>
        public void InsertObjectBySort(T item, Comparison<T> comparison)
        {
            int index = 0;
            while (index < this.Count && comparison(this[index], item) <= 0)
            {
                index++;
            }
            this.Insert(index, item);
        }
    }
}
