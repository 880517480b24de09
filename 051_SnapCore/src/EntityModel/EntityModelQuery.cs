using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Base class for relationship queries implemented here.  This attempts to
    /// parallel SQLite.Net Extension functionality and characteristics.
    /// </summary>
    /// <typeparam name="TParent">Type of the parent instance</typeparam>
    /// <typeparam name="TChild">Type of the child instance</typeparam>
    public abstract class EntityModelQuery<TParent, TChild>
    {
        /// <summary>
        /// Gets the inverse relationship property for the child instance.
        /// The Relationship attribute is contained in property info of
        /// the parent instance, but the inverse is contained in property
        /// info of the child instance.
        ///
        /// This property stores the inverse property info.
        /// </summary>
        protected PropertyInfo InverseRelationshipPropertyInfo;

        /// <summary>
        /// Property info of the primary key property.
        /// </summary>
        protected PropertyInfo ParentPrimaryKeyPropertyInfo;

        /// <summary>
        /// The query string used to retrieve the child instance(s) from
        /// the database connection.
        /// </summary>
        protected string QueryString;

        /// <summary>
        /// Ctor which takes a member expression.  Member expressions parallel
        /// the way SQLite.Net.Extension provides the mechanism for designating
        /// the relationship.
        /// </summary>
        /// <param name="relationshipExpression">Points to the member loaded by
        /// the relationship.</param>
        protected EntityModelQuery(MemberExpression relationshipExpression)
        {
            Initialize(relationshipExpression.Member.Name);
        }


        /// <summary>
        /// Ctor which takes the parent property name.  This property MUST be
        /// annotated with the appropriate relationship annotation attribute.
        /// </summary>
        protected EntityModelQuery(string parentPropertyName)
        {
            Initialize(parentPropertyName);
        }

        /// <summary>
        /// Resolves the inverse property, the parent key and the child foreign key column once per
        /// query instance, then builds the SQL that every Execute call reuses.
        /// </summary>
        private void Initialize(string parentPropertyName)
        {
            // get the child property info for the relationship
            var childPropertyInfo =
                typeof(TParent).GetProperty(parentPropertyName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            InverseRelationshipPropertyInfo = GetInverseRelationshipPropertyInfo(childPropertyInfo);

            // get the parent property info for its primary key - this is the source of the relationship
            ParentPrimaryKeyPropertyInfo = GetParentPrimaryKeyPropertyInfo();

            // Get the child foreign key property info for its navigational property - this is the inverse member that points back to the parent
            var explicitChildForeignKey = GetExplicityChildForeignKeyPropertyInfo(InverseRelationshipPropertyInfo);

            // build the query
            var childTableName = GetChildTableName();
            var childColumnName = explicitChildForeignKey.GetColumnName();
            // Names are bracket-quoted, and the single ? is bound to the parent's primary key
            // value in Execute. Example: child table Child with foreign key column ParentId gives
            // SELECT * FROM [Child] WHERE [ParentId] = ?.
            QueryString = $"SELECT * FROM [{childTableName}] WHERE [{childColumnName}] = ?";
        }

        #region Protected helper methods

        /// <summary>
        /// Gets the table name of the child table mapped to by the child instance type.
        /// </summary>
        protected static string GetChildTableName()
        {
            TypeInfo childTypeInfo = typeof(TChild).GetTypeInfo();
            TableAttribute tableAttribute = childTypeInfo.GetCustomAttribute<TableAttribute>();
            // Without a Table attribute the class name is used.
            return tableAttribute == null ? childTypeInfo.Name : tableAttribute.Name;
        }

        /// <summary>
        /// Gets the parent's primary key property info.
        /// </summary>
        protected static PropertyInfo GetParentPrimaryKeyPropertyInfo()
        {
            // Runtime properties include inherited ones. The first with PrimaryKey wins, and null
            // is returned if none has it.
            return typeof(TParent).GetRuntimeProperties()
                .Where(property => property.GetAttribute<PrimaryKeyAttribute>() != null)
                .FirstOrDefault();
        }

        /// <summary>
        /// Gets the inverse relationship property info from the child instance type.  Passed
        /// in is the relationship specified on the parent.
        /// </summary>
        protected static PropertyInfo GetInverseRelationshipPropertyInfo(PropertyInfo childPropertyInfo)
        {
            var oneToManyRelationshipAttribute = childPropertyInfo.GetAttribute<RelationshipAttribute>();
            // With no relationship attribute, or with an inverse property set to an empty name,
            // there is no inverse to attach, and null is returned.
            if (oneToManyRelationshipAttribute == null || oneToManyRelationshipAttribute.InverseProperty != null && oneToManyRelationshipAttribute.InverseProperty.Equals(""))
                return null;

            var childType = typeof(TChild);
            PropertyInfo inverseRelationshipPropertyInfo = null;

            // if the inverse property is explicitly specified, then use the property name to identify the inverse relationship property.
            if (oneToManyRelationshipAttribute.InverseProperty != null)
                inverseRelationshipPropertyInfo = childType.GetRuntimeProperty(oneToManyRelationshipAttribute.InverseProperty);
            else
            {
                // the lookup must be performed manually by iterating the properties of foreignType and finding the relationship to the parent type.
                var parentTypeInfo = typeof(TParent).GetTypeInfo();
                // Without an explicit name, the first child property whose relationship points at
                // TParent is taken. With several such properties, reflection order decides, so
                // naming InverseProperty removes the ambiguity.
                var inversePropertyInfoCandidates = from p in childType.GetRuntimeProperties() select p;

                foreach (var p in inversePropertyInfoCandidates)
                {
                    var propertyRelationshipAttribute = p.GetAttribute<RelationshipAttribute>();
                    if (propertyRelationshipAttribute == null)
                        continue;

                    EnclosedType enclosedType;
                    // For collection properties the entity type is the element type, so a list of
                    // parents matches as well as a single parent.
                    var foreignTableMapping = p.GetEntityType(out enclosedType);
                    var foreignTableMappingTypeInfo = foreignTableMapping.GetTypeInfo();
                    if (foreignTableMappingTypeInfo.Equals(parentTypeInfo))
                    {
                        inverseRelationshipPropertyInfo = p;
                        break;
                    }
                }
            }

            return inverseRelationshipPropertyInfo;
        }

        /// <summary>
        /// Gets the child's foreign key property info that is responsible for explicitly navigating
        /// to it and referencing the parent.  That is; the inverse relationship property info.
        /// </summary>
        protected static PropertyInfo GetExplicityChildForeignKeyPropertyInfo(PropertyInfo inverseRelationshipPropertyInfo)
        {
            // The first child property with a ForeignKey whose type TParent can be assigned to is
            // used, so a key typed as a base of TParent also matches. The argument plays no part
            // in the choice.
            return (from property in typeof(TChild).GetRuntimeProperties()
                    let foreignKeyAttribute = property.GetAttribute<ForeignKeyAttribute>()
                    where foreignKeyAttribute != null
                            && foreignKeyAttribute.ForeignType.GetTypeInfo().IsAssignableFrom(typeof(TParent).GetTypeInfo())
                    select property).FirstOrDefault();
        }

        #endregion
    }
}
