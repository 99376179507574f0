// Stand-in for the Z.Dapper.Plus package, which no registry here serves: the bulk insert that
// DapperServices calls, run row by row through Dapper in the given transaction on the table
// named after the item type.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;

namespace Z.Dapper.Plus
{
    public static class DapperPlusExtensions
    {
        public static void BulkInsert<T>(this IDbTransaction transaction, IEnumerable<T> items)
        {
            var columns = typeof(T).GetProperties().Select(p => p.Name).ToList();
            foreach (var item in items)
            {
                transaction.Connection.Execute($"INSERT INTO {typeof(T).Name} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select(c => "@" + c))})", item, transaction);
            }
        }
    }
}
