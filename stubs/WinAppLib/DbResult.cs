// Replaces the maker's WinAppLib (not served by any registry): the result of a DBManager call.
namespace WinAppLib.Sqlite.Model
{
    public class DbResult
    {
        public bool Success { get; set; }

        /// <summary>
        /// The rows of a Select, as a DataTable; null for other calls.
        /// </summary>
        public object Data { get; set; }
    }
}
