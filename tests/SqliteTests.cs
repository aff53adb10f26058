using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using SqliteDatabase;
using Xunit;

// The restore search (RestoreBrowser.xaml.cs SearchClick_MouseDown) through DBWrapper, on an index file made here.
public class SqliteTests
{
    /// <summary>
    /// '|' is the LIKE escape character, so a '%' or '_' in a path can be matched literally when
    /// escaped.
    /// </summary>
    const string SearchQuery = "select path,lmd,size from vaultDB where path LIKE '{0}' escape '|';";

    // Makes the vault index (table vaultDB) with the wrapper's own SQLite calls; values go in as parameters.
    static string MakeIndex(params object[][] rows)
    {
        string path = Path.Combine(Path.GetTempPath(), "vaultDB_" + Guid.NewGuid().ToString("N") + ".IDr");
        IntPtr db, stmt, name = Marshal.StringToHGlobalAnsi(path);
        SqliteDefinitions.sqlite3_open(name, out db);
        // Freed right after the open, since SQLite keeps its own copy of the file name.
        Marshal.FreeHGlobal(name);
        SqliteDefinitions.sqlite3_prepare_v2(db, "create table vaultDB(path text, lmd text, size integer);", -1, out stmt, IntPtr.Zero);
        SqliteDefinitions.sqlite3_step(stmt);
        SqliteDefinitions.sqlite3_finalize(stmt);
        SqliteDefinitions.sqlite3_prepare_v2(db, "insert into vaultDB values (?, ?, ?);", -1, out stmt, IntPtr.Zero);
        foreach (object[] row in rows)
        {
            for (int i = 0; i < 2; i++)
            {
                byte[] text = Encoding.UTF8.GetBytes((string)row[i]);
                // SQLITE_TRANSIENT makes SQLite copy the bytes, so the managed array need not
                // outlive the bind.
                SqliteDefinitions.bind_text(stmt, i + 1, text, text.Length, new IntPtr(SqliteDefinitions.SQLITE_TRANSIENT));
            }
            // Bound as 64-bit so sizes over Int32.MaxValue, such as 5000000000, are stored whole.
            SqliteDefinitions.bind_int64(stmt, 3, (long)row[2]);
            SqliteDefinitions.sqlite3_step(stmt);
            // Reset lets the same statement insert the next row; each column is bound again before
            // the next step.
            SqliteDefinitions.sqlite3reset(stmt);
        }
        SqliteDefinitions.sqlite3_finalize(stmt);
        // Close returns 0 only when every statement has been finalized.
        Assert.Equal(0, SqliteDefinitions.sqlite3_close(db));
        return path;
    }

    [Fact]
    public void Search_ReadsMatchingRowsWithFullSizes()
    {
        // 5000000000 is over Int32.MaxValue, so the search must read size as 64-bit to print it
        // whole.
        string index = MakeIndex(new object[] { @"C:\Docs\report_2024.xlsx", "2024-03-01 10:00", 5000000000L },
                                 new object[] { @"C:\Docs\notes.txt", "2024-03-02 11:00", 12L },
                                 new object[] { @"D:\Old\report.doc", "2023-01-05 09:30", 7L });
        DBWrapper sqlObj = new DBWrapper();
        Assert.True(sqlObj.OpenDB(index));
        SqliteQueryResult objectQryRes = sqlObj.ExecuteQuery(string.Format(SearchQuery, "%report%"));
        var found = new System.Collections.Generic.List<string>();
        // Null when the index is not open; EOF right away when no row matches.
        if (objectQryRes != null && !objectQryRes.EOF())
        {
            do
            {
                found.Add(objectQryRes.GetFieldValue(0) + "|" + objectQryRes.GetFieldValue(1) + "|" + objectQryRes.GetFieldValue(2));
                objectQryRes.NextRow();
            }
            while (!objectQryRes.EOF());
        }
        sqlObj.CloseDB();
        // "%report%" matches the two report paths; notes.txt is left out.
        Assert.Equal(new[] { @"C:\Docs\report_2024.xlsx|2024-03-01 10:00|5000000000", @"D:\Old\report.doc|2023-01-05 09:30|7" }, found);
    }

