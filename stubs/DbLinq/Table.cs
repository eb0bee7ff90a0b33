// Stand-in for DbLinq's Table<T>: a query source over one mapped table. A query reads the
// table's mapped columns (rows already known to the DataContext keep their instance) and the
// LINQ operators then run over those rows in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace DbLinq.Data.Linq
{
    public sealed class Table<TEntity> : IQueryable<TEntity>, IQueryProvider where TEntity : class
    {
        private readonly DataContext context;

        internal Table(DataContext context)
        {
            this.context = context;
        }

        public void InsertOnSubmit(TEntity entity)
        {
            context.InsertOnSubmit(entity);
        }

        public void InsertAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity
        {
            foreach (TSubEntity entity in entities)
                context.InsertOnSubmit(entity);
        }

        public void DeleteOnSubmit(TEntity entity)
        {
            context.DeleteOnSubmit(entity);
        }

        public Type ElementType
        {
            get { return typeof(TEntity); }
        }

        public Expression Expression
        {
            get { return Expression.Constant(this); }
        }

        public IQueryProvider Provider
        {
            get { return this; }
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return context.Load<TEntity>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        IQueryable IQueryProvider.CreateQuery(Expression expression)
        {
            Type elementType = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                .First(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(TableQuery<>).MakeGenericType(typeof(TEntity), elementType), this, expression);
        }

        IQueryable<TElement> IQueryProvider.CreateQuery<TElement>(Expression expression)
        {
            return new TableQuery<TElement>(this, expression);
        }

        object IQueryProvider.Execute(Expression expression)
        {
            Expression bound = Bind(expression);
            return ((IQueryProvider)new EnumerableQuery<TEntity>(bound)).Execute(bound);
        }

        TResult IQueryProvider.Execute<TResult>(Expression expression)
        {
            Expression bound = Bind(expression);
            return ((IQueryProvider)new EnumerableQuery<TEntity>(bound)).Execute<TResult>(bound);
        }

        /// <summary>Replaces this table in the expression by the rows read now.</summary>
        private Expression Bind(Expression expression)
        {
            return new TableBinder(this, context.Load<TEntity>().AsQueryable()).Visit(expression);
        }

        private sealed class TableBinder : ExpressionVisitor
        {
            private readonly object table;
            private readonly IQueryable<TEntity> rows;

            public TableBinder(object table, IQueryable<TEntity> rows)
            {
                this.table = table;
                this.rows = rows;
            }

            protected override Expression VisitConstant(ConstantExpression node)
            {
                return node.Value == table ? Expression.Constant(rows) : node;
            }
        }

        /// <summary>A query built on the table; the rows are read when it is enumerated.</summary>
        private sealed class TableQuery<TElement> : IOrderedQueryable<TElement>
        {
            private readonly Table<TEntity> table;
            private readonly Expression expression;

            public TableQuery(Table<TEntity> table, Expression expression)
            {
                this.table = table;
                this.expression = expression;
            }

            public Type ElementType
            {
                get { return typeof(TElement); }
            }

            public Expression Expression
            {
                get { return expression; }
            }

            public IQueryProvider Provider
            {
                get { return table; }
            }

            public IEnumerator<TElement> GetEnumerator()
            {
                return ((IEnumerable<TElement>)new EnumerableQuery<TElement>(table.Bind(expression))).GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
