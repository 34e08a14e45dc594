using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DeepSoundDesktop.SQLite;
using Newtonsoft.Json;
using SQLite;
using Xunit;

namespace DeepSoundDesktop.Tests;

public class DataTablesTests
{
    [Fact]
    public void Every_table_is_created_and_a_row_with_its_json_columns_reads_back()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        try
        {
            using var db = new SQLiteConnection(path);
            var tables = typeof(DataTables).GetNestedTypes().Where(t => t.GetCustomAttribute<TableAttribute>() != null).ToList();
            Assert.Equal(12, tables.Count);

            foreach (var type in tables)
            {
                db.CreateTable(type);
                var mapping = db.GetMapping(type);
                // The string columns a table class declares itself hold the JSON of the client's
                // nested objects (Publisher, Songs, TagsArray...).
                var jsonColumns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Where(p => p.PropertyType == typeof(string)).ToList();
                var row = Activator.CreateInstance(type);
                foreach (var p in jsonColumns)
                    p.SetValue(row, JsonConvert.SerializeObject(new { name = p.Name, id = 7 }));
                db.Insert(row);

                var back = db.Query(mapping, $"select * from \"{mapping.TableName}\"").Single();
                foreach (var p in jsonColumns)
                    Assert.Equal(p.Name, JsonConvert.DeserializeAnonymousType((string)p.GetValue(back), new { name = "", id = 0 }).name);
            }
        }
        finally
        {
            File.Delete(path);
        }
    }
}
