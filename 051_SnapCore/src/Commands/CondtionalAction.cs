using System;
using Snap.Core.EntityModel;
using Newtonsoft.Json;
namespace Snap.Core.Commands
{
    /// <summary>
    /// Defines a conditional action.
    /// </summary>
    public class CondtionalAction : IEquatable<CondtionalAction>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CondtionalAction"/> class.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="action">The action.</param>
        [JsonConstructor]
        public CondtionalAction(string expression, CommandHandler<IPageSet> action)
        {
            // Json.NET matches these parameters to the serialized Expression and Action properties
            // by name when deserializing.
            Expression = expression;
            Action = action;
        }

        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        /// <value>
        /// The expression.
        /// </value>
        public string Expression { get; set; }

        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>
        /// The action.
        /// </value>
        public CommandHandler<IPageSet> Action { get; set; }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        public bool Equals(CondtionalAction other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // string.Equals is ordinal. Two null expressions are equal, but null and empty are
            // not.
            if (!string.Equals(Expression, other.Expression))
            {
                return false;
            }

            // Two entries without an action are equal when their expressions match.
            if (Action == null)
            {
                return other.Action == null;
            }

            // Equality is delegated to the handler's own Equals, which each command defines over
            // its type and parameters.
            return Action.Equals(other.Action);
        }
    }
}
