/*
 * Contract for the Dapper helper: queries that return one row, all rows or an in-memory
 * IQueryable, and writes that run in a transaction. Apart from GetDbconnection and GetAlls, each
 * method takes an optional connection-string name that falls back to the configured default.
 * IDisposable is part of the contract, although DapperServices holds nothing to free. BulkInsert
 * and LoadData are not declared here, so they can be reached only through DapperServices itself.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Infrastructure.Shared.DapperHelper
{
    public interface IDapper : IDisposable
    {
        /// <summary>
        /// Returns an unopened connection that the caller must dispose.
        /// </summary>
        DbConnection GetDbconnection(string? connecString);
        T Get<T>(string sp, DynamicParameters parms, CommandType commandType = CommandType.StoredProcedure, string? connecString = null);
        T QuerySingle<T>(string sp, DynamicParameters parms, CommandType commandType = CommandType.StoredProcedure, string? connecString = null);
        List<T> GetAll<T>(string sp, DynamicParameters parms, CommandType commandType = CommandType.StoredProcedure, string? connecString = null);
        IQueryable<T> GetAllAsQueryable<T>(string sp, DynamicParameters parms, CommandType commandType = CommandType.StoredProcedure, string? connecString = null);
        List<T> GetAlls<T>(string sp, DynamicParameters parms, string connecString, CommandType commandType = CommandType.StoredProcedure);
        int Execute(string sp, DynamicParameters parms, CommandType commandType = CommandType.StoredProcedure, string? connecString = null);
        int Execute<T>(string sp, DynamicParameters parms, CommandType commandType = CommandType.StoredProcedure, string? connecString = null);
        T Insert<T>(string sp, DynamicParameters parms, CommandType commandType = CommandType.StoredProcedure, string? connecString = null);
        T Inserts<T>(string sp, DynamicParameters parms, CommandType commandType = CommandType.Text, string? connecString = null);
        T Update<T>(string sp, DynamicParameters parms, CommandType commandType = CommandType.StoredProcedure, string? connecString = null);
    }
}
