// Stand-in for ESBasic (the maker's closed library): a thread-safe keyed registry that keeps insertion order.
using System.Collections.Generic;
using System.Linq;

namespace ESBasic.ObjectManagement.Managers
{
    public class ObjectManager<TKey, TObject>
    {
        private readonly object locker = new object();
        private readonly Dictionary<TKey, TObject> dic = new Dictionary<TKey, TObject>();
        private readonly List<TKey> keys = new List<TKey>();

        public int Count
        {
            get { lock (this.locker) { return this.dic.Count; } }
        }

        /// <summary>
        /// 加入或替换。
        /// </summary>
        public void Add(TKey key, TObject obj)
        {
            lock (this.locker)
            {
                if (!this.dic.ContainsKey(key))
                {
                    this.keys.Add(key);
                }
                this.dic[key] = obj;
            }
        }

        public TObject Get(TKey key)
        {
            lock (this.locker)
            {
                TObject obj;
                return this.dic.TryGetValue(key, out obj) ? obj : default(TObject);
            }
        }

        public bool Contains(TKey key)
        {
            lock (this.locker) { return this.dic.ContainsKey(key); }
        }

        public bool ExistsByKey(TKey key)
        {
            return this.Contains(key);
        }

        public void Remove(TKey key)
        {
            lock (this.locker)
            {
                if (this.dic.Remove(key))
                {
                    this.keys.Remove(key);
                }
            }
        }

        public void RemoveByValue(TObject obj)
        {
            lock (this.locker)
            {
                foreach (TKey key in this.keys.Where(k => object.Equals(this.dic[k], obj)).ToList())
                {
                    this.dic.Remove(key);
                    this.keys.Remove(key);
                }
            }
        }

        public void Clear()
        {
            lock (this.locker)
            {
                this.dic.Clear();
                this.keys.Clear();
            }
        }

        public List<TObject> GetAll()
        {
            lock (this.locker) { return this.keys.Select(k => this.dic[k]).ToList(); }
        }

        public List<TKey> GetKeyList()
        {
            lock (this.locker) { return new List<TKey>(this.keys); }
        }

        public Dictionary<TKey, TObject> ToDictionary()
        {
            lock (this.locker) { return this.keys.ToDictionary(k => k, k => this.dic[k]); }
        }
    }
}
