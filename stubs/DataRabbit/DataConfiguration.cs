// Stand-in for DataRabbit (the maker's closed ORM library): where the database is.
namespace DataRabbit.DBAccessing
{
    public abstract class DataConfiguration
    {
        /// <summary>
        /// 打开数据库所用的连接串。
        /// </summary>
        internal abstract string ConnectionString { get; }
    }

    /// <summary>
    /// SQLite 数据库文件；文件不存在时，第一次打开会创建它。
    /// </summary>
    public class SqliteDataConfiguration : DataConfiguration
    {
        private readonly string filePath;

        public SqliteDataConfiguration(string sqliteFilePath)
        {
            this.filePath = sqliteFilePath;
        }

        internal override string ConnectionString
        {
            get { return "Data Source=" + this.filePath + ";Pooling=False"; }
        }
    }
}
