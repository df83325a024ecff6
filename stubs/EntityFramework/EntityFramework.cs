// Stand-in for Entity Framework 6 (no EF6 provider for MariaDB is served, and SQL Server can't be
// had): only what the two database-first membership contexts call. DbContext(string) takes a
// connection string or "name=X" from the config's connectionStrings; each DbSet<T> property is an
// IQueryable<T> over all rows of table T (columns set on T's properties of the same name), read
// once per context; a virtual navigation property to another entity is filled with that entity's
// row sharing the key UserId (aspnet_Users.aspnet_Membership). Strings in a query compare ignoring
// case, as the database's collation does. Nothing is ever written.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MySqlConnector;

namespace System.Data.Entity
{
    public class DbModelBuilder
    {
    }

    public class DbContext : IDisposable
    {
        internal const string SharedKey = "UserId";

        internal readonly string ConnectionString;

        protected DbContext(string nameOrConnectionString)
        {
            ConnectionString = nameOrConnectionString.StartsWith("name=")
                ? ConfigurationManager.ConnectionStrings[nameOrConnectionString.Substring(5)].ConnectionString
                : nameOrConnectionString;
            foreach (PropertyInfo p in GetType().GetProperties())
            {
                if (p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                {
                    p.SetValue(this, Activator.CreateInstance(p.PropertyType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this }, null));
                }
            }
        }

        protected virtual void OnModelCreating(DbModelBuilder modelBuilder)
        {
        }

        /// <summary>Rows of the table named after the type, with its navigation properties filled.</summary>
        internal IList ReadTable(Type type, bool withNavigation)
        {
            IList rows = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            using (MySqlCommand cmd = new MySqlCommand("SELECT * FROM `" + type.Name + "`", conn))
            {
                conn.Open();
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object row = Activator.CreateInstance(type);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            PropertyInfo p = type.GetProperty(reader.GetName(i));
                            if (p != null && !reader.IsDBNull(i))
                            {
                                object value = reader.GetValue(i);
                                p.SetValue(row, p.PropertyType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, p.PropertyType));
                            }
                        }
                        rows.Add(row);
                    }
                }
            }
            if (withNavigation)
            {
                // Each related table is read once and joined on the shared key.
                foreach (PropertyInfo p in type.GetProperties().Where(p => p.GetGetMethod().IsVirtual && p.PropertyType.Namespace == type.Namespace))
                {
                    List<object> related = ReadTable(p.PropertyType, false).Cast<object>().ToList();
                    PropertyInfo relatedKey = p.PropertyType.GetProperty(SharedKey);
                    foreach (object row in rows)
                    {
                        object key = type.GetProperty(SharedKey).GetValue(row);
                        p.SetValue(row, related.Find(r => Equals(relatedKey.GetValue(r), key)));
                    }
                }
            }
            return rows;
        }

        public void Dispose()
        {
        }
    }

    public class DbSet<TEntity> : IQueryable<TEntity> where TEntity : class
    {
        private readonly Lazy<IQueryable<TEntity>> rows;

        internal DbSet(DbContext context)
        {
            rows = new Lazy<IQueryable<TEntity>>(() => new IgnoreCaseQuery<TEntity>(((List<TEntity>)context.ReadTable(typeof(TEntity), true)).AsQueryable()));
        }

        public Type ElementType { get { return typeof(TEntity); } }

        public Expression Expression { get { return rows.Value.Expression; } }

        public IQueryProvider Provider { get { return rows.Value.Provider; } }

        public IEnumerator<TEntity> GetEnumerator() { return rows.Value.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A query whose operators go through IgnoreCaseProvider.</summary>
    internal class IgnoreCaseQuery<T> : IOrderedQueryable<T>
    {
        private readonly IQueryable<T> inner;

        internal IgnoreCaseQuery(IQueryable<T> inner)
        {
            this.inner = inner;
        }

        public Type ElementType { get { return typeof(T); } }

        public Expression Expression { get { return inner.Expression; } }

        public IQueryProvider Provider { get { return new IgnoreCaseProvider(inner.Provider); } }

        public IEnumerator<T> GetEnumerator() { return inner.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Rewrites a == b and a != b on strings to string.Equals ignoring case, then hands the query on.</summary>
    internal class IgnoreCaseProvider : ExpressionVisitor, IQueryProvider
    {
        private static readonly MethodInfo EqualsIgnoreCase = typeof(string).GetMethod("Equals", new[] { typeof(string), typeof(string), typeof(StringComparison) });

        private readonly IQueryProvider inner;

        internal IgnoreCaseProvider(IQueryProvider inner)
        {
            this.inner = inner;
        }

        protected override Expression VisitBinary(BinaryExpression node)
        {
            if ((node.NodeType == ExpressionType.Equal || node.NodeType == ExpressionType.NotEqual) && node.Left.Type == typeof(string))
            {
                Expression equal = Expression.Call(EqualsIgnoreCase, Visit(node.Left), Visit(node.Right), Expression.Constant(StringComparison.OrdinalIgnoreCase));
                return node.NodeType == ExpressionType.Equal ? equal : Expression.Not(equal);
            }
            return base.VisitBinary(node);
        }

        public IQueryable CreateQuery(Expression expression) { return inner.CreateQuery(Visit(expression)); }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) { return new IgnoreCaseQuery<TElement>(inner.CreateQuery<TElement>(Visit(expression))); }

        public object Execute(Expression expression) { return inner.Execute(Visit(expression)); }

        public TResult Execute<TResult>(Expression expression) { return inner.Execute<TResult>(Visit(expression)); }
    }
}

namespace System.Data.Entity.Infrastructure
{
    public class UnintentionalCodeFirstException : InvalidOperationException
    {
    }
}
