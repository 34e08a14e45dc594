/*
 * Collects the details of a song file passed in by the caller and publishes it. The constructor
 * builds the price labels and takes the shared genre list, then makes the control its own
 * DataContext so the XAML bindings read these properties. Picking a cover shows it at once and
 * uploads it, and the server path is kept in PathImage. Each ComboBox handler first records which
 * list fired in TypeDialog and then calls OnSelection, which turns the selected index or text into
 * the id strings sent on submit. Publishing checks the fields, submits the track, may request
 * conversion with retries, and then removes this control and the one it was opened from.
 */
using DeepSoundClient;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DeepSoundClient.Classes.Common;
using DeepSoundClient.Classes.Tracks;
using static DeepSoundClient.Classes.User.GenresObject;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Utils;
using Microsoft.Win32;
using static DeepSoundDesktop.Functions.IMethods;
using Image = System.Windows.Controls.Image;
using TextBlock = System.Windows.Controls.TextBlock;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace DeepSoundDesktop.Forms.UserControls
{
    /// <summary>
    /// Interaction logic for UC_UploadSong.xaml
    /// </summary>
    public partial class UC_UploadSong : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by the property setters below so the bound thumbnail, placeholder, genre and
        /// price controls refresh.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private Visibility thumbnailVisibility;
        /// <summary>
        /// Shows the Image inside the cover button; the setter returns early on an equal value, so
        /// no notification is raised for it.
        /// </summary>
        public Visibility ThumbnailVisibility
        {
            get { return thumbnailVisibility; }
            set
            {
                if (thumbnailVisibility == value)
                    return;

                thumbnailVisibility = value;
                OnPropertyChanged("ThumbnailVisibility");
            }
        }
        private Visibility addImageVisibility;
        /// <summary>
        /// Always set together with ThumbnailVisibility through ToggleAddImageOptions, so exactly
        /// one of the placeholder text and the image is visible.
        /// </summary>
        public Visibility AddImageVisibility
        {
            get { return addImageVisibility; }
            set
            {
                if (addImageVisibility == value)
                    return;

                addImageVisibility = value;
                OnPropertyChanged("AddImageVisibility");
            }
        }
        /// <summary>
        /// Kept only so GoBackAndFinish can remove it from the main window after a successful
        /// publish.
        /// </summary>
        public UserControl UcSelectFileToUpload { get; }
        private ObservableCollection<DataGenres> genresList;
        /// <summary>
        /// Assigned the same collection object as ListUtils.GenresList, so a ComboBox index here is
        /// also an index into that list in OnSelection.
        /// </summary>
        public ObservableCollection<DataGenres> GenresList
        {
            get { return genresList; }
            set
            {
                if (Equals(genresList, value))
                    return;

                genresList = value;
                OnPropertyChanged("GenresList");
            }
        }
        private ObservableCollection<string> priceList = new ObservableCollection<string>();

        /// <summary>
        /// One display string per ListUtils.PriceList entry, in the same order, so OnSelection can
        /// map a selected index back to the raw price.
        /// </summary>
        public ObservableCollection<string> PriceList
        {
            get { return priceList; }
            set
            {
                if (Equals(priceList, value))
                    return;

                priceList = value;
                OnPropertyChanged("PriceList");
            }
        }




        //======================================================
        //Top Functions
        //======================================================
        private readonly string CurrencySymbol = "$";
        private readonly MainWindow MainContext;
        /// <summary>
        /// Sent as the track status: "1" after Public (index 0) is picked, "0" after Private and by
        /// default.
        /// </summary>
        private string Status = "0";
        /// <summary>
        /// The Id fields hold the values sent to SubmitTrackAsync. IdPrice starts at "0", and the
        /// others are empty until their ComboBox is used. TypeDialog names the ComboBox that fired
        /// last.
        /// </summary>
        private string PathImage = "", SongLocation = "", TypeDialog = "", IdGenres = "", IdPrice = "0", IdAgeRestriction = "", IdAllowDownloads = "";

        public UC_UploadSong(MainWindow mainContext, string title, string songLocation, UserControl ucSelectFileToUpload)
        {
            // Starts with the "Add image" text showing and the thumbnail collapsed.
            ToggleAddImageOptions(false);

            UcSelectFileToUpload = ucSelectFileToUpload;
            GenresList = ListUtils.GenresList;
            // Falls back to "$" when the site settings or their symbol are null.
            CurrencySymbol = ListUtils.SettingsSiteList?.CurrencySymbol ?? "$";
            foreach (DataPrice item in ListUtils.PriceList)
            {
                // Only these three literal spellings count as free. For example, "0.00" is listed
                // as "Free", while "1.99" with the symbol "$" is listed as "$1.99".
                if (item.Price == "0.00" || item.Price == "0.0" || item.Price == "0")
                    PriceList.Add("Free");
                else
                    PriceList.Add(CurrencySymbol + item.Price);
            }

            InitializeComponent();
            // Makes the {Binding} paths in the XAML resolve against this control's own properties.
            DataContext = this;

            ControlHelper.MakeMultiLineTextBox(DescriptionTextBox);
            ControlHelper.MakeMultiLineTextBox(LyricsTextBox);

            SongLocation = songLocation;
            MainContext = mainContext;
            TitleTextBox.Text = title;
        }

        private void ToggleAddImageOptions(bool isImageSelected)
        {
            ThumbnailVisibility = isImageSelected ? Visibility.Visible : Visibility.Collapsed;
            AddImageVisibility = isImageSelected ? Visibility.Collapsed : Visibility.Visible;
        }
        //======================================================
        //Event Controllers 
        //======================================================

        private void Btn_Return_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                GoBack();
            }
            catch (Exception exception)
            {
                DisplayReportResultTrack(exception);
            }
        }

        //======================================================
        //Functions
        //======================================================

        private void GoBack()
        {
            MainContext.UC_RemoveAppended(this);
        }
        /// <summary>
        /// Removes this control first, then the file-selection control, so the user returns past
        /// both screens.
        /// </summary>
        private void GoBackAndFinish()
        {
            GoBack();
            MainContext.UC_RemoveAppended(UcSelectFileToUpload);
        }

        /// <summary>
        /// The chosen file is shown locally before the upload starts. If the upload fails, the
        /// thumbnail stays visible but PathImage keeps its old value, which is empty on a first
        /// attempt, so publishing is refused.
        /// </summary>
        private async void UploadImage_OnClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.InitialDirectory = "c:\\";
            dlg.Filter = "Image files (*.jpg)|*.jpg|All Files (*.*)|*.*";
            dlg.RestoreDirectory = true;
            if (dlg.ShowDialog() == true)
            {
                BitmapImage img = new BitmapImage();
                img.BeginInit();
                img.UriSource = new Uri(dlg.FileName);
                img.EndInit();

                ImageSongThumbnail.Source = img;

                // Toggle visibility after setting the image source
                ToggleAddImageOptions(true);
                await UploadSongImage(dlg.FileName);
            }
        }
        private async Task UploadSongImage(string path)
        {
            // PathImage is set only when the status is 200 and the response is an
            // UploadThumbnailObject. Any other status is reported through the main window.
            var (apiStatus, respond) = await RequestsAsync.Tracks.UploadThumbnailAsync(path);

            if (apiStatus.Equals(200))
            {
                if (respond is UploadThumbnailObject result)
                    PathImage = result.Thumbnail;
            }
            else IMethods.DisplayAndHudErrorResult( MainContext, respond);
        }

        private void ShowMessage(string message = "")
        {
            MessageBox.Show(message);
        }

        private async void PurchaseOnClick(object sender, RoutedEventArgs e)
        {
            // Localized strings are looked up by key in this assembly's LocalResource set.
            var rm = new ResourceManager("DeepSoundDesktop.Language.LocalResource", Assembly.GetExecutingAssembly());
            try
            {
                // The button is disabled and relabeled before validation starts. The finally block
                // re-enables it and restores its label on every exit, including the early returns
                // below.
                ControlHelper.SetEnabled(btnPurchase, false, rm.GetString("lblPleaseWait"));

                // The checks run in the order title, description, tags, cover, and only the first
                // failure is shown. Lyrics may be empty.
                if (string.IsNullOrEmpty(TitleTextBox.Text))
                {
                    ShowMessage(rm.GetString("lblEmptySongTitle"));
                    return;
                }

                if (string.IsNullOrEmpty(DescriptionTextBox.Text))
                {
                    ShowMessage(rm.GetString("lblEmptySongDesc"));
                    return;
                }

                if (string.IsNullOrEmpty(TagsTextBox.Text))
                {
                    ShowMessage(rm.GetString("lblEmptySongTags"));
                    return;
                }

                if (string.IsNullOrEmpty(PathImage))
                {
                    ShowMessage(rm.GetString("lblEmptySongThumbnail"));
                    return;
                }
                   
                // The genre, age, download and price ids are whatever the selection handlers
                // stored, or their initial values if a ComboBox was never touched.
                var (apiStatus, respond) = await RequestsAsync.Tracks.SubmitTrackAsync(TitleTextBox.Text, DescriptionTextBox.Text, LyricsTextBox.Text, TagsTextBox.Text,
                    PathImage, SongLocation, IdGenres, Status, IdAgeRestriction, IdAllowDownloads, IdPrice, "");

                if (apiStatus.Equals(200))
                {
                    if (respond is SubmitTrackObject result)
                    {
                        // Conversion is requested when FfmpegSystem is "on" or the setting is
                        // missing. The retry call is not awaited here, so the screen closes
                        // without waiting for conversion.
                        if ((ListUtils.SettingsSiteList?.FfmpegSystem ?? "on") == "on")
                        {
                            _ = PollyController.RunRetryPolicyFunction(new List<Func<Task>>
                            {
                                () => RequestsAsync.Tracks.ConvertTrackAsync(result.AudioId, result.SongLocation)
                            }, 4, 4);
                        }

                        // For example, if AudioLocation lacks WebsiteUrl and SongLocation is
                        // "a.mp3", the result is WebsiteUrl + "/a.mp3"; otherwise AudioLocation is
                        // kept as returned.
                        result.TrackData.AudioLocation = (!result.TrackData.AudioLocation.Contains(InitializeDeepSound.WebsiteUrl) ? InitializeDeepSound.WebsiteUrl + "/" + result.SongLocation : result.TrackData.AudioLocation);

                        // Reached only on a 200 status with a SubmitTrackObject. Any other status
                        // keeps the screen open with the entered data.
                        GoBackAndFinish();
                    }
                }
                else IMethods.DisplayAndHudErrorResult(MainContext, respond); 
            }
            catch (Exception exception)
            {
                DisplayReportResultTrack(exception);
            }
            finally
            {
                ControlHelper.SetEnabled(btnPurchase, true, rm.GetString("btn_Publish"));
            }
        }

        /// <summary>
        /// Branches on TypeDialog. Genres stores the Id of the genre at that index. Price stores
        /// the raw price string, so a "Free" entry backed by "0.00" sets IdPrice to "0.00".
        /// AgeRestriction stores the index, so "All ages" gives "0" and "18+" gives "1".
        /// AllowDownloads maps the text "Yes" to "1" and "No" to "0". Availability and
        /// DisplayEmbedCode match no branch. Exceptions here are reported rather than thrown.
        /// </summary>
        public void OnSelection(int itemId, string itemString)
        {
            try
            {
                if (TypeDialog == "Genres")
                {
                    IdGenres = ListUtils.GenresList[itemId]?.Id.ToString();
                }
                else if (TypeDialog == "Price")
                {
                    IdPrice = ListUtils.PriceList[itemId]?.Price;
                }
                else if (TypeDialog == "AgeRestriction")
                {
                    IdAgeRestriction = itemId.ToString();
                }
                else if (TypeDialog == "AllowDownloads")
                {
                    if (itemString == "Yes")
                        IdAllowDownloads = "1";
                    else if (itemString == "No")
                        IdAllowDownloads = "0";
                }
            }
            catch (Exception exception)
            {
                DisplayReportResultTrack(exception);
            }
        }
  
        private void GenreComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // TypeDialog must be set before OnSelection runs, because OnSelection reads it to
            // decide which id to store.
            TypeDialog = "Genres";

            var comboBox = sender as ComboBox;
            var position = comboBox.SelectedIndex;
            var selectedValue = ((DataGenres)comboBox.SelectedValue).CateogryName; 

            OnSelection(position, selectedValue);
        }

        private void AllowDownloadsComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeDialog = "AllowDownloads";

            var comboBox = sender as ComboBox;
            var position = comboBox.SelectedIndex;
            var selectedValue = ((ComboBoxItem)comboBox.SelectedValue).Content.ToString();

            OnSelection(position, selectedValue);
        }

        private void AgeRestrictionComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeDialog = "AgeRestriction";

            var comboBox = sender as ComboBox;
            var position = comboBox.SelectedIndex;
            var selectedValue = ((ComboBoxItem)comboBox.SelectedValue).Content.ToString(); 

            OnSelection(position, selectedValue);
        }

        private void AvailabilityComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeDialog = "Availability";

            var comboBox = sender as ComboBox;
            var position = comboBox.SelectedIndex;
            var selectedValue = ((ComboBoxItem)comboBox.SelectedValue).Content.ToString();
            // Status is set here rather than in OnSelection: index 0 (Public) gives "1", and any
            // other index gives "0".
            Status = position == 0 ? "1" : "0";

            OnSelection(position, selectedValue);
        }

        private void DisplayEmbedCodeComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeDialog = "DisplayEmbedCode";

            var comboBox = sender as ComboBox;
            var position = comboBox.SelectedIndex;
            var selectedValue = ((ComboBoxItem)comboBox.SelectedValue).Content.ToString(); 

            OnSelection(position, selectedValue);
        }

        private void PriceComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeDialog = "Price";

            var comboBox = sender as ComboBox;
            var position = comboBox.SelectedIndex;
            // SelectedValue is the display string, such as "Free" or "$1.99"; OnSelection uses
            // only the position to find the raw price.
            var selectedValue = comboBox.SelectedValue.ToString();

            OnSelection(position, selectedValue);
        }
    }
}
