/*
 * Runs SQL Server commands and queries through Dapper, each on its own SqlConnection built from a
 * named connection string in configuration, used once and disposed before the method returns.
 * Execute, Insert, Inserts, Update and BulkInsert open the connection and wrap the command in a
 * transaction. They commit on success; on failure they roll back, log the message as critical and
 * rethrow. The read methods leave opening the connection to Dapper and use no transaction. No
 * connection outlives a call, so the instance holds only configuration and a logger.
 */
using Dapper;
using Infrastructure.Shared.Helpers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Z.Dapper.Plus;

namespace Infrastructure.Shared.DapperHelper
{
    public class DapperServices : IDapper
    {
        private readonly IConfiguration _config;
        private readonly ILogger<DapperServices> _logger;
        /// <summary>
        /// The name looked up under ConnectionStrings when a method is given no connection name.
        /// </summary>
        private readonly string DefaultConnectionName = "DefaultConnection";
        public DapperServices(IConfiguration config, ILogger<DapperServices> logger)
        {
            _config = config;
            _logger = logger;
        }


        /// <summary>
        /// Takes a connection-string name, not a connection string: null or empty falls back to
        /// DefaultConnection, and the name is resolved through configuration. The connection comes
        /// back closed and belongs to the caller.
        /// </summary>
        public DbConnection GetDbconnection(string? connecString)
        {
            if (string.IsNullOrEmpty(connecString))
            {
                connecString = DefaultConnectionName;
            }
            return new SqlConnection(_config.GetConnectionString(connecString));
        }
        /// <summary>
        /// There is nothing to release, since each method disposes its own connection.
        /// </summary>
        public void Dispose() { }
        public int Execute(string sp, DynamicParameters parms, CommandType commandType = CommandType.StoredProcedure, string? connecString = null)
        {
            using (IDbConnection Db = GetDbconnection(connecString))
            {
                // Dapper would open a closed connection by itself, but BeginTransaction needs it
                // open first.
                if (Db.State == ConnectionState.Closed)
                    Db.Open();
                using IDbTransaction transaction = Db.BeginTransaction();
                try
                {
                    // This is the affected-row count that Dapper reports. With SET NOCOUNT ON
                    // inside a procedure it can be -1.
                    int Result = Db.Execute(sp, parms, transaction, commandType: commandType);
                    transaction.Commit();
                    return Result;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    _logger.LogCritical(ex.Message);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Runs a procedure with parameters taken from any object, with no transaction and no
        /// result. connecString is a name, as in GetDbconnection, and Dapper opens and closes the
        /// connection itself.
        /// </summary>
        public async Task LoadData<T>(string storedProcedure, T parameters, string connecString)
        {
            using (IDbConnection Db = GetDbconnection(connecString))
            {
                await Db.ExecuteAsync(storedProcedure, parameters, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// Same steps and result as the non-generic Execute.
        /// </summary>
        public int Execute<T>(string sp, DynamicParameters parms, CommandType commandType = CommandType.StoredProcedure, string? connecString = null)
        {
            using (IDbConnection Db = GetDbconnection(connecString))
            {
                if (Db.State == ConnectionState.Closed)
                    Db.Open();
                using IDbTransaction transaction = Db.BeginTransaction();
                try
                {
                    var Result = Db.Execute(sp, parms, transaction, commandType: commandType);
                    transaction.Commit();
                    return Result;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    _logger.LogCritical(ex.Message);
                    throw ex;
                }
            }
        }
        public T QuerySingle<T>(string sp, DynamicParameters parms, CommandType commandType = CommandType.StoredProcedure, string? connecString = null)
        {
            using IDbConnection Db = GetDbconnection(connecString);           
            // Dapper's QuerySingle throws unless exactly one row comes back, so zero rows or two
            // rows fail instead of yielding default.
            T? Result = SqlMapper.QuerySingle<T>(Db, sp, parms, commandType: commandType);
            return Result;
        }
        public T Get<T>(string sp, DynamicParameters parms, CommandType commandType = CommandType.StoredProcedure, string? connecString = null)
        {
            using IDbConnection Db = GetDbconnection(connecString);

            var Result = Db.Query<T>(sp, parms, commandType: commandType, buffered: true);
            // Zero rows give default(T). Any extra rows are read and then dropped.
            return Result.FirstOrDefault();
        }

        public List<T> GetAll<T>(string sp, DynamicParameters parms, CommandType commandType = CommandType.StoredProcedure, string? connecString = null)
        {
            using IDbConnection Db = GetDbconnection(connecString);

            var Result = Db.Query<T>(sp, parms, commandType: commandType, buffered: true);
            // No rows give an empty list.
            return Result?.ToList();
        }

        public IQueryable<T> GetAllAsQueryable<T>(string sp, DynamicParameters parms, CommandType commandType = CommandType.StoredProcedure, string? connecString = null)
        {
            using IDbConnection Db = GetDbconnection(connecString);

            var Result = Db.Query<T>(sp, parms, commandType: commandType, buffered: true);
            // The rows are already in memory before the connection is disposed, so LINQ applied to
            // the result runs in memory and never reaches SQL.
            return Result.ToList().AsQueryable();
        }

        /// <summary>
        /// Unlike the other methods, connecString here is the full connection string, not a name to
        /// look up, and it comes before commandType.
        /// </summary>
        public List<T> GetAlls<T>(string sp, DynamicParameters parms, string connecString, CommandType commandType = CommandType.StoredProcedure)
        {
            using DbConnection Db = new SqlConnection(connecString);

            var Result = Db.Query<T>(sp, parms, commandType: commandType, buffered: true);
            return Result?.ToList();
        }

        /// <summary>
        /// Returns the first row the command selects, mapped to T, or default(T) when it selects
        /// none. The row is read inside the transaction before the commit.
        /// </summary>
        public T Insert<T>(string sp, DynamicParameters parms, CommandType commandType = CommandType.StoredProcedure, string? connecString = null)
        {
            T Result;
            using (IDbConnection Db = GetDbconnection(connecString))
            {
                try
                {
                    if (Db.State == ConnectionState.Closed)
                        Db.Open();
                    using (IDbTransaction transaction = Db.BeginTransaction())
                    {
                        try
                        {
                            Result = Db.Query<T>(sp, parms, transaction, commandType: commandType, buffered: true).FirstOrDefault();
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            _logger.LogCritical(ex.Message);
                            throw ex;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally { if (Db.State == ConnectionState.Open) Db.Close(); }
            }
            return Result;
        }
        /// <summary>
        /// Same flow as Insert, but commandType defaults to Text, so sp is SQL text unless a caller
        /// passes StoredProcedure.
        /// </summary>
        public T Inserts<T>(string sp, DynamicParameters parms, CommandType commandType = CommandType.Text, string? connecString = null)
        {
            T Result;
            using (IDbConnection Db = GetDbconnection(connecString))
            {
                try
                {
                    if (Db.State == ConnectionState.Closed)
                        Db.Open();
                    using (IDbTransaction transaction = Db.BeginTransaction())
                    {
                        try
                        {
                            Result = Db.Query<T>(sp, parms, transaction, commandType: commandType, buffered: true).FirstOrDefault();
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            _logger.LogCritical(ex.Message);
                            throw ex;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally { if (Db.State == ConnectionState.Open) Db.Close(); }
            }
            return Result;
        }
        /// <summary>
        /// Same flow as Insert: the first returned row, or default(T), is the result.
        /// </summary>
        public T Update<T>(string sp, DynamicParameters parms, CommandType commandType = CommandType.StoredProcedure, string? connecString = null)
        {
            T Result;
            using (IDbConnection Db = GetDbconnection(connecString))
            {
                try
                {
                    if (Db.State == ConnectionState.Closed)
                        Db.Open();
                    using (IDbTransaction transaction = Db.BeginTransaction())
                    {
                        try
                        {
                            Result = Db.Query<T>(sp, parms, transaction, commandType: commandType, buffered: true).FirstOrDefault();
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            _logger.LogCritical(ex.Message);
                            throw ex;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally { if (Db.State == ConnectionState.Open) Db.Close(); }
            }
            return Result;
        }
        /// <summary>
        /// Runs the four bulk operations on T's table in one transaction; returns 1 once it is
        /// committed.
        /// </summary>
        public int BulkInsert<T>(IEnumerable<T> parms, string? connecString = null)
        {
            var Result = 0;
            using (IDbConnection Db = GetDbconnection(connecString))
            {
                if (Db.State == ConnectionState.Closed)
                    Db.Open();
                IDbTransaction transaction = Db.BeginTransaction();
                try
                {
                    // Each call is a Z.Dapper.Plus operation run in the order written on the same
                    // transaction, so a failure in any of them also rolls back the earlier ones.
                    transaction.BulkInsert(parms);
                    transaction.BulkUpdate(parms);
                    transaction.BulkDelete(parms);
                    transaction.BulkMerge(parms);
                    Result = 1;
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    JsonConvert.SerializeObject(parms);
                    ex.Output();
                    _logger.LogCritical(ex.Message);
                    throw ex;
                }
            }
            return Result;
        }
    }
}
