/*
 * Keeps scanned file records in a SQLite database named Enumerator.db beside the running assembly.
 * Reset moves any existing database aside as Enumerator_bk.db and creates a fresh MFTScanData
 * table, and Revert moves the backup back. The Save and Record methods bulk-insert rows without
 * initialising DBManager themselves, so they depend on an earlier Init such as the one in Reset.
 * Get and SearchFiles initialise it on every call and run parameterised SELECTs over the same
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WinEnumerator.MFT
{
    using System.IO;
    using System.Reflection;
    using WinAppLib.Sqlite.Model;
    using WinAppLib.SQLite;
    public class MFTStore
    {
        /// <summary>
        /// The table is created only when the rename step succeeds; if the delete or move throws,
        /// no table is created.
        /// </summary>
        public static void Reset()
        {
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (RenameOldStore(Path.Combine(dir, "Enumerator.db"), Path.Combine(dir, "Enumerator_bk.db")))
            {
                DBManager.Init("Enumerator", dir);

                var columnDefs = new List<SQLiteHelper.SQLiteColumn>();
                columnDefs.Add(new SQLiteHelper.SQLiteColumn("file_drive", SQLiteHelper.ColType.Text));
                columnDefs.Add(new SQLiteHelper.SQLiteColumn("file_name", SQLiteHelper.ColType.Text));
                columnDefs.Add(new SQLiteHelper.SQLiteColumn("file_path", SQLiteHelper.ColType.Text));
                columnDefs.Add(new SQLiteHelper.SQLiteColumn("file_size", SQLiteHelper.ColType.Integer));
                columnDefs.Add(new SQLiteHelper.SQLiteColumn("file_created", SQLiteHelper.ColType.Text));
                columnDefs.Add(new SQLiteHelper.SQLiteColumn("file_modified", SQLiteHelper.ColType.Text));
                columnDefs.Add(new SQLiteHelper.SQLiteColumn("file_extension", SQLiteHelper.ColType.Text));
                columnDefs.Add(new SQLiteHelper.SQLiteColumn("is_directory", SQLiteHelper.ColType.Integer));
                columnDefs.Add(new SQLiteHelper.SQLiteColumn("is_hidden", SQLiteHelper.ColType.Integer));
                columnDefs.Add(new SQLiteHelper.SQLiteColumn("is_system", SQLiteHelper.ColType.Integer));
                DBManager.CreateTable("MFTScanData", columnDefs);
                columnDefs = null;
            }

        }

        public static void Revert()
        {
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            RenameOldStore(Path.Combine(dir, "Enumerator_bk.db"), Path.Combine(dir, "Enumerator.db"));
        }

        /// <summary>
        /// Deletes newName first so the move cannot collide with an existing file, then moves
        /// oldName onto it. It also returns true when oldName is missing, so a first run with no
        /// database still proceeds; any exception, such as a locked file, yields false.
        /// </summary>
        private static bool RenameOldStore(string oldName, string newName)
        {
            try
            {
                if (File.Exists(newName))
                {
                    File.Delete(newName);
                }

                if (File.Exists(oldName))
                {
                    File.Move(oldName, newName);
                    return true;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Turns each FileItem into a dictionary keyed by column name, with booleans stored as 1 or
        /// 0, and hands the list to Record, which inserts by table name.
        /// </summary>
        public static DbResult Save(List<Model.FileItem> entries)
        {
            var data = new List<Dictionary<string, object>>();

            for (int i = 0; i < entries.Count; i++)
            {
                Model.FileItem current = entries[i];
                var fData = new Dictionary<string, object>();
                fData.Add("file_drive", current.Drive);
                fData.Add("file_name", current.Name);
                fData.Add("file_path", current.FullPath);
                fData.Add("file_extension", current.Extension);
                fData.Add("is_directory", (current.IsFolder) ? 1 : 0);
                fData.Add("file_size", current.FileSize);
                fData.Add("file_created", current.CreationTime);
                fData.Add("file_modified", current.ModificationTime);
                fData.Add("is_hidden", (current.IsHidden) ? 1 : 0);
                fData.Add("is_system", (current.IsSystem) ? 1 : 0);
                data.Add(fData);
            }

            return MFTStore.Record(data);
        }




        /// <summary>
        /// Binds each dictionary's entries to the named parameters of the INSERT, which lists no
        /// file_created or file_modified column. The list passed in is cleared after the insert, so
        /// the caller's list comes back empty.
        /// </summary>
        public static DbResult Save(List<Dictionary<string, object>> data)
        {
            string sql = "INSERT INTO MFTScanData (file_drive, file_name, file_path, file_size, file_extension, is_directory, is_hidden, is_system) "
             + "VALUES(@file_drive, @file_name, @file_path, @file_size, @file_extension, @is_directory, @is_hidden, @is_system)";

            DbResult result = DBManager.BulkInsert(sql, data);
            data.Clear();
            data = null;
            return result;
        }

        public static DbResult Record(List<Dictionary<string, object>> data)
        {
            return DBManager.BulkInsert("MFTScanData", data);
        }

        /// <summary>
        /// Both arguments are prefix matches: Get("rep", @"C:\Docs") binds "rep%" and "C:\Docs%",
        /// returning rows whose name starts with rep and whose path starts with C:\Docs.
        /// </summary>
        public static DbResult Get(string filePattern, string filePath)
        {
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            DBManager.Init("Enumerator", dir);

            var param = new Dictionary<string, object>();
            param.Add("@Name", filePattern + "%");
            param.Add("@Path", filePath + "%");

            return DBManager.Select("Select * from MFTScanData where file_name LIKE @Name and file_path Like @Path", param);
        }

        public static DbResult SearchFiles(WinEnumerator.Model.EnumerationParameter param)
        {
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            DBManager.Init("Enumerator", dir);

            var sqlParam = new Dictionary<string, object>();
            string SQLQuery = "Select * from MFTScanData where";

            // Records whether any condition has been appended yet, so each later condition is
            // joined with and while the first one follows where directly.
            bool IsFilterSet = false;

            if (param.IsAdvanceDBScan)
            {
                if (param.SearchDirectories && param.SearchFiles)
                {
                    sqlParam.Add("@IgnoreSystem", param.IgnoreSystemFile);
                    sqlParam.Add("@IgnoreHidden", param.IgnoreHiddenFile);

                    // With an ignore flag clear, its = 0 test holds and that attribute does not
                    // matter; with it set, only rows whose is_system or is_hidden is 0 pass.
                    SQLQuery += " ((@IgnoreSystem = 0 or is_system = 0) and (@IgnoreHidden = 0 or is_hidden = 0))";
                    IsFilterSet = true;
                }
                else
                {
                    // Only SearchDirectories decides the row type here: true keeps directories,
                    // false keeps files, whatever SearchFiles says.
                    sqlParam.Add("@IsDirectory", param.SearchDirectories);
                    sqlParam.Add("@IgnoreSystem", param.IgnoreSystemFile);
                    sqlParam.Add("@IgnoreHidden", param.IgnoreHiddenFile);

                    SQLQuery += " ((@IgnoreSystem = 0 or is_system = 0) and (@IgnoreHidden = 0 or is_hidden = 0) and is_directory = @IsDirectory)";
                    IsFilterSet = true;
                }
            }

            if (param.FileSearchPattern != "*")
            {
                // Asterisks are removed and % is appended, giving a prefix match: "report.*"
                // becomes "report.%". A pattern of exactly "*" adds no filter.
                sqlParam.Add("@Name", param.FileSearchPattern.Replace("*", "") + "%");

                if (IsFilterSet)
                    SQLQuery += " and file_name LIKE @Name";
                else
                    SQLQuery += " file_name LIKE @Name";

                IsFilterSet = true;
            }

            if (param.SearchDefindFileTypes && param.IncludedExtensions.Count > 0)
            {
                // Each extension gets its own parameter, @ext0, @ext1 and so on, so two extensions
                // yield file_extension in ( @ext0,@ext1 ).
                var extensionKeys = param.IncludedExtensions.Select((x, i) =>
                {
                    string key = "@ext" + i;
                    sqlParam.Add(key, x);
                    return key;
                }).ToList();
                string extensions = string.Join(",", extensionKeys);

                if (IsFilterSet)
                    SQLQuery = SQLQuery + " and file_extension in ( " + extensions + " )";
                else
                    SQLQuery = SQLQuery + " file_extension in ( " + extensions + " )";

                IsFilterSet = true;
            }

            if (param.IncludedDirectories.Count > 0)
            {
                string directories = "";
                string separator = "";
                int index = 0;
                foreach (string directory in param.IncludedDirectories)
                {
                    // Incremented before use, so keys start at @param1; each directory becomes a
                    // prefix LIKE, and all of them are joined with OR inside parentheses.
                    index++;
                    string key = "@param" + index;
                    sqlParam.Add(key, directory + "%");
                    directories = directories + separator + "file_path Like " + key;
                    separator = " OR ";
                }

                if (directories != "")
                {
                    if (IsFilterSet)
                        SQLQuery = SQLQuery + " and ( " + directories + " )";
                    else
                        SQLQuery = SQLQuery + " ( " + directories + " )";

                    IsFilterSet = true;
                }
            }

            // With no condition added, the query would end in a bare where, so it is replaced with
            // an unfiltered select of every row.
            if (!IsFilterSet)
                SQLQuery = "Select * from MFTScanData";

            return DBManager.Select(SQLQuery, sqlParam);
        }

    }
}
