using System;
using System.Linq;
using System.Linq.Expressions;
using SQLite.Net;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Provides the ability to execute a one to one relationship query.
    /// </summary>
    public class OneToOneQuery<TParent, TChild> : EntityModelQuery<TParent, TChild>
    {

        /// <summary>
        /// Ctor taking a lambda expression.
        /// </summary>
        /// <param name="expression">A lambda expression to a one to one relationship, such as x => x.MyManyRelationship</param>
        public OneToOneQuery(Expression<Func<TParent, TChild>> expression) : base(expression.Body as MemberExpression) { }


        /// <summary>
        /// Ctor taking a string parent relationship property name.
        /// </summary>
        /// <param name="parentPropertyName">The parent relationship property name.</param>
        public OneToOneQuery(string parentPropertyName) : base(parentPropertyName) { }

        /// <summary>
        /// Executes the query on the provided parent, using the inverse relationship property within the
        /// child relationship attribute to attach the parent.
        /// </summary>
        /// <param name="db">The database connection</param>
        /// <param name="parent">The instance of the parent.</param>
        /// <returns>An instance representing the query result.</returns>
        public virtual TChild Execute(SQLiteConnection db, TParent parent)
        {
            var childMapping = db.GetMapping(typeof(TChild));
            // Only the first matching row is used, and further rows with the same foreign key are
            // ignored. No match yields the default value.
            var item = (TChild)db.Query(childMapping, QueryString, this.ParentPrimaryKeyPropertyInfo.GetValue(parent)).FirstOrDefault();
            if (item != null)
            {
                // Attaching this same parent instance lets the child point back to it without
                // another query.
                this.InverseRelationshipPropertyInfo.SetValue(item, parent);
            }

            return item;
        }
    }
}
