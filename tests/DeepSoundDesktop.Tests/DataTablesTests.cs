/*
 * Checks that sqlite-net creates a table, in a fresh temporary database file, for every public
 * nested class of DataTables that carries the Table attribute.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DeepSoundDesktop.SQLite;
using SQLite;
using Xunit;

namespace DeepSoundDesktop.Tests;

public class DataTablesTests
{
    [Fact]
    public void Every_table_class_is_created()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        try
        {
            using var db = new SQLiteConnection(path);
            foreach (var type in typeof(DataTables).GetNestedTypes().Where(t => t.GetCustomAttribute<TableAttribute>() != null))
                Assert.Equal(CreateTableResult.Created, db.CreateTable(type));
        }
        finally
        {
            // The using declaration disposes the connection when the try block ends, before this
            // line runs, so the file is closed when it is deleted.
            File.Delete(path);
        }
    }
}
