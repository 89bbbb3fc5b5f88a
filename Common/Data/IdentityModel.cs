namespace Common.Data
{
    using System;

    /// <summary>
    /// Base class that implements <see cref="IIdentityModel{T}" /> interface. Used for building entity classes that
    /// have an identifier property.
    /// </summary>
    /// <typeparam name="TIdentity">Type of the identifier.</typeparam>
    [Serializable]
    public class IdentityModel<TIdentity> : IIdentityModel<TIdentity>, IIdentityModel
    {
        /// <summary>
        /// Gets or sets the unique identity.
        /// </summary>
        public virtual TIdentity Id { get; set; }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            // An entity with a default Id (e.g. 0 or null) falls back to reference hashing, so two
            // unsaved entities never collide.
            if (Equals(Id, default(TIdentity)))
            {
                return base.GetHashCode();
            }

            // Includes the type name, so Order 5 and Customer 5 hash differently; the hash changes
            // once Id is assigned, so avoid putting unsaved entities in hash sets.
            return string.Format("{0}:{1}", GetType().FullName, Id).GetHashCode();
        }

        /// <summary>
        /// Determines whether two objcts represent the same type and value.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>True if the objects are equal.</returns>
        public override bool Equals(object obj)
        {
            if (obj != null)
            {
                var other = obj as IIdentityModel;
                // Id equality applies only to the same runtime type with both Ids non-default;
                // otherwise reference equality decides.
                if (other != null && GetType() == obj.GetType() && !Equals(other.Id, default(TIdentity))
                    && !Equals(Id, default(TIdentity)))
                {
                    return Equals(other.Id, Id);
                }
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Gets or sets the unique identity.
        /// </summary>
        /// <remarks>Uses an implicit conversion.</remarks>
        object IIdentityModel.Id
        {
            get => Id;
            // Throws InvalidCastException if value is not a TIdentity.
            set => Id = (TIdentity)value;
        }
    }
}
