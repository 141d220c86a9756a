// Stand-in for SQLite.Net-PCL's SQLite.Net.Attributes: only the members this app calls.
// PrimaryKey, AutoIncrement, Indexed, Unique and Ignore are sqlite-net-pcl's own attributes, named
// by global using aliases in 001_MITEVEX/MITEVEX.csproj (sqlite-net-pcl knows only its own types).
using System;

namespace SQLite.Net.Attributes
{
    /// <summary>
    /// A column default in SQL. sqlite-net-pcl writes no DEFAULT clause and sets every mapped
    /// column on insert, so the mark changes nothing here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultAttribute : Attribute
    {
        public DefaultAttribute(bool usePropertyValue = true, object value = null)
        {
        }
    }
}
