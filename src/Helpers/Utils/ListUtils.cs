/*
 * Keeps program-wide genre and price lists and fills them from the local database and the server.
 * LoadGenresList shows the stored genres first, then replaces them with the server's and writes
 * those back to the database; LoadPriceList takes only the server's prices. Both change the bound
 * collections through IMethods.RunOnUiThread, since WPF collections bound to controls are changed
 * on the UI thread. Failures are reported through DisplayReportResultTrack and never thrown to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.User;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.SQLite;
using static DeepSoundDesktop.SQLite.DataTables;

namespace DeepSoundDesktop.Helpers.Utils
{
    public static class ListUtils
    {
        /// <summary>
        ///     The site options, set once they are fetched.
        /// </summary>
        public static OptionsTb SettingsSiteList { get; set; }

        /// <summary>
        ///     The genres, one collection for the whole program (the upload screens bind to it).
        /// </summary>
        public static ObservableCollection<GenresObject.DataGenres> GenresList { get; } = new ObservableCollection<GenresObject.DataGenres>();

        /// <summary>
        ///     The prices a track may be sold at, one collection for the whole program.
        /// </summary>
        public static ObservableCollection<DataPrice> PriceList { get; } = new ObservableCollection<DataPrice>();

        /// <summary>
        ///     The stored genres first, then the server's, which are stored in turn.
        /// </summary>
        public static async Task LoadGenresList()
        {
            try
            {
                // The database read runs on a worker thread; it gives null when the table is empty
                // or the read fails, and then the list is left as it was.
                var stored = await Task.Run(() => new SqLiteDatabase().Get_From_GenresCategoriesTable());
                if (stored != null)
                    IMethods.RunOnUiThread(() => Replace(GenresList, stored));

                var (apiStatus, respond) = await RequestsAsync.User.GenresAsync();
                // Only a 200 status with at least one genre replaces the list, so an empty or
                // failed answer keeps the stored genres on screen.
                if (apiStatus == 200 && respond is GenresObject { Data.Count: > 0 } result)
                {
                    IMethods.RunOnUiThread(() => Replace(GenresList, result.Data));

                    // Only the stored copy gets its category name HTML-decoded; GenresList holds
                    // the server's text as received. Stored rows replace those with the same Id.
                    await Task.Run(() => new SqLiteDatabase().Insert_ToGenresCategoriesTable(result.Data.Select(genre => new GenresCategoriesTb
                    {
                        Id = genre.Id,
                        CateogryName = IMethods.HtmlDecodestring(genre.CateogryName),
                        Time = genre.Time,
                        Color = genre.Color,
                        BackgroundThumb = genre.BackgroundThumb,
                        Tracks = genre.Tracks
                    }).ToList()));
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        public static async Task LoadPriceList()
        {
            try
            {
                var (apiStatus, respond) = await RequestsAsync.Common.GetPricesAsync();
                // Any non-null Data replaces the prices, so an empty list from the server clears
                // PriceList.
                if (apiStatus == 200 && respond is PricesObject { Data: not null } result)
                    IMethods.RunOnUiThread(() => Replace(PriceList, result.Data));
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        /// <summary>
        ///     Removes every item that matches (also called as ListUtils.RemoveAll(list, …)).
        /// </summary>
        public static void RemoveAll<T>(this ObservableCollection<T> collection, Func<T, bool> match)
        {
            if (collection == null || match == null) return;

            // Walking from the end means RemoveAt never shifts an item that is still to be
            // checked: for [a, b, c] with a and b matching, i=2 keeps c, i=1 removes b, i=0
            // removes a.
            for (var i = collection.Count - 1; i >= 0; i--)
            {
                if (match(collection[i]))
                    collection.RemoveAt(i);
            }
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            if (collection == null || items == null) return;

            // The items are copied first, so adding a collection to itself does not change it
            // while it is being enumerated; each Add raises its own change notification.
            foreach (var item in items.ToList())
                collection.Add(item);
        }

        private static void Replace<T>(ObservableCollection<T> collection, IEnumerable<T> items)
        {
            // A null items argument leaves the collection empty, because AddRange returns without
            // adding.
            collection.Clear();
            collection.AddRange(items);
        }
    }
}
