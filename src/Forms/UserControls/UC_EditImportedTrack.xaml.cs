/*
 * Lets the user edit an imported track and save it back to the server. The constructor runs Init,
 * which builds the genre and price lists and loads the markup, then SetData, which fills the
 * controls and the Id fields from the track. Each combo box handler sets TypeDialog and passes the
 * selected index and text to OnSelection, which updates the matching Id field. Picking an image
 * previews it locally and uploads it; the returned reference is kept in PathImage. Save checks the
 * required fields, sends the form values with EditTrackAsync and, on success, closes this screen
 * and the import screen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DeepSoundClient.Classes.Tracks;
using DeepSoundClient.Classes.User;
using DeepSoundClient.Requests;
using DeepSoundDesktop.Functions;
using DeepSoundDesktop.Helpers;
using DeepSoundDesktop.Helpers.Utils;
using Microsoft.Win32;
using static DeepSoundClient.Classes.User.GenresObject;

namespace DeepSoundDesktop.Forms.UserControls
{
    public partial class UC_EditImportedTrack : UserControl , INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called by the property setters so the markup bindings for visibility, genres and prices
        /// refresh; the null-conditional call does nothing while no handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Variables

        /// <summary>
        /// The track being edited, set once in the constructor; SetData reads its initial values
        /// and the save handler reads its AudioId.
        /// </summary>
        private readonly DeepSoundClient.Classes.Global.SoundDataObject SongsClass;

        private Visibility _thumbnailVisibility;
        private Visibility _addImageVisibility;

        /// <summary>
        /// Display strings for the price combo box, built in Init in the same order as
        /// ListUtils.PriceList, so a selected index also points at the matching raw price.
        /// </summary>
        private ObservableCollection<string> _priceList = new ObservableCollection<string>();
        private ObservableCollection<DataGenres> _genresList;

        private MainWindow MainContext;
        /// <summary>
        /// curuncy Symbol
        /// </summary>
        private string CurrencySymbol = "$";

        /// <summary>
        /// Sent as "privacy"; SetData starts it from the track's Availability and the availability
        /// handler rewrites it.
        /// </summary>
        private string Status = "0";
        /// <summary>
        /// Server thumbnail reference from a successful upload; while it is empty, save sends no
        /// "song-thumbnail".
        /// </summary>
        private string PathImage = "";
        /// <summary>
        /// Names the combo box behind the current selection so OnSelection updates the right field;
        /// each handler sets it just before calling OnSelection.
        /// </summary>
        private string TypeDialog = "";

        /// <summary>
        /// Form values sent on save, kept as strings; SetData fills them from the track and the
        /// combo handlers overwrite them.
        /// </summary>
        private string IdGenres = "";
        private string IdPrice = "0";
        private string IdAgeRestriction = "";
        private string IdAllowDownloads = "";
        #endregion

        #region Properties

        public Visibility ThumbnailVisibility
        {
            get => _thumbnailVisibility;
            set
            {
                // The early return skips PropertyChanged when the value does not change.
                if (_thumbnailVisibility == value)
                    return;

                _thumbnailVisibility = value;
                OnPropertyChanged(nameof(ThumbnailVisibility));
            }
        }

        public Visibility AddImageVisibility
        {
            get => _addImageVisibility;
            set
            {
                if (_addImageVisibility == value)
                    return;

                _addImageVisibility = value;
                OnPropertyChanged(nameof(AddImageVisibility));
            }
        }

        /// <summary>
        /// The import screen that opened this one; GoBackAndFinish removes it after a successful
        /// save.
        /// </summary>
        public UserControl UcImportMusic { get; }

        public ObservableCollection<DataGenres> GenresList
        {
            get => _genresList;
            set
            {
                if (Equals(_genresList, value)) return;
                _genresList = value;
                OnPropertyChanged(nameof(GenresList));
            }
        }

        public ObservableCollection<string> PriceList
        {
            get => _priceList;
            set
            {
                if (Equals(_priceList, value)) return;
                _priceList = value;
                OnPropertyChanged(nameof(PriceList));
            }
        }

        #endregion

        #region Load

        public UC_EditImportedTrack(MainWindow mainContext, DeepSoundClient.Classes.Global.SoundDataObject songsClass , UserControl ucImportMusic)
        {
            UcImportMusic = ucImportMusic;
            // Init must run first because it calls InitializeComponent, and SetData then writes
            // into the controls that creates.
            Init(mainContext);
            SongsClass = songsClass;
            SetData();
        }

        private void Init(MainWindow mainContext)
        {
            MainContext = mainContext;

            // Filled before InitializeComponent and DataContext, so the genre combo box finds its
            // items when the binding first resolves.
            GenresList = ListUtils.GenresList;

            CurrencySymbol = ListUtils.SettingsSiteList?.CurrencySymbol ?? "$";

            //Price List
            foreach (var item in ListUtils.PriceList)
            {
                // Zero prices in any of the three spellings show as "Free"; any other price gets
                // the currency symbol, e.g. "2.99" shows as "$2.99".
                if (item.Price == "0.00" || item.Price == "0.0" || item.Price == "0")
                {
                    PriceList.Add("Free");
                }
                else
                {
                    PriceList.Add(CurrencySymbol + item.Price);
                }
            }

            InitializeComponent();
            // Binds the markup's {Binding ...} paths to this control's own properties.
            DataContext = this;

            ControlHelper.MakeMultiLineTextBox(DescriptionTextBox);
            ControlHelper.MakeMultiLineTextBox(LyricsTextBox);
        }

        private void SetData()
        {
            try
            {
                if (SongsClass != null)
                {
                    // Reset so save does not resend a thumbnail unless the user uploads a new one.
                    PathImage = "";

                    //image
                    if (!string.IsNullOrWhiteSpace(SongsClass.Thumbnail))
                    {
                        var image = new BitmapImage();
                        image.BeginInit();
                        image.UriSource = new Uri(SongsClass.Thumbnail);
                        image.EndInit();
                        ImageSongThumbnail.Source = image;
                    }

                    // Shows the thumbnail or the "Add image" text, depending on whether the track
                    // has a thumbnail URL.
                    ToggleAddImageOptions(!string.IsNullOrWhiteSpace(SongsClass.Thumbnail));

                    TitleTextBox.Text = SongsClass.Title;
                    DescriptionTextBox.Text = IMethods.HtmlDecodestring(SongsClass.Description);
                    LyricsTextBox.Text = IMethods.HtmlDecodestring(SongsClass.Lyrics);
                    TagsTextBox.Text = SongsClass.Tags;

                    var categoryName = IMethods.HtmlDecodestring(SongsClass.CategoryName);
                    // Compares the HTML-decoded category name with each genre's CateogryName and
                    // keeps the first match or null.
                    var select = GenresList.Where(d => d.CateogryName == categoryName).FirstOrDefault();
                    // IndexOf returns -1 for a null match, which leaves the genre combo box with
                    // no selection.
                    GenreComboBox.SelectedIndex = GenresList.IndexOf(select);

                    // A zero price selects the first entry; any other price is looked up by its
                    // text.
                    if (SongsClass.Price == 0)
                    {
                        PriceComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        // The price is matched as a string, e.g. Price 2.99 matches an entry
                        // "2.99". Because the display list has the same order, that index also
                        // selects the right display item.
                        var selectPrice = ListUtils.PriceList.Where(d => d.Price == SongsClass.Price.ToString()).FirstOrDefault();
                        PriceComboBox.SelectedIndex = ListUtils.PriceList.IndexOf(selectPrice);
                    }

                    // Zero selects the first item; any other value selects the second. Downloads list
                    // "Yes" (1) first, so there zero selects "No".
                    AgeRestrictionComboBox.SelectedIndex = (SongsClass.AgeRestriction == 0) ? 0 : 1;
                    AllowDownloadsComboBox.SelectedIndex = (SongsClass.AllowDownloads == 0) ? 1 : 0;
                    AvailabilityComboBox.SelectedIndex = (SongsClass.Availability == 0) ? 0 : 1;
                    // Status follows the availability handler's mapping: public (Availability 0)
                    // sends "1", private sends "0".
                    Status = SongsClass.Availability == 0 ? "1" : "0";

                    // Setting SelectedIndex above fires the SelectionChanged handlers, which
                    // overwrite these fields; assigning them last leaves the track's own values as
                    // the starting state.
                    IdGenres = SongsClass.CategoryId.ToString();

                    IdPrice = SongsClass.Price.ToString();

                    IdAgeRestriction = SongsClass.AgeRestriction.ToString();

                    IdAllowDownloads = SongsClass.AllowDownloads.ToString();
                }
            }
            catch (Exception e)
            {
                // Any failure while filling the controls is reported, and the screen stays open
                // with whatever was set before it.
                IMethods.DisplayReportResultTrack(e);
            }
        }

        /// <summary>
        /// Sets visibility of ThumbnailVisibility and AddImageVisibility properties based on the provided condition.
        /// </summary>
        /// <param name="isImageSelected">Flag indicating whether an image is selected and whether the add image options should be shown.</param>
        private void ToggleAddImageOptions(bool isImageSelected)
        {
            // Hidden instead of Collapsed keeps the layout space, so the 200x200 button looks the
            // same in both states.
            ThumbnailVisibility = isImageSelected ? Visibility.Visible : Visibility.Hidden;
            AddImageVisibility = isImageSelected ? Visibility.Hidden : Visibility.Visible;
        }

        #endregion

        #region Functions

        private void Btn_Return_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                GoBack();
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
        }

        private void GoBack()
        {
            // Hands this control to the main window's UC_RemoveAppended.
            MainContext.UC_RemoveAppended(this);
        }

        private void GoBackAndFinish()
        {
            // Removes this screen first, then the import screen that opened it.
            GoBack();
            MainContext.UC_RemoveAppended(UcImportMusic);
        }

        private async void UploadImage_OnClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.InitialDirectory = "c:\\";
            //filter the file extensions as per the requirement.
            dialog.Filter = "Image files (*.jpg)|*.jpg|All Files (*.*)|*.*";
            dialog.RestoreDirectory = true;
            // ShowDialog returns false or null when the user cancels, and then nothing changes.
            if (dialog.ShowDialog() == true)
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(dialog.FileName);
                image.EndInit();

                // The local file is previewed before the upload, so the preview appears even if
                // the upload fails.
                ImageSongThumbnail.Source = image;

                ToggleAddImageOptions(true);

                //Upload Image
                await UploadSongImage(dialog.FileName);
            }
        }

        private async Task UploadSongImage(string path)
        {
            // Only a 200 status with an UploadThumbnailObject sets PathImage; any other status
            // shows the error and leaves PathImage as it was.
            var (apiStatus, respond) = await RequestsAsync.Tracks.UploadThumbnailAsync(path);
            if (apiStatus.Equals(200))
            {
                if (respond is UploadThumbnailObject result)
                {
                    PathImage = result.Thumbnail;
                }
            }
            else
            {
                IMethods.DisplayAndHudErrorResult(MainContext, respond);
            }
        }

        private void ShowMessage(string message = "")
        {
            MessageBox.Show(message);
        }

        private async void BtnSaveOnClick(object sender, RoutedEventArgs e)
        {
            // Load Language
            ResourceManager res_man = new ResourceManager("DeepSoundDesktop.Language.LocalResource", Assembly.GetExecutingAssembly());

            try
            {
                // The button is disabled and shows the please-wait text while saving; the finally
                // block re-enables it, including after the early validation returns.
                ControlHelper.SetEnabled(btnSave, false, res_man.GetString("lblPleaseWait"));

                // Title, description and tags are required. An empty one shows a localized message
                // and stops the save before any request is sent.
                if (string.IsNullOrEmpty(TitleTextBox.Text))
                {
                    ShowMessage(res_man.GetString("lblEmptySongTitle"));
                    return;
                }

                if (string.IsNullOrEmpty(DescriptionTextBox.Text))
                {
                    ShowMessage(res_man.GetString("lblEmptySongDesc"));
                    return;
                }

                if (string.IsNullOrEmpty(TagsTextBox.Text))
                {
                    ShowMessage(res_man.GetString("lblEmptySongTags"));
                    return;
                }

                // Keys are the form field names the edit request sends; genre, privacy, age
                // restriction, price and downloads come from the string fields, not straight from
                // the combo boxes.
                Dictionary<string, string> data = new Dictionary<string, string>()
                {
                    {"title",TitleTextBox.Text},
                    {"description",DescriptionTextBox.Text},
                    {"tags",TagsTextBox.Text},
                    {"category_id",IdGenres},
                    {"privacy",Status},
                    {"age_restriction",IdAgeRestriction},
                    {"song-price",IdPrice},
                    {"lyrics",LyricsTextBox.Text},
                    {"allow_downloads",IdAllowDownloads}
                };

                // The thumbnail is added only after a successful upload in this session.
                if (!string.IsNullOrEmpty(PathImage))
                {
                    data.Add("song-thumbnail", PathImage);
                }

                var (apiStatus, respond) = await RequestsAsync.Tracks.EditTrackAsync(SongsClass.AudioId, false, data);
                if (apiStatus.Equals(200))
                {
                    // Only a 200 status with an EditTrackObject closes the screens; a 200 with any
                    // other object leaves the screen open and shows no message.
                    if (respond is EditTrackObject result)
                    {
                        GoBackAndFinish();
                    }
                }
                else
                {
                    IMethods.DisplayAndHudErrorResult(MainContext, respond);
                }
            }
            catch (Exception exception)
            {
                IMethods.DisplayReportResultTrack(exception);
            }
            finally
            {
                // Restores the button text and enables the button whether the save succeeded,
                // failed or stopped at validation.
                ControlHelper.SetEnabled(btnSave, true, res_man.GetString("lblSave"));
            }
        }

        #endregion

        #region Event

        /// <summary>
        /// Updates the Id field for the combo box named by TypeDialog. Availability and
        /// DisplayEmbedCode match no branch, so nothing changes here for them.
        /// </summary>
        public void OnSelection(int itemId, string itemString)
        {
            try
            {
                if (TypeDialog == "Genres")
                {
                    // itemId indexes ListUtils.GenresList, the same collection Init gave to
                    // GenresList, so it matches the combo box order.
                    IdGenres = ListUtils.GenresList[itemId]?.Id.ToString();
                }
                else if (TypeDialog == "Price")
                {
                    // Stores the raw price, e.g. the display item "$2.99" at index 2 becomes the
                    // "2.99" at index 2 in ListUtils.PriceList.
                    IdPrice = ListUtils.PriceList[itemId]?.Price;
                }
                else if (TypeDialog == "AgeRestriction")
                {
                    // The index is used as the value: 0 for "All ages" and 1 for "18+".
                    IdAgeRestriction = itemId.ToString();
                }
                else if (TypeDialog == "AllowDownloads")
                {
                    // Maps the item text, not the index: "Yes" becomes "1" and "No" becomes "0".
                    if (itemString == "Yes")
                    {
                        IdAllowDownloads = "1";
                    }
                    else if (itemString == "No")
                    {
                        IdAllowDownloads = "0";
                    }
                }
            }
            catch (Exception e)
            {
                IMethods.DisplayReportResultTrack(e);
            }
        }

        private void GenreComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeDialog = "Genres";
            var comboBox = sender as ComboBox;
            var selectedIndex = comboBox.SelectedIndex;
            // The genre items are DataGenres objects, so the name comes from CateogryName rather
            // than a ComboBoxItem.
            var selectedValue = (comboBox.SelectedValue as DataGenres).CateogryName;

            OnSelection(selectedIndex, selectedValue);
        }

        private void AllowDownloadsComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeDialog = "AllowDownloads";
            var comboBox = sender as ComboBox;
            var selectedIndex = comboBox.SelectedIndex;
            var selectedValue = ((comboBox.SelectedValue as ComboBoxItem).Content).ToString();

            OnSelection(selectedIndex, selectedValue);
        }

        private void AgeRestrictionComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeDialog = "AgeRestriction";
            var comboBox = sender as ComboBox;
            var selectedIndex = comboBox.SelectedIndex;
            var selectedValue = ((comboBox.SelectedValue as ComboBoxItem).Content).ToString();

            OnSelection(selectedIndex, selectedValue);
        }

        private void AvailabilityComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeDialog = "Availability";
            var comboBox = sender as ComboBox;
            var selectedIndex = comboBox.SelectedIndex;
            var selectedValue = ((comboBox.SelectedValue as ComboBoxItem).Content).ToString();

            // Index 0 ("Public") sends privacy "1"; index 1 ("Private") sends "0".
            Status = (selectedIndex == 0) ? "1" : "0";

            OnSelection(selectedIndex, selectedValue);
        }

        private void DisplayEmbedCodeComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // OnSelection has no branch for this type, and no field here keeps the choice.
            TypeDialog = "DisplayEmbedCode";
            var comboBox = sender as ComboBox;
            var selectedIndex = comboBox.SelectedIndex;
            var selectedValue = ((comboBox.SelectedValue as ComboBoxItem).Content).ToString();

            OnSelection(selectedIndex, selectedValue);
        }

        private void PriceComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeDialog = "Price";
            var comboBox = sender as ComboBox;
            var selectedIndex = comboBox.SelectedIndex;
            // The price items are the display strings from PriceList, such as "Free" or "$2.99".
            var selectedValue = comboBox.SelectedValue.ToString();

            OnSelection(selectedIndex, selectedValue);
        }

        #endregion
    }
}
