using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SQLite.Net;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Provides the ability to execute a one to many relationship query
    /// and provide the result as the specified child instance type.
    /// </summary>
    public class OneToManyQuery<TParent, TChild> : EntityModelQuery<TParent, TChild>
    {

        /// <summary>
        /// Ctor taking a lambda expression.
        /// </summary>
        /// <param name="expression">A lambda expression to a one to many relationship, such as x => x.MyManyRelationship</param>
        public OneToManyQuery(Expression<Func<TParent, IEnumerable<TChild>>> expression) : base(expression.Body as MemberExpression) { }


        /// <summary>
        /// Ctor taking a string parent relationship property name.
        /// </summary>
        /// <param name="parentPropertyName">The parent relationship property name.</param>
        public OneToManyQuery(string parentPropertyName) : base(parentPropertyName) { }

        /// <summary>
        /// Executes the query on the provided parent, using the inverse relationship property within the
        /// child relationship attribute to attach the parent.
        /// </summary>
        /// <param name="db">The database connection</param>
        /// <param name="parent">The instance of the parent.</param>
        /// <returns>An enumeration representing the query results.</returns>
        public virtual IEnumerable<TChild> Execute(SQLiteConnection db, TParent parent)
        {
            var childMapping = db.GetMapping(typeof(TChild));
            // The parent's primary key value binds to the ? placeholder, returning every child row
            // whose foreign key matches it.
            var items = db.Query(childMapping, QueryString, ParentPrimaryKeyPropertyInfo.GetValue(parent));

            foreach (var item in items)
            {
                // Each loaded child gets this same parent instance on its inverse property, so
                // navigating back reaches the caller's object without another query.
                InverseRelationshipPropertyInfo.SetValue(item, parent);
            }

            return items.Cast<TChild>();
        }
    }
}
