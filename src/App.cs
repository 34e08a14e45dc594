/*
 * Runs once at application start: it optionally tightens connection settings, initializes the
 * client library, creates cache folders, registers mappings, checks the local database tables,
 * then applies a language and chooses the first window. The database drives both the language
 * choice and the login choice. The saved language setting wins over the default from AppSettings.
 * A stored login row opens the main window directly, otherwise the login form opens. Genre and
 * price lists load last, without waiting for them.
 */
using DeepSoundClient;
using DeepSoundClient.Classes.Global;
using DeepSoundDesktop.Forms;
using DeepSoundDesktop.Forms.UserControls;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Utils;
using DeepSoundDesktop.SQLite;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace DeepSoundDesktop
{
    public partial class App
    {
        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            try
            {
                if (AppSettings.WebExceptionSecurity)
                {
                    ServicePointManager.Expect100Continue = true;
                    // The callback accepts a server certificate only when the platform reported no
                    // policy errors.
                    ServicePointManager.ServerCertificateValidationCallback = (a, c, d, by) => by == SslPolicyErrors.None;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
                }

                InitializeDeepSound.Initialize(AppSettings.TripleDesAppServiceProvider, Assembly.GetExecutingAssembly().GetName(true).Name, AppSettings.WebExceptionSecurity, AppSettings.SetApisReportMode);

                IMethods.CreateCachedFolders();

                ClassMapper.SetMappers();

                SqLiteDatabase sqLiteDatabase = new SqLiteDatabase();
                sqLiteDatabase.CheckTablesStatus();

                try
                {
                    var setting = sqLiteDatabase.GetSettingsApp();
                    // The ?. lets a missing settings row fall through to the default language.
                    string langStyle = !string.IsNullOrEmpty(setting?.LangResources) ? setting.LangResources : AppSettings.LangResources;
                    if (!string.IsNullOrWhiteSpace(langStyle))
                    {
                        if (langStyle == "ar" || langStyle == "Arabic" || langStyle == "ar-AR")
                            AppSettings.FlowDirectionRightToLeft = true;

                        IMethods.ChangeLanguage(langStyle);
                    }
                }
                catch (Exception exception)
                {
                    // A language failure is only reported, so startup still goes on to open a
                    // window.
                    IMethods.DisplayReportResultTrack(exception);
                }

                var userData = sqLiteDatabase.Get_From_LoginTable();
                if (userData != null)
                {
                    // The stored token is set before the main window is created.
                    DeepSoundClient.Current.AccessToken = userData.AccessToken;

                    var user = JsonConvert.DeserializeObject<UserDataObject>(userData.UserData);
                    // If the stored user JSON deserializes to null, UserDetails keeps its earlier
                    // values.
                    if (user != null)
                    {
                        UserDetails.UserID = user.Id;
                        UserDetails.IsArtist = user.Artist;
                        UserDetails.Username = user.Username;
                        UserDetails.Avatar = user.Avatar;
                        UserDetails.IsPro = user.IsPro;
                    }

                    MainWindow mainWindow = new MainWindow();
                    mainWindow._ucHome = new UC_Home(mainWindow);

                    // This blocks the UI thread for 2.5 seconds before the window appears.
                    Thread.Sleep(2500);

                    mainWindow.Show();
                }
                else
                {
                    new LoginForm().Show();
                }

                // These tasks are not awaited, so exceptions raised after their first await do not
                // reach the catch below.
                ListUtils.LoadGenresList().ConfigureAwait(false);
                ListUtils.LoadPriceList().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // A failure before a window is shown means this handler opens none.
                IMethods.DisplayReportResultTrack(exception);
            }
        }
    }
}
