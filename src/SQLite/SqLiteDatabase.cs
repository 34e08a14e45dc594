/*
 * The local database (sqlite-net): one file in the program's folder under the user's local
 * application data, one shared connection guarded by a lock, since pages use it from worker
 * threads. Writes replace the rows with the same Id (the pages resend whole lists); tables without
 * an Id (login, options) keep one row. Reads turn the rows back into the program's Fody classes:
 * the columns the tables keep as JSON strings become the client's types again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers.Model.FodyClasses;
using Newtonsoft.Json;
using SQLite;
using static DeepSoundDesktop.SQLite.DataTables;

namespace DeepSoundDesktop.SQLite
{
    public class SqLiteDatabase
    {
        private static readonly object Lock = new object();
        private static SQLiteConnection SharedConnection;

        private static readonly Type[] Tables =
        {
            typeof(OptionsTb), typeof(SettingsAppTb), typeof(LoginDataTb), typeof(PlaylistTb), typeof(WeeklyTopTb),
            typeof(TopSongsTb), typeof(UsersDataTb), typeof(AlbumDataTb), typeof(GenresCategoriesTb),
            typeof(MyPlaylistTb), typeof(RecentlyPlayedTb), typeof(FavoriteTb)
        };

        /// <summary>
        ///     The shared connection, opened (and its tables created) on first use. Callers hold Lock.
        /// </summary>
        private static SQLiteConnection Connection
        {
            get
            {
                if (SharedConnection != null) return SharedConnection;

                var folder = Path.Combine(IMethods.AppFolder, "SQLite");
                Directory.CreateDirectory(folder);
                SharedConnection = new SQLiteConnection(Path.Combine(folder, AppSettings.DatabaseName + ".db"),
                    SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
                CreateTables(SharedConnection);
                return SharedConnection;
            }
        }

        private static void CreateTables(SQLiteConnection connection)
        {
            foreach (var table in Tables)
            {
                try
                {
                    connection.CreateTable(table);
                }
                catch (Exception exception)
                {
                    IMethods.DisplayReportResultTrack(exception);
                }
            }
        }

        #region General

        public void CheckTablesStatus()
        {
            try
            {
                lock (Lock) CreateTables(Connection);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        ///     Empties the database (logout): every table is dropped and made again, empty.
        /// </summary>
        public void DropAll()
        {
            try
            {
                lock (Lock)
                {
                    var connection = Connection;
                    foreach (var table in Tables)
                    {
                        try
                        {
                            connection.DropTable(connection.GetMapping(table));
                        }
                        catch (Exception exception)
                        {
                            IMethods.DisplayReportResultTrack(exception);
                        }
                    }

                    CreateTables(connection);
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        public SettingsAppTb GetSettingsApp()
        {
            return First<SettingsAppTb>();
        }

        #endregion

        #region Login And Options

        public void Insert_To_LoginTable(LoginDataTb login)
        {
            Replace(new[] { login });
        }

        public LoginDataTb Get_From_LoginTable()
        {
            return First<LoginDataTb>();
        }

        public void Insert_To_OptionsTable(OptionsTb options)
        {
            Replace(new[] { options });
        }

        #endregion

        #region Songs

        public void Insert_To_WeeklyTopTable(IEnumerable<WeeklyTopTb> list)
        {
            Replace(list);
        }

        public ObservableCollection<SongDataClass> Get_From_WeeklyTopTable()
        {
            return ReadAll<WeeklyTopTb, SongDataClass>();
        }

        public void Insert_ToTopSongsTable(IEnumerable<TopSongsTb> list)
        {
            Replace(list);
        }

        public ObservableCollection<SongDataClass> Get_From_TopSongsTable()
        {
            return ReadAll<TopSongsTb, SongDataClass>();
        }

        /// <summary>
        ///     The song just played goes first (as the screen inserts it at the top), so the table reads
        ///     back in the order shown: the most recent first.
        /// </summary>
        public void Insert_To_RecentlyPlayedTable(RecentlyPlayedTb song)
        {
            try
            {
                if (song == null) return;

                lock (Lock)
                {
                    var connection = Connection;
                    var others = connection.Table<RecentlyPlayedTb>().ToList().Where(row => row.Id != song.Id).ToList();
                    connection.RunInTransaction(() =>
                    {
                        connection.DeleteAll<RecentlyPlayedTb>();
                        connection.Insert(song);
                        connection.InsertAll(others, false);
                    });
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        public void Insert_To_RecentlyPlayedTable(IEnumerable<RecentlyPlayedTb> list)
        {
            Replace(list);
        }

        public ObservableCollection<SongDataClass> Get_From_RecentlyPlayedTable()
        {
            return ReadAll<RecentlyPlayedTb, SongDataClass>();
        }

        public void Insert_To_FavouritesTable(FavoriteTb song)
        {
            Replace(new[] { song });
        }

        public void Insert_To_FavouritesTable(IEnumerable<FavoriteTb> list)
        {
            Replace(list);
        }

        public ObservableCollection<SongDataClass> Get_From_FavouritesTable()
        {
            return ReadAll<FavoriteTb, SongDataClass>();
        }

        /// <summary>
        ///     Removes the favourite with this song's Id.
        /// </summary>
        public void Delete_From_FavouritesTable(FavoriteTb song)
        {
            try
            {
                if (song == null) return;
                lock (Lock) DeleteById(Connection, Connection.GetMapping<FavoriteTb>(), song);
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        #endregion

        #region Albums, Playlists And Genres

        public void Insert_To_AlbumsDataTable(IEnumerable<AlbumDataTb> list)
        {
            Replace(list);
        }

        public ObservableCollection<AlbumDataClass> Get_From_AlbumsDataTable()
        {
            return ReadAll<AlbumDataTb, AlbumDataClass>();
        }

        public void Insert_To_PlaylistsTable(IEnumerable<PlaylistTb> list)
        {
            Replace(list);
        }

        public ObservableCollection<PlaylistDataClass> Get_From_PlaylistsTable()
        {
            return ReadAll<PlaylistTb, PlaylistDataClass>();
        }

        public void Insert_To_MyPlaylistsTable(IEnumerable<MyPlaylistTb> list)
        {
            Replace(list);
        }

        public ObservableCollection<PlaylistDataClass> Get_From_MyPlaylistsTable()
        {
            return ReadAll<MyPlaylistTb, PlaylistDataClass>();
        }

        public void Insert_ToGenresCategoriesTable(IEnumerable<GenresCategoriesTb> list)
        {
            Replace(list);
        }

        public ObservableCollection<GenresDataClass> Get_From_GenresCategoriesTable()
        {
            return ReadAll<GenresCategoriesTb, GenresDataClass>();
        }

        #endregion

        #region Helpers

        /// <summary>
        ///     Writes the rows in one transaction, each replacing the stored row with its Id; a table
        ///     without an Id column keeps only the rows written last.
        /// </summary>
        private static void Replace<T>(IEnumerable<T> rows)
        {
            try
            {
                var list = rows?.Where(row => row != null).ToList();
                if (list == null || list.Count == 0) return;

                lock (Lock)
                {
                    var connection = Connection;
                    var map = connection.GetMapping<T>();
                    connection.RunInTransaction(() =>
                    {
                        if (map.FindColumnWithPropertyName("Id") == null)
                            connection.DeleteAll(map);

                        foreach (var row in list)
                        {
                            DeleteById(connection, map, row);
                            connection.Insert(row, typeof(T));
                        }
                    });
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private static void DeleteById(SQLiteConnection connection, TableMapping map, object row)
        {
            var id = map.FindColumnWithPropertyName("Id");
            if (id == null) return;

            connection.Execute($"DELETE FROM \"{map.TableName}\" WHERE \"{id.Name}\" = ?", id.GetValue(row));
        }

        private static T First<T>() where T : new()
        {
            try
            {
                lock (Lock) return Connection.Table<T>().FirstOrDefault();
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
                return default;
            }
        }

        /// <summary>
        ///     Every row of the table as TOut, in the order written; null when the table is empty.
        /// </summary>
        private static ObservableCollection<TOut> ReadAll<TTable, TOut>() where TTable : new() where TOut : new()
        {
            try
            {
                List<TTable> rows;
                lock (Lock) rows = Connection.Table<TTable>().ToList();

                if (rows.Count == 0) return null;

                var source = PropertiesByName(typeof(TTable));
                var targets = PropertiesByName(typeof(TOut)).Values
                    .Where(target => target.CanWrite && target.GetIndexParameters().Length == 0 && source.ContainsKey(target.Name)).ToList();
                return new ObservableCollection<TOut>(rows.Select(row => ConvertRow<TOut>(row, source, targets)));
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
                return null;
            }
        }

        /// <summary>
        ///     Copies the row's properties into the same-named targets of a new TOut; a column that a
        ///     table keeps as a JSON string (Publisher, Songs, TagsArray…) is read back into the
        ///     property's own type.
        /// </summary>
        private static TOut ConvertRow<TOut>(object row, Dictionary<string, PropertyInfo> source, List<PropertyInfo> targets) where TOut : new()
        {
            var result = new TOut();

            foreach (var target in targets)
            {
                try
                {
                    var value = source[target.Name].GetValue(row);
                    if (value == null) continue;

                    if (target.PropertyType.IsInstanceOfType(value))
                        target.SetValue(result, value);
                    else
                        target.SetValue(result, JsonConvert.DeserializeObject(value as string ?? JsonConvert.SerializeObject(value), target.PropertyType));
                }
                catch (Exception exception)
                {
                    IMethods.DisplayReportResultTrack(exception);
                }
            }

            return result;
        }

        /// <summary>
        ///     Public instance properties by name; a property a derived class re-declares ("new")
        ///     hides the base one.
        /// </summary>
        private static Dictionary<string, PropertyInfo> PropertiesByName(Type type)
        {
            var properties = new Dictionary<string, PropertyInfo>();
            for (var current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                foreach (var property in current.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    properties.TryAdd(property.Name, property);
            }

            return properties;
        }

        #endregion
    }
}
