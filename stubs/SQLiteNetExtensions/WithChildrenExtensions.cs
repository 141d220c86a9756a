// Stand-in for SQLiteNetExtensions.Async: only the members this app calls. Each method runs on
// sqlite-net-pcl's locked connection; writes run in one transaction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Extensions;

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class WithChildrenExtensions
    {
        /// <summary>
        /// T needs no parameterless constructor here: the rows are read through T's mapping.
        /// </summary>
        public static Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false)
        {
            return Read(conn, connection =>
            {
                var query = new TableQuery<T>(connection);
                var elements = (filter == null ? query : query.Where(filter)).ToList();
                foreach (var element in elements)
                {
                    Relationships.GetChildren(connection, element, recursive);
                }
                return elements;
            });
        }

        public static Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection conn, object pk, bool recursive = false) where T : new()
        {
            return Read(conn, connection =>
            {
                var element = connection.Get<T>(pk);
                Relationships.GetChildren(connection, element, recursive);
                return element;
            });
        }

        public static Task InsertWithChildrenAsync(this SQLiteAsyncConnection conn, object element, bool recursive = false)
        {
            return conn.RunInTransactionAsync(connection => Relationships.InsertWithChildren(connection, element, false, recursive));
        }

        /// <summary>
        /// Replaces the row with the same key; a row whose AutoIncrement key is still 0 is new and
        /// gets its key on insert.
        /// </summary>
        public static Task InsertOrReplaceWithChildrenAsync(this SQLiteAsyncConnection conn, object element, bool recursive = false)
        {
            return conn.RunInTransactionAsync(connection => Relationships.InsertWithChildren(connection, element, true, recursive));
        }

        public static Task InsertAllWithChildrenAsync(this SQLiteAsyncConnection conn, IEnumerable elements, bool recursive = false)
        {
            return conn.RunInTransactionAsync(connection =>
            {
                foreach (var element in elements)
                {
                    Relationships.InsertWithChildren(connection, element, false, recursive);
                }
            });
        }

        /// <summary>
        /// Deletes each object's row by its primary key.
        /// </summary>
        public static Task DeleteAllAsync(this SQLiteAsyncConnection conn, IEnumerable objects)
        {
            return conn.RunInTransactionAsync(connection =>
            {
                foreach (var element in objects)
                {
                    connection.Delete(element);
                }
            });
        }

        private static Task<TResult> Read<TResult>(SQLiteAsyncConnection conn, Func<SQLiteConnection, TResult> read)
        {
            return Task.Run(() =>
            {
                var connection = conn.GetConnection();
                using (connection.Lock())
                {
                    return read(connection);
                }
            });
        }
    }
}

namespace SQLiteNetExtensions.Extensions
{
    using System.Reflection;
    using SQLiteNetExtensions.Attributes;

