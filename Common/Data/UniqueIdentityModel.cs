namespace Common.Data
{
    using System;

    /// <summary>
    /// Base class that implements <see cref="IUniqueIdentityModel" /> interface. Used for building entity classes that have a
    /// unique (guid) identifier property.
    /// </summary>
    [Serializable]
    public class UniqueIdentityModel<T> : IdentityModel<T>, IUniqueIdentityModel
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public Guid Identifier { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            // Based on Identifier, not Id, so the hash stays stable when Id is assigned later.
            return (GetType().FullName + ":" + Identifier.ToString()).GetHashCode();
        }

        /// <summary>
        /// Determines whether two objcts represent the same type and value.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>True if the objects are equal.</returns>
        public override bool Equals(object obj)
        {
            if (!Equals(obj, null))
            {
                var other = obj as IUniqueIdentityModel;
                // Same runtime type compares by Identifier alone, ignoring Id; a fresh instance
                // gets a new Guid and so differs from any other.
                if (other != null && GetType() == obj.GetType())
                {
                    return Equals(other.Identifier, Identifier);
                }
            }

            // Falls back to the base Id or reference comparison.
            return base.Equals(obj);
        }
    }
}
