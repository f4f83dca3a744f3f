// Stand-in for the .NET Framework entity model's collection of related entities (outside HADS; not
// part of .NET): the child rows of an entity, as a plain list that keeps what is added and removed.
using System.Collections;
using System.Collections.Generic;

namespace System.Data.Objects.DataClasses
{
    public class EntityCollection<TEntity> : ICollection<TEntity>
    {
        private readonly List<TEntity> m_Items = new List<TEntity>();

        public int Count
        {
            get { return m_Items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(TEntity item)
        {
            m_Items.Add(item);
        }

        public bool Remove(TEntity item)
        {
            return m_Items.Remove(item);
        }

        public void Clear()
        {
            m_Items.Clear();
        }

        public bool Contains(TEntity item)
        {
            return m_Items.Contains(item);
        }

        public void CopyTo(TEntity[] array, int arrayIndex)
        {
            m_Items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }
    }
}