    /// <summary>
    /// Reads and writes the relationship properties of one row through their foreign keys.
    /// </summary>
    internal static class Relationships
    {
        /// <summary>
        /// Fills every relationship property one level deep; with recursive, the rows loaded
        /// through CascadeRead relationships get theirs too.
        /// </summary>
        public static void GetChildren(SQLiteConnection connection, object element, bool recursive)
        {
            var type = element.GetType();
            foreach (var (property, relation) in RelationshipsOf(type))
            {
                var target = TargetOf(property);
                var targetMapping = connection.GetMapping(target);
                object value;
                if (relation is ManyToManyAttribute manyToMany)
                {
                    var intermediate = connection.GetMapping(manyToMany.IntermediateType);
                    value = ListOf(property, Rows(connection, target,
                        Quote(targetMapping.PK.Name) + " IN (SELECT " + Quote(manyToMany.InverseForeignKey) + " FROM " + Quote(intermediate.TableName)
                        + " WHERE " + Quote(ForeignKeyTo(manyToMany.IntermediateType, type).Name) + " = ?)", Key(connection, element)));
                }
                else if (relation is OneToManyAttribute)
                {
                    value = ListOf(property, Rows(connection, target, Quote(ForeignKeyTo(target, type).Name) + " = ?", Key(connection, element)));
                }
                else
                {
                    var foreignKey = OwnForeignKey(type, relation, target);
                    value = foreignKey != null
                        ? connection.Find(foreignKey.GetValue(element), targetMapping)
                        : Rows(connection, target, Quote(ForeignKeyTo(target, type).Name) + " = ?", Key(connection, element)).FirstOrDefault();
                }
                property.SetValue(element, value);

                // No cache of rows already loaded is kept here, so each CascadeRead level queries
                // its rows afresh, unlike SQLiteNetExtensions, whose recursive read keeps a cache
                // of the objects it has loaded and reuses them.
                if (recursive && relation.CascadeOperations.HasFlag(CascadeOperation.CascadeRead))
                {
                    foreach (var child in Children(value))
                    {
                        GetChildren(connection, child, true);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the row, then (with recursive) the rows of its CascadeInsert relationships, and
        /// writes the foreign keys that tie them together. ReadOnly relationships are left alone;
        /// ManyToMany ones are only read.
        /// </summary>
        public static void InsertWithChildren(SQLiteConnection connection, object element, bool replace, bool recursive)
        {
            var type = element.GetType();
            var mapping = connection.GetMapping(type);
            if (replace && !(mapping.HasAutoIncPK && Equals(mapping.PK.GetValue(element), 0)))
            {
                connection.InsertOrReplace(element);
            }
            else
            {
                connection.Insert(element);
            }

            foreach (var (property, relation) in RelationshipsOf(type).Where(r => !r.Attribute.ReadOnly && !(r.Attribute is ManyToManyAttribute)))
            {
                var value = property.GetValue(element);
                if (recursive && relation.CascadeOperations.HasFlag(CascadeOperation.CascadeInsert))
                {
                    foreach (var child in Children(value))
                    {
                        InsertWithChildren(connection, child, replace, true);
                    }
                }

                var target = TargetOf(property);
                var ownForeignKey = relation is OneToManyAttribute ? null : OwnForeignKey(type, relation, target);
                if (ownForeignKey != null)
                {
                    if (value != null)
                    {
                        SetForeignKey(connection, element, ownForeignKey, Key(connection, value));
                    }
                }
                else
                {
                    foreach (var child in Children(value))
                    {
                        SetForeignKey(connection, child, ForeignKeyTo(target, type), Key(connection, element));
                    }
                }
            }
        }

        private static IEnumerable<(PropertyInfo Property, RelationshipAttribute Attribute)> RelationshipsOf(Type type)
        {
            return type.GetRuntimeProperties()
                .Select(p => (p, p.GetCustomAttribute<RelationshipAttribute>(true)))
                .Where(r => r.Item2 != null);
        }

        /// <summary>
        /// The related class: a list's item type, else the property's own type.
        /// </summary>
        private static Type TargetOf(PropertyInfo property)
        {
            return property.PropertyType.IsGenericType ? property.PropertyType.GetGenericArguments()[0] : property.PropertyType;
        }

        /// <summary>
        /// The property of owner marked [ForeignKey(typeof(target))], or null.
        /// </summary>
        private static PropertyInfo ForeignKeyTo(Type owner, Type target)
        {
            return owner.GetRuntimeProperties().FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType == target);
        }

        private static PropertyInfo OwnForeignKey(Type type, RelationshipAttribute relation, Type target)
        {
            return relation.ForeignKey != null ? type.GetRuntimeProperty(relation.ForeignKey) : ForeignKeyTo(type, target);
        }

        private static object Key(SQLiteConnection connection, object element)
        {
            return connection.GetMapping(element.GetType()).PK.GetValue(element);
        }

        private static void SetForeignKey(SQLiteConnection connection, object owner, PropertyInfo foreignKey, object key)
        {
            var mapping = connection.GetMapping(owner.GetType());
            foreignKey.SetValue(owner, key);
            connection.Execute("UPDATE " + Quote(mapping.TableName) + " SET " + Quote(foreignKey.Name) + " = ? WHERE " + Quote(mapping.PK.Name) + " = ?",
                key, mapping.PK.GetValue(owner));
        }

        private static List<object> Rows(SQLiteConnection connection, Type type, string where, object value)
        {
            var mapping = connection.GetMapping(type);
            return connection.Query(mapping, "SELECT * FROM " + Quote(mapping.TableName) + " WHERE " + where, value);
        }

        private static IList ListOf(PropertyInfo property, IEnumerable<object> rows)
        {
            // The list is made with the property type's own parameterless constructor, so the
            // property must be a concrete list class such as List<T>; SQLiteNetExtensions also
            // fills array properties.
            var list = (IList)Activator.CreateInstance(property.PropertyType);
            foreach (var row in rows)
            {
                list.Add(row);
            }
            return list;
        }

        private static IEnumerable<object> Children(object value)
        {
            if (value == null)
            {
                return Enumerable.Empty<object>();
            }
            return value is IEnumerable list ? list.Cast<object>() : new[] { value };
        }

        private static string Quote(string name)
        {
            return "\"" + name + "\"";
        }
    }
}
