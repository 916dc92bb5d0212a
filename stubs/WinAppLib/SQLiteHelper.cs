// Replaces the maker's WinAppLib (not served by any registry): column definitions for DBManager.CreateTable.
namespace WinAppLib.SQLite
{
    public class SQLiteHelper
    {
        public enum ColType
        {
            Text, Integer
        }

        public class SQLiteColumn
        {
            public string ColumnName { get; }
            public ColType ColDataType { get; }

            public SQLiteColumn(string columnName, ColType colDataType)
            {
                ColumnName = columnName;
                ColDataType = colDataType;
            }
        }
    }
}
