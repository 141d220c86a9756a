// Stand-in for SQLiteNetExtensions' SQLiteNetExtensions.Attributes: only the members this app calls.
using System;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2
    }

    /// <summary>
    /// A property holding related rows. It derives from sqlite-net-pcl's Ignore, so the property
    /// itself gets no column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : SQLite.IgnoreAttribute
    {
        /// <summary>
        /// Name of this class's own property holding the related row's key; when null, the
        /// property marked [ForeignKey] for the related type is used.
        /// </summary>
        public string ForeignKey { get; protected set; }

        public CascadeOperation CascadeOperations { get; set; }

        /// <summary>
        /// Read only: writing this row with its children leaves this relationship untouched.
        /// </summary>
        public bool ReadOnly { get; set; }
    }

    /// <summary>
    /// A list of rows whose [ForeignKey(typeof(this class))] property holds this row's key.
    /// </summary>
    public class OneToManyAttribute : RelationshipAttribute
    {
    }

    /// <summary>
    /// One row whose key is held by this row's foreign key.
    /// </summary>
    public class ManyToOneAttribute : RelationshipAttribute
    {
        public ManyToOneAttribute(string foreignKey = null)
        {
            ForeignKey = foreignKey;
        }
    }

    /// <summary>
    /// One row: through this row's foreign key when it has one for the related type, else the
    /// related row holds this row's key.
    /// </summary>
    public class OneToOneAttribute : RelationshipAttribute
    {
    }

    /// <summary>
    /// Rows joined through an intermediate table that has a [ForeignKey] to this class and the
    /// inverseForeignKey column to the related one.
    /// </summary>
    public class ManyToManyAttribute : RelationshipAttribute
    {
        public ManyToManyAttribute(Type intermediateType, string inverseForeignKey, string inverseProperty)
        {
            IntermediateType = intermediateType;
            InverseForeignKey = inverseForeignKey;
        }

        public Type IntermediateType { get; }

        public string InverseForeignKey { get; }
    }

    /// <summary>
    /// The property holds the key of a row of foreignType; it is indexed like [Indexed].
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : SQLite.IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; }
    }
}
