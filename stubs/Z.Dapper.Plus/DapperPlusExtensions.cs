// Stand-in for the Z.Dapper.Plus package, which no registry here serves: the four bulk
// operations that DapperServices calls, run row by row through Dapper in the given transaction
// on the table named after the item type, keyed by its Id column.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;

namespace Z.Dapper.Plus
{
    public static class DapperPlusExtensions
    {
        public static void BulkInsert<T>(this IDbTransaction transaction, IEnumerable<T> items) =>
            Run(transaction, items, (table, columns) => $"INSERT INTO {table} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select(c => "@" + c))})");

        public static void BulkUpdate<T>(this IDbTransaction transaction, IEnumerable<T> items) =>
            Run(transaction, items, (table, columns) => $"UPDATE {table} SET {string.Join(", ", columns.Where(c => c != "Id").Select(c => c + " = @" + c))} WHERE Id = @Id");

        public static void BulkDelete<T>(this IDbTransaction transaction, IEnumerable<T> items) =>
            Run(transaction, items, (table, columns) => $"DELETE FROM {table} WHERE Id = @Id");

        public static void BulkMerge<T>(this IDbTransaction transaction, IEnumerable<T> items) =>
            Run(transaction, items, (table, columns) => $"INSERT OR REPLACE INTO {table} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select(c => "@" + c))})");

        private static void Run<T>(IDbTransaction transaction, IEnumerable<T> items, System.Func<string, List<string>, string> sql)
        {
            var columns = typeof(T).GetProperties().Select(p => p.Name).ToList();
            foreach (var item in items)
            {
                transaction.Connection.Execute(sql(typeof(T).Name, columns), item, transaction);
            }
        }
    }
}
