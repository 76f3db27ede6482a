using lordaTra.Data;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using System;

namespace lordaTra.Data
{
    /// <summary>
    /// Items are keyed by Id. An item with Id 0 or below is given the next Id when inserted.
    /// </summary>
    [Serializable]
    public abstract class AutoIncrementCollection<T> where T : class, IIdentifiable
    {
        /// <summary>
        /// KeyedCollection indexes items by key, so an item's Id must not change while it is
        /// inside, or key lookups miss it.
        /// </summary>
        [Serializable]
        private class InnerCollection : KeyedCollection<long, T>
        {

            protected override long GetKeyForItem(T item)
            {
                return item.Id;
            }
        }

        /// <summary>
        /// Abstract so the derived class supplies storage. XmlIgnore keeps both out of XML output.
        /// </summary>
        [XmlIgnore]
        public abstract long NextId { get; set; }

        [XmlIgnore]
        public abstract System.Collections.ObjectModel.KeyedCollection<long, T> Collection { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AutoIncrementCollection()
        {
            // Calls abstract setters from the base constructor, so overrides must not depend on
            // their own constructor having run. Ids start at 1.
            this.NextId = 1;
            this.Collection = new InnerCollection();
        }

        /// <summary>
        /// The int indexer works by position and the long indexer by key. An int argument picks
        /// this one.
        /// </summary>
        public T this[int index]
        {
            get { return ((Collection<T>)Collection)[index]; }
            set
            {
                // Items are never replaced in place. Use Remove and then Insert.
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// 指定されたキーの要素を返す
        /// </summary>
        /// <param name="key">有るかどうか調べるキー</param>
        /// <returns>
        /// 指定されたキーに一致するキーが存在しないとき null を返す
        /// </returns>
        public T TryGet(long key)
        {
            if (!this.Contains(key))
            {
                return null;
            }
            return this[key];
        }

        /// <summary>
        /// 指定したキーに対応する値を取得する
        /// </summary>
        /// <param name="key">取得するオブジェクトのキー</param>
        /// <returns>指定したキーに対応する値</returns>
        /// <exception cref="KeyNotFoundException">キーが見つからなかったとき。</exception>
        public T this[long key]
        {
            // Throws KeyNotFoundException when no item has this key. TryGet returns null instead.
            get { return Collection[key]; }
        }



        /// <summary>
        /// 格納している要素の数を取得する
        /// </summary>
        /// <returns>格納している要素の数</returns>
        public int Count
        {
            get { return Collection.Count; }
        }

        /// <summary>
        /// ICollection オブジェクトが読み取り専用かどうかを判断する
        /// </summary>
        /// <returns>ICollection オブジェクトが読み取り専用である場合は true。それ以外の場合は false</returns>
        public bool IsReadOnly
        {
            get { return false; }
        }


        /// <summary>
        /// オブジェクトをコレクションの末尾に追加する
        /// </summary>
        /// <param name="item">コレクションの末尾に追加するオブジェクト</param>
        /// <exception cref="InvalidOperationException" accessor="get">item が null であるとき</exception>
        /// <exception cref="InvalidOperationException" accessor="get">Itemのプロパティが不正であるとき</exception>
        public void Add(T item)
        {
            // Goes through Insert, so the same checks and Id assignment apply.
            this.Insert(this.Count, item);
        }

        /// <summary>
        /// コレクションからすべての要素を削除する
        /// </summary>
        public void Clear()
        {
            // Unlike Insert and the Remove methods, Clear does not call OnCollectionChanged.
            lock (this.Collection)
            {
                this.Collection.Clear(); 
            }
        }

        /// <summary>
        /// オブジェクトの格納を検索する
        /// </summary>
        /// <param name="item">検索するオブジェクト</param>
        /// <returns>値が格納されている場合は true。それ以外の場合は false</returns>
        public bool Contains(T item)
        {
            return this.Collection.Contains(item);
        }

        /// <summary>
        /// コレクション内に指定したキーの要素を含むかどうかを判断する
        /// </summary>
        /// <param name="key">有るかどうか調べるキー</param>
        /// <returns>
        /// 要素の中に指定されたキーを持つ要素が含まれていれば、true。それ以外は false
        /// </returns>
        public bool Contains(long key)
        {
            return this.Collection.Contains(key);
        }

        /// <summary>
        /// コレクションの要素を指定した配列インデックスから始まる配列インデックスにコピーする
        /// </summary>
        /// <param name="array">コレクション から要素がコピーされる 1 次元の配列</param>
        /// <param name="arrayIndex">指定した配列の arrayIndex 番目のインデックスから要素のコピーが始まる</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (this.Collection)
            {
                this.Collection.CopyTo(array, arrayIndex);
            }
        }


        /// <summary>
        /// コレクション内のオブジェクトの反復処理をサポートする列挙子を返す
        /// </summary>
        /// <returns>
        /// コレクション内のオブジェクトの反復処理をサポートする列挙子
        /// </returns>
        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            // 取得はそのまま返す
            return this.Collection.GetEnumerator();
        }


        /// <summary>
        /// コレクションで指定したオブジェクトを検索し、最初に見つかった箇所の配列ベースのインデックス`0`を返す
        /// </summary>
        /// <param name="item">検索するオブジェクト</param>
        /// <returns>
        /// 指定したオブジェクトが存在する場合は 0 から始まる配列インデックス番号。
        /// 見つからない場合は -1
        /// </returns>
        public int IndexOf(T item)
        {
            return this.Collection.IndexOf(item);
        }

        /// <summary>
        /// 指定したインデックスの位置にオブジェクトを挿入する
        /// </summary>
        /// <param name="index">item を挿入するインデックス</param>
        /// <param name="item">挿入するオブジェクト</param>
        /// <exception cref="InvalidOperationException">item が null であるとき</exception>
        /// <exception cref="InvalidOperationException">Itemのプロパティが不正であるとき</exception>
        public void Insert(int index, T item)
        {
            lock (this.Collection)
            {
                // Rejects null, a positive Id already present, or an item IsDuplicated flags. A
                // positive Id not yet present is kept, and NextId moves past it.
                if (item == null || ((0 < item.Id) && this.Collection.Contains(item.Id)) ||
                    this.IsDuplicated(item)
                    )
                {
                    throw new InvalidOperationException();
                }
                // The Id is written into the caller's object. For example, with NextId 5 an item
                // with Id 0 gets 5, and NextId becomes 6.
                if (item.Id <= 0)
                {
                    item.Id = this.NextId++;
                }
                this.NextId = Math.Max(this.NextId, item.Id + 1);

                // The index must be 0 to Count, otherwise it throws before OnCollectionChanged.
                this.Collection.Insert(index, item);
            }

            // Called outside the lock, so handlers can call back into the collection.
            this.OnCollectionChanged();
        }

        /// <summary>
        /// A hook for derived classes. It runs after Insert, after a Remove that removed something,
        /// and after RemoveAt.
        /// </summary>
        protected virtual void OnCollectionChanged()
        {
        }

        /// <summary>
        /// 指定したキーを持つ要素をコレクションから削除する
        /// </summary>
        /// <param name="item">削除する要素</param>
        /// <returns>
        /// 指定されたキーを持つ要素が Collection コレクションに正常に削除された場合は true。
        /// それ以外の場合は false。また、指定されたキーを持つ要素が元の Collection コレクション内に見つからなかった場合も false を返す。
        /// </returns>
        public bool Remove(T item)
        {
            bool isRemove = false;
            lock (this.Collection)
            {
                isRemove = this.Collection.Remove(item);
            }
            // The hook runs only when an item was actually removed.
            if (isRemove)
            {
                this.OnCollectionChanged();
            }
            return isRemove;
        }

        /// <summary>
        /// 指定したキーを持つ要素をコレクションから削除する
        /// </summary>
        /// <param name="key">削除対象のキー</param>
        /// <returns>
        /// 指定されたキーを持つ要素が Collection コレクションに正常に削除された場合は true。
        /// それ以外の場合は false。また、指定されたキーを持つ要素が元の Collection コレクション内に見つからなかった場合も false を返す。
        /// </returns>
        public bool Remove(long key)
        {
            bool isRemove = false;
            lock (this.Collection)
            {
                isRemove = this.Collection.Remove(key);
            }
            // Same rule as Remove(T): a missing key returns false and raises nothing.
            if (isRemove)
            {
                this.OnCollectionChanged();
            }
            return isRemove;
        }

        /// <summary>
        /// コレクションの指定したインデックスにある要素を削除する
        /// </summary>
        /// <param name="index">削除する要素のインデックス（0 から始まる）</param>
        public void RemoveAt(int index)
        {
            lock (this.Collection)
            {
                // An out-of-range index throws here, before OnCollectionChanged.
                this.Collection.RemoveAt(index); 
            }
            this.OnCollectionChanged();
        }


        /// <summary>
        /// Override to reject items by content. It runs under the lock, before any Id is assigned.
        /// </summary>
        protected virtual bool IsDuplicated(T item)
        {
            return false;
        }
    }

    /// <summary>
    /// Both overrides are plain auto-properties, filled by the base constructor.
    /// </summary>
    public class DeviceCollection : AutoIncrementCollection<Device>
    {
        public override long NextId { get; set; }

        public override KeyedCollection<long, Device> Collection { get; set; }
    }
}
