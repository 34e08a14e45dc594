/*
 * Signs a user in or registers a new account against a remote API, then hands control to the main
 * window. Both the login and register paths check connectivity, validate the fields in order,
 * report progress and errors in one shared dialog message, call the auth request, then set the
 * client access token and copy the returned user into the static UserDetails. A row is saved in
 * the local SQLite login table after every successful registration, but after a login only when
 * the check box is ticked. The static IsCanceled flag is set by the loading cancel button, reset
 * at the start of each attempt and checked after the response to decide whether the main window
 * opens. The other handlers close the application, open the website's password reset page, or swap
 * the side panel between its sign-up and login looks.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DeepSoundClient;
using DeepSoundClient.Classes.Auth;
using DeepSoundClient.Classes.Global;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Language;
using DeepSoundDesktop.SQLite;
using Newtonsoft.Json;

namespace DeepSoundDesktop.Forms
{
    public partial class LoginForm : Window
    {
        /// <summary>
        /// Snapshot of the check box taken at the start of a login attempt; it decides whether that
        /// login is saved locally, and changing the box while the request is pending has no effect.
        /// </summary>
        private bool _checked;
        /// <summary>
        /// These hold the values of the most recent submission; each attempt overwrites them before
        /// its request is sent, and nothing here clears them afterwards.
        /// </summary>
        private string _username = "";
        private string _password = "";
        private string _email = "";
        private string _repassword = "";
        /// <summary>
        /// Static, so every LoginForm instance shares it; true means the user cancelled while a
        /// request was pending, and the main window must not open when the response arrives.
        /// </summary>
        public static bool IsCanceled;

        public LoginForm()
        {
            try
            {
                // The XAML controls are built first, then the client services are initialized from
                // AppSettings and this assembly's simple name; a failure in either is reported
                // rather than stopping construction.
                InitializeComponent();

                //App Services
                InitializeDeepSound.Initialize(AppSettings.TripleDesAppServiceProvider, Assembly.GetExecutingAssembly().GetName(true).Name,
                    AppSettings.WebExceptionSecurity, AppSettings.SetApisReportMode);
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }
        private void LoadingCancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Only raises the flag; the request in flight keeps running, and its result is dropped
            // at the IsCanceled check after the await.
            IsCanceled = true;
        }
         
        private void Btn_Close_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shutdown stops the WPF application, and Environment.Exit(0) then ends the
                // process with exit code zero, so other windows or foreground threads do not keep
                // it alive.
                Close();
                Application.Current.Shutdown();
                Environment.Exit(0);
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }

        private void Btn_ForgotPassword_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the reset page under WebsiteUrl; UseShellExecute hands the address to the
                // operating system, which opens it with its registered handler, usually the
                // default browser, instead of treating it as an executable path.
                var process = new Process
                {
                    StartInfo = new ProcessStartInfo(InitializeDeepSound.WebsiteUrl + "/forgot-password")
                    {
                        UseShellExecute = true
                    }
                };
                process.Start();
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }

        private void Btn_Login_OnClick(object sender, RoutedEventArgs e)
        {
            // The async void method is started without being awaited, so the click handler returns
            // at once; every exception must be caught inside it, because an async void method has
            // no task to carry one.
            Btn_Login_Async();
        }
 
        private async void Btn_Login_Async()
        {
            try
            {
                // Connectivity is checked before the fields are validated, so with no connection
                // the user sees the internet message even when the fields are empty.
                if (IMethods.CheckForInternetConnection())
                {
                    try
                    {
                        // IsChecked is a nullable bool, so a null (indeterminate) state counts as
                        // unchecked.
                        _checked = btn_Check.IsChecked != null && btn_Check.IsChecked.Value;

                        // Clears a cancel left over from an earlier attempt; without this, a new
                        // login would be dropped silently once its response arrived.
                        if (IsCanceled)
                            IsCanceled = false;

                        // Puts the shared dialog into its busy state; every early return below
                        // undoes it by hiding the progress bar and showing the error icon.
                        DialogMessage.Text = LocalResource.label_PleaseWait;
                        DialogProgressBar.Visibility = Visibility.Visible;
                        IconError.Visibility = Visibility.Collapsed;

                        // Only the first empty field is reported. The test is for the exact empty
                        // string, so a username made only of spaces passes.
                        if (NameTextBox.Text == "")
                        {
                            NameTextBox.Focus();
                            DialogMessage.Text = LocalResource.label_Please_Write_Your_Username;
                            DialogProgressBar.Visibility = Visibility.Collapsed;
                            IconError.Visibility = Visibility.Visible;
                            return;
                        }

                        if (PasswordBox.Password == "")
                        {
                            PasswordBox.Focus();
                            DialogMessage.Text = LocalResource.label_Please_Write_Your_Password;
                            DialogProgressBar.Visibility = Visibility.Collapsed;
                            IconError.Visibility = Visibility.Visible;
                            return;
                        }

                      
                        try
                        {
                            _username = NameTextBox.Text;
                            _password = PasswordBox.Password;

                            // Status 200 is treated as success, and a LoginObject is then
                            // expected; for any other status the code reacts only to an
                            // ErrorObject.
                            var (apiStatus, respond) = await RequestsAsync.Auth.LoginAsync(_username, _password);
                            if (apiStatus == 200)
                            {
                                if (respond is LoginObject auth)
                                {
                                    // Stores the session token on the shared client and copies the
                                    // user fields into the static UserDetails; unlike
                                    // registration, IsArtist is not set on this path.
                                    DeepSoundClient.Current.AccessToken = auth.AccessToken;

                                    UserDetails.UserID = auth.Data.Id;
                                    UserDetails.Username = auth.Data.Username;
                                    UserDetails.Avatar = auth.Data.Avatar;
                                    UserDetails.IsPro = auth.Data.IsPro;
                                    UserDetails.Admin = auth.Data.Admin;

                                    // The saved row holds the token, the whole user object
                                    // serialized with Json.NET, and Status "Active".
                                    if (_checked)
                                    {
                                        var dbContext = new SqLiteDatabase();
                                        var sqlEntity = new DeepSoundDesktop.SQLite.DataTables.LoginDataTb
                                        {
                                            AccessToken = auth.AccessToken,
                                            UserData = JsonConvert.SerializeObject(auth.Data),
                                            UserId = auth.Data.Id.ToString(),
                                            Username = auth.Data.Username,
                                            Email = auth.Data.Email,
                                            Status = "Active"
                                        };
                                        dbContext.Insert_To_LoginTable(sqlEntity);
                                    }
                                  
                                }

                                // Reached on every 200 status, even when the response was not a
                                // LoginObject; if the user cancelled during the request, this
                                // window stays showing with the dialog still open.
                                if (IsCanceled == false)
                                {
                                    DialogHost.IsOpen = false;
                                    // The window is hidden, not closed, so this instance stays
                                    // alive; UC_Home is created with the new main window as its
                                    // argument and assigned before Show.
                                    Hide();

                                    var mainWindow = new MainWindow();
                                    mainWindow._ucHome = new Forms.UserControls.UC_Home(mainWindow);
                                    mainWindow.Show();
                                }
                            }
                            else
                            {
                                // A non-200 response of any other type changes nothing on screen,
                                // so the progress bar stays visible.
                                if (respond is ErrorObject errorObject)
                                {
                                    DialogMessage.Text = errorObject.Error;
                                    DialogProgressBar.Visibility = Visibility.Collapsed;
                                    IconError.Visibility = Visibility.Visible;
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            exception.DisplayReportResultTrack();
                        }
                    }
                    catch (Exception e)
                    {
                        e.DisplayReportResultTrack();
                    }
                }
                else
                {
                    DialogMessage.Text = LocalResource.label_Please_Check_Your_Internet;
                    DialogProgressBar.Visibility = Visibility.Collapsed;
                    IconError.Visibility = Visibility.Visible;
                }
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
                // Closes the dialog so an exception caught at this level does not leave it in the
                // busy state.
                DialogHost.IsOpen = false;
            }
        }

        /// <summary>
        /// Follows the same flow as login but needs four fields. It always saves the session
        /// locally, whatever the check box says, sets IsArtist, and also shows an exception's
        /// message in the dialog.
        /// </summary>
        private async void Btn_Register_Async()
        {
            try
            {
                if (IMethods.CheckForInternetConnection())
                {
                    try
                    {
                        if (IsCanceled)
                            IsCanceled = false;

                        DialogMessage.Text = LocalResource.label_PleaseWait;
                        DialogProgressBar.Visibility = Visibility.Visible;
                        IconError.Visibility = Visibility.Collapsed;

                        // Checks run in this order: username, email, password, confirmation. The
                        // password and its confirmation are not compared with each other here.
                        if (RegisterUsernameTextBox.Text == "")
                        {
                            RegisterUsernameTextBox.Focus();
                            DialogMessage.Text = LocalResource.label_Please_Write_Your_Username;
                            DialogProgressBar.Visibility = Visibility.Collapsed;
                            IconError.Visibility = Visibility.Visible;
                            return;
                        }

                        if (RegisterEmailTextBox.Text == "")
                        {
                            RegisterEmailTextBox.Focus();
                            DialogMessage.Text = LocalResource.label_Please_Write_Your_Email;
                            DialogProgressBar.Visibility = Visibility.Collapsed;
                            IconError.Visibility = Visibility.Visible;
                            return;
                        }

                        if (RegisterPasswordTextBox.Password == "")
                        {
                            RegisterPasswordTextBox.Focus();
                            DialogMessage.Text = LocalResource.label_Please_Write_Your_Password;
                            DialogProgressBar.Visibility = Visibility.Collapsed;
                            IconError.Visibility = Visibility.Visible;
                            return;
                        }

                        if (RegisterConfirmPasswordTextBox.Password == "")
                        {
                            RegisterConfirmPasswordTextBox.Focus();
                            DialogMessage.Text = LocalResource.label_Please_Confirm_Password;
                            DialogProgressBar.Visibility = Visibility.Collapsed;
                            IconError.Visibility = Visibility.Visible;
                            return;
                        }

                        _username = RegisterUsernameTextBox.Text;
                        _email = RegisterEmailTextBox.Text;
                        _password = RegisterPasswordTextBox.Password;
                        _repassword = RegisterConfirmPasswordTextBox.Password; 

                        // On status 200 a RegisterObject is expected; for any other status the
                        // code shows the text of an ErrorObject.
                        var (apiStatus, respond) = await RequestsAsync.Auth.RegisterAsync(_username, _email, _username, _password, _repassword);
                        if (apiStatus == 200)
                        {
                            if (respond is RegisterObject auth)
                            {
                                DeepSoundClient.Current.AccessToken = auth.AccessToken;

                                UserDetails.UserID = auth.Data.Id;
                                UserDetails.Username = auth.Data.Username;
                                UserDetails.Avatar = auth.Data.Avatar;
                                UserDetails.IsArtist = auth.Data.Artist;
                                UserDetails.IsPro = auth.Data.IsPro;
                                UserDetails.Admin = auth.Data.Admin;

                                // Unlike login, this row is written without looking at the
                                // remember check box.
                                var dbContext = new SqLiteDatabase();
                                var sqlEntity = new DeepSoundDesktop.SQLite.DataTables.LoginDataTb
                                {
                                    AccessToken = auth.AccessToken,
                                    UserData = JsonConvert.SerializeObject(auth.Data),
                                    UserId = auth.Data.Id.ToString(),
                                    Username = auth.Data.Username,
                                    Email = auth.Data.Email,
                                    Status = "Active"
                                };
                                dbContext.Insert_To_LoginTable(sqlEntity);

                                if (IsCanceled == false)
                                {
                                    DialogHost.IsOpen = false;
                                    Hide();

                                    var mainWindow = new MainWindow();
                                    mainWindow._ucHome = new Forms.UserControls.UC_Home(mainWindow);
                                    // The continuation after the await runs on the UI thread, so
                                    // this sleep blocks the window for two seconds between
                                    // creating the main window and showing it.
                                    Thread.Sleep(2000);
                                    mainWindow.Show();
                                }
                            }
                        }
                        else
                        {
                            if (respond is ErrorObject errorObject)
                            {
                                DialogMessage.Focus();
                                DialogMessage.Text = errorObject.Error;
                                DialogProgressBar.Visibility = Visibility.Collapsed;
                                IconError.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Unlike the login path, the exception message is shown in the dialog
                        // before it is reported.
                        DialogMessage.Focus();
                        DialogMessage.Text = e.Message;
                        DialogProgressBar.Visibility = Visibility.Collapsed;
                        IconError.Visibility = Visibility.Visible;
                        e.DisplayReportResultTrack();
                    }
                }
                else
                {
                    DialogMessage.Text = LocalResource.label_Please_Check_Your_Internet;
                    DialogProgressBar.Visibility = Visibility.Collapsed;
                    IconError.Visibility = Visibility.Visible;
                }

            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
                DialogHost.IsOpen = false;
            }
        }

        private void Btn_Login_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter starts the same login routine as the button; other keys are ignored.
            if (e.Key == Key.Enter)
                Btn_Login_Async();
        }

        private void Btn_SignUp_OnClick(object sender, RoutedEventArgs e)
        {
            Btn_Register_Async();
        }
         
        private void Btn_NewAccount_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only swaps the side panel heading and text to their sign-up versions; the input
                // fields themselves are not changed here.
                RightBigText.Content = LocalResource.label_SignUp;
                RightSmallText.Text = LocalResource.label_RightSmallTextSignUp;
                // The pack URI is built from this assembly's name, so the background image must be
                // compiled as a resource into this assembly, or loading throws and the error is
                // reported.
                RightImage.ImageSource = new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component//Images/Backgrounds/signUpBg.png", UriKind.Absolute));
            }

            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }

        private void Btn_Back_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Restores the login heading, text and background, undoing Btn_NewAccount_OnClick.
                RightBigText.Content = LocalResource.label_Login;
                RightSmallText.Text = LocalResource.label_RightTextLogin;
                RightImage.ImageSource = new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component//Images/Backgrounds/loginBg.png", UriKind.Absolute));
            }
            catch (Exception exception)
            {
                exception.DisplayReportResultTrack();
            }
        }
    }
}
