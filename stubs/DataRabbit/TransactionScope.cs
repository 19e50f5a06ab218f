// Stand-in for DataRabbit (the maker's closed ORM library): one connection and one transaction per scope.
using System;
using DataRabbit.DBAccessing.ORM;
using DataRabbit.DBAccessing.Relation;
using Microsoft.Data.Sqlite;

namespace DataRabbit.DBAccessing.Application
{
    public class TransactionScopeFactory
    {
        private static readonly object initLocker = new object();
        private static bool sqliteReady = false;
        private readonly DataConfiguration configuration;

        public TransactionScopeFactory(DataConfiguration conf)
        {
            this.configuration = conf;
        }

        public void Initialize()
        {
            lock (initLocker)
            {
                if (!sqliteReady)
                {
                    // 使用系统的 libsqlite3
                    SQLitePCL.Batteries_V2.Init();
                    sqliteReady = true;
                }
            }
        }

        public TransactionScope NewTransactionScope()
        {
            return new TransactionScope(this.configuration.ConnectionString);
        }
    }

    /// <summary>
    /// 未 Commit 就 Dispose 的事务回滚。
    /// </summary>
    public class TransactionScope : IDisposable
    {
        private readonly SqliteConnection connection;
        private readonly SqliteTransaction transaction;
        private bool committed = false;

        internal TransactionScope(string connectionString)
        {
            this.connection = new SqliteConnection(connectionString);
            this.connection.Open();
            this.transaction = this.connection.BeginTransaction();
        }

        public IOrmAccesser<T> NewOrmAccesser<T>() where T : class, new()
        {
            return new OrmAccesser<T>(this.NewCommand);
        }

        public IRelationAccesser NewRelationAccesser()
        {
            return new RelationAccesser(this.NewCommand);
        }

        public void Commit()
        {
            this.transaction.Commit();
            this.committed = true;
        }

        public void Dispose()
        {
            if (!this.committed)
            {
                this.transaction.Rollback();
            }
            this.transaction.Dispose();
            this.connection.Dispose();
        }

        private SqliteCommand NewCommand()
        {
            SqliteCommand cmd = this.connection.CreateCommand();
            cmd.Transaction = this.transaction;
            return cmd;
        }
    }
}
