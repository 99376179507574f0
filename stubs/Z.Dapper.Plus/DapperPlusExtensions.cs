// Stand-in for the Z.Dapper.Plus package, which no registry here serves: the four bulk
// operations that DapperServices calls, run row by row through Dapper on the table named
// after the item type, keyed by its Id column.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;

namespace Z.Dapper.Plus
{
    public static class DapperPlusExtensions
    {
        public static void BulkInsert<T>(this IDbConnection connection, params T[] items) =>
            Run(connection, items, (table, columns) => $"INSERT INTO {table} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select(c => "@" + c))})");

        public static void BulkUpdate<T>(this IDbConnection connection, params T[] items) =>
            Run(connection, items, (table, columns) => $"UPDATE {table} SET {string.Join(", ", columns.Where(c => c != "Id").Select(c => c + " = @" + c))} WHERE Id = @Id");

        public static void BulkDelete<T>(this IDbConnection connection, params T[] items) =>
            Run(connection, items, (table, columns) => $"DELETE FROM {table} WHERE Id = @Id");

        public static void BulkMerge<T>(this IDbConnection connection, params T[] items) =>
            Run(connection, items, (table, columns) => $"INSERT OR REPLACE INTO {table} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select(c => "@" + c))})");

        private static void Run<T>(IDbConnection connection, IEnumerable<T> items, System.Func<string, List<string>, string> sql)
        {
            foreach (var item in items)
            {
                var columns = item is DynamicParameters parameters
                    ? parameters.ParameterNames.ToList()
                    : typeof(T).GetProperties().Select(p => p.Name).ToList();
                connection.Execute(sql(typeof(T).Name, columns), item);
            }
        }
    }
}