    [Fact]
    public void StatementFailingMidway_EndsTheRowLoop()
    {
        // abs() of the smallest integer fails with "integer overflow" when the second row is stepped.
        string index = MakeIndex(new object[] { "a", "x", 1L }, new object[] { "b", "y", long.MinValue }, new object[] { "c", "z", 3L });
        DBWrapper sqlObj = new DBWrapper();
        Assert.True(sqlObj.OpenDB(index));
        SqliteQueryResult res = sqlObj.ExecuteQuery("select path, abs(size) from vaultDB;");
        int rows = 0;
        // rows < 10 bounds the loop should EOF never be reached.
        do { res.GetFieldValue(0); res.NextRow(); rows++; } while (!res.EOF() && rows < 10);
        res.FinalizeStmt();
        // The step error on the second row sets EOF, so only the first row is counted.
        Assert.Equal(1, rows);
        // A statement that fails to prepare gives a result already at EOF, not null.
        Assert.True(sqlObj.ExecuteQuery("select path from nosuchtable;").EOF());
        sqlObj.CloseDB();
    }

    [Fact]
    public void RepeatedCloseFailure_DoesNotAbort()
    {
        // The search leaves its result unfinalized, so closing fails (busy) and sets LastError; again on the second close.
        DBWrapper sqlObj = new DBWrapper();
        Assert.True(sqlObj.OpenDB(MakeIndex(new object[] { "a", "x", 1L })));
        sqlObj.ExecuteQuery(string.Format(SearchQuery, "%a%"));
        sqlObj.CloseDB();
        // A second close that fails again must not throw either.
        sqlObj.CloseDB();
    }

    static object Call(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method).Invoke(target, args);
    }

    [Fact]
    public void ScalarAndSchemaUpgrade_LeaveNoStatementOpen()
    {
        // The connection class behind DBWrapper; closing it fails (busy) while a statement is left unfinalized.
        object db = Activator.CreateInstance(typeof(DBWrapper).Assembly.GetType("SqliteDatabase.CSSqliteDatabase"), true);
        Assert.Equal(0, Call(db, "OpenDataBase", MakeIndex(new object[] { "a", "x", 1L }, new object[] { "b", "y", 2L })));
        // ExecuteScalar returns a boxed int, so it compares equal to 2.
        Assert.Equal(2, Call(db, "ExecuteScalar", "select count(*) from vaultDB;"));
        Call(db, "ExecuteDML", "create table FILE_TABLE(a, b, c, d, e, f); insert into FILE_TABLE values (1, 2, 3, 4, 5, 6);");
        Assert.Equal(1, Call(db, "TableExists", "FILE_TABLE", 2));
        SqliteQueryResult res = (SqliteQueryResult)Call(db, "ExecuteQuery", "select * from FILE_TABLE;");
        // Six columns are created and eight are read back: FILE_TABLE gains two more by this
        // query, the eighth reading "NA".
        Assert.Equal(new object[] { 8, "NA" }, new object[] { res.FieldsCount, res.GetFieldValue(7) });
        res.FinalizeStmt();
        // A close result of 0 shows that ExecuteScalar and TableExists finalized their statements.
        Assert.Equal(0, Call(db, "CloseDataBase"));
    }

    [Fact]
    public void IsFieldNull_ByName_TellsNullFromText()
    {
        object db = Activator.CreateInstance(typeof(DBWrapper).Assembly.GetType("SqliteDatabase.CSSqliteDatabase"), true);
        Call(db, "OpenDataBase", MakeIndex(new object[] { "a", "x", 1L }));
        Call(db, "ExecuteDML", "insert into vaultDB values ('b', NULL, 2);");
        SqliteQueryResult res = (SqliteQueryResult)Call(db, "ExecuteQuery", "select path, lmd from vaultDB order by path;");
        object first = res.IsFieldNull("lmd");
        res.NextRow();
        // The column is looked up by name: a text value gives false, NULL gives true.
        Assert.Equal(new object[] { false, true }, new object[] { first, res.IsFieldNull("lmd") });
        res.FinalizeStmt();
        Call(db, "CloseDataBase");
    }

    [Fact]
    public void MissingIndex_OpenFailsWithoutCreatingIt()
    {
        string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".IDr");
        DBWrapper sqlObj = new DBWrapper();
        // A missing path must not be created as an empty index; ExecuteQuery then returns null.
        Assert.False(sqlObj.OpenDB(missing));
        Assert.Null(sqlObj.ExecuteQuery(string.Format(SearchQuery, "%a%")));
        Assert.False(File.Exists(missing));
    }
}
