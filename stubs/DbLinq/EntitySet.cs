// Stand-in for DbLinq's EntitySet<T> / EntityRef<T>: the association holders of mapped rows.
using System;
using System.Collections;
using System.Collections.Generic;

namespace DbLinq.Data.Linq
{
    public sealed class EntitySet<TEntity> : IEnumerable<TEntity> where TEntity : class
    {
        private readonly List<TEntity> items = new List<TEntity>();
        private readonly Action<TEntity> onAdd;
        private readonly Action<TEntity> onRemove;

        public EntitySet(Action<TEntity> onAdd, Action<TEntity> onRemove)
        {
            this.onAdd = onAdd;
            this.onRemove = onRemove;
        }

        public void Add(TEntity entity)
        {
            if (entity == null || items.Contains(entity))
                return;
            items.Add(entity);
            if (onAdd != null)
                onAdd(entity);
        }

        public bool Remove(TEntity entity)
        {
            if (!items.Remove(entity))
                return false;
            if (onRemove != null)
                onRemove(entity);
            return true;
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public struct EntityRef<TEntity> where TEntity : class
    {
        private TEntity entity;

        public TEntity Entity
        {
            get { return entity; }
            set { entity = value; }
        }
    }
}
