// Stand-in for DataRabbit (the maker's closed ORM library): plain SQL on the scope's connection.
using System;
using Microsoft.Data.Sqlite;

namespace DataRabbit.DBAccessing.Relation
{
    public interface IRelationAccesser
    {
        /// <summary>
        /// 执行 SQL，可含以分号分隔的多条语句。
        /// </summary>
        int DoCommand(string sql);
    }

    internal class RelationAccesser : IRelationAccesser
    {
        private readonly Func<SqliteCommand> newCommand;

        internal RelationAccesser(Func<SqliteCommand> newCommand)
        {
            this.newCommand = newCommand;
        }

        public int DoCommand(string sql)
        {
            using (SqliteCommand cmd = this.newCommand())
            {
                cmd.CommandText = sql;
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
