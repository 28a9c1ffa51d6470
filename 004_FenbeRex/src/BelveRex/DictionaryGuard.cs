/*
 * Wraps a Dictionary<T1,T2> and implements IDictionary by forwarding each call to it, taking a
 * lock on one private object around most operations so that concurrent callers run one at a time.
 * Enumeration copies the entries into a List while holding the lock and returns that list's
 * enumerator, so a loop walks a snapshot instead of the live dictionary. The class carries COM and
 * serialization attributes so it can be exposed through COM and serialized.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections;


//
// IMPORTANT NOTE: this is not a really secure Dictionary Guard as one may get a non locked referance to the dictionary but for convention compliance reasons it will have to do.
//

namespace FenbeRex.BelveRex
{
    [Guid("2BC5C421-0B29-4299-AAD9-5C3F7270D7A8")]
    [ComVisible(true)]
    [ProgId("DictionaryGuard")]
    [Serializable]
    public class DictionaryGuard<T1, T2> :IDictionary<T1,T2>
    {
        private Dictionary<T1, T2> m_DeviceOperationsCmdStr;
        /// <summary>
        /// The single lock object that every locked member takes; it is never handed out, so only
        /// this class locks on it.
        /// </summary>
        private Object m_Guard;

        /// <summary>
        /// Gets or replaces the inner dictionary itself, without taking the lock.
        /// </summary>
        public Dictionary<T1, T2> DeviceOperationsCmdStr
        {
            get { return m_DeviceOperationsCmdStr; }
            set { m_DeviceOperationsCmdStr = value; }
        }

        public DictionaryGuard()
            : base()
        {
            m_DeviceOperationsCmdStr = new Dictionary<T1, T2>();
            m_Guard = new Object();

        }
        public DictionaryGuard(int capacity) 
        {
            m_DeviceOperationsCmdStr = new Dictionary<T1, T2>(capacity);
            m_Guard = new Object();
        }

        /// <summary>
        /// Copies the given entries into a new dictionary, so later changes to the argument do not
        /// reach this instance.
        /// </summary>
        public DictionaryGuard(Dictionary<T1, T2> dictionary)
        {
            m_DeviceOperationsCmdStr = new Dictionary<T1, T2>(dictionary);
            m_Guard = new Object();
        }


        #region IDictionaryMethods

        public void Add(T1 key, T2 value)
        {
            lock (m_Guard)
                m_DeviceOperationsCmdStr.Add(key, value);
        }


        /// <summary>
        /// The result is read under the lock and returned after the lock is released.
        /// </summary>
        public bool ContainsKey(T1 Key)
        {
            bool bConains;

            lock (m_Guard)
                bConains = m_DeviceOperationsCmdStr.ContainsKey(Key);

            return bConains;
        }


        public ICollection<T1> Keys
        {
            get
            {
                return m_DeviceOperationsCmdStr.Keys; 
            }
        }

        public bool Remove(T1 Key)
        {
            lock (m_Guard)
                return  m_DeviceOperationsCmdStr.Remove(Key);
        }

        public bool TryGetValue(T1 key, out T2 value)
        {
            lock (m_Guard)
                return m_DeviceOperationsCmdStr.TryGetValue(key, out value);
        }

        /// <summary>
        /// The lock covers only fetching the dictionary's own value collection, which is then read
        /// by the caller after the lock is released.
        /// </summary>
        public ICollection<T2> Values
        {
            get 
            {
                lock (m_Guard)
                    return m_DeviceOperationsCmdStr.Values;
            }
        }

        /// <summary>
        /// The getter throws KeyNotFoundException for a missing key; the setter adds a new key or
        /// overwrites the value of an existing one.
        /// </summary>
        public T2 this[T1 key]
        {
            get
            {
                lock (m_Guard)
                    return m_DeviceOperationsCmdStr[key];
            }
            set
            {
                lock (m_Guard)
                    m_DeviceOperationsCmdStr[key] = value;
            }
        }

        #endregion IDictionaryMethods

        #region ICollectionMethods

        /// <summary>
        /// Casts to ICollection to reach the pair-based Add; a duplicate key throws
        /// ArgumentException as it does with Add(key, value).
        /// </summary>
        public void Add(KeyValuePair<T1, T2> item)
        {
            lock (m_Guard)
                ((ICollection<KeyValuePair<T1,T2>>)m_DeviceOperationsCmdStr).Add(item);
        }

        public void Clear()
        {
            lock (m_Guard)
                m_DeviceOperationsCmdStr.Clear();
        }

        public bool Contains(KeyValuePair<T1, T2> item)
        {
            lock (m_Guard)
                return ((ICollection<KeyValuePair<T1, T2>>)m_DeviceOperationsCmdStr).Contains(item);
        }

        public void CopyTo(KeyValuePair<T1, T2>[] array, int arrayIndex)
        {
            lock (m_Guard)
                ((ICollection<KeyValuePair<T1, T2>>)m_DeviceOperationsCmdStr).CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get 
            { 
                lock (m_Guard)
                    return m_DeviceOperationsCmdStr.Count;
            }
        }

        bool ICollection<KeyValuePair<T1, T2>>.IsReadOnly
        {
            get 
            { 
                return ((ICollection<KeyValuePair<T1, T2>>)m_DeviceOperationsCmdStr).IsReadOnly;
            }
        }

        public bool Remove(KeyValuePair<T1, T2> item)
        {
            lock (m_Guard)
                return ((ICollection<KeyValuePair<T1, T2>>)m_DeviceOperationsCmdStr).Remove(item);
        }

        #endregion ICollectionMethods


        #region IEnumerableMethods

        /// <summary>
        /// Builds the snapshot under the lock: with three entries, a List of three pairs is made,
        /// so an entry added during the foreach neither appears nor breaks the loop.
        /// </summary>
        IEnumerator<KeyValuePair<T1, T2>> IEnumerable<KeyValuePair<T1, T2>>.GetEnumerator()
        {
            lock (m_Guard)
                return (IEnumerator<KeyValuePair<T1, T2>>)new List<KeyValuePair<T1, T2>>(m_DeviceOperationsCmdStr).GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator takes the same snapshot approach as the generic one.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            lock (m_Guard)
                return (IEnumerator)new List<KeyValuePair<T1, T2>>(m_DeviceOperationsCmdStr).GetEnumerator();
        }

        #endregion IEnumerableMethods
    }
}
