// Replacement for NPlugins.Sqlite's Repository<T>, handing on to Microsoft.Data.Sqlite; reads Mono's "URI=file:<path>" connection strings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace NPlugins.Sqlite
{
    public class Repository<T> where T : new()
    {
        private readonly string connectionString;

        public Repository(string connectionString)
        {
            var s = connectionString.Trim();
            if (s.StartsWith("URI=", StringComparison.OrdinalIgnoreCase))
            {
                var path = s.Substring(4).Split(',')[0].Trim();
                if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = path.Substring(7);
                else if (path.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) path = path.Substring(5);
                s = new SqliteConnectionStringBuilder { DataSource = path }.ToString();
            }
            this.connectionString = s;
        }

        public List<T> FindCustom(string sql)
        {
            var result = new List<T>();
            using var connection = new SqliteConnection(connectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            using var reader = command.ExecuteReader();
            var members = Enumerable.Range(0, reader.FieldCount).Select(i => FindMember(reader.GetName(i))).ToArray();
            while (reader.Read())
            {
                object row = new T();
                for (int i = 0; i < members.Length; i++)
                {
                    if (members[i] == null || reader.IsDBNull(i)) continue;
                    if (members[i] is FieldInfo f) f.SetValue(row, Convert(reader.GetValue(i), f.FieldType));
                    else if (members[i] is PropertyInfo p) p.SetValue(row, Convert(reader.GetValue(i), p.PropertyType));
                }
                result.Add((T)row);
            }
            return result;
        }

        private static MemberInfo FindMember(string column)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            return (MemberInfo)typeof(T).GetField(column, flags)
                ?? typeof(T).GetProperties(flags).FirstOrDefault(p => p.CanWrite && string.Equals(p.Name, column, StringComparison.OrdinalIgnoreCase));
        }

        private static object Convert(object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return value is string s ? Enum.Parse(type, s, true) : Enum.ToObject(type, value);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
