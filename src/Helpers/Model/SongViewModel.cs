/*
 * Holds one song's upload fields as bindable properties whose setters raise PropertyChanged only
 * when the stored value actually changes, so WPF bindings refresh without redundant notifications.
 * The constructor reads shared state from ListUtils. It reuses the shared genres collection and
 * converts each price entry into a display string, turning zero amounts into "Free" and prefixing
 * the others with the site currency symbol. It also sets the starting visibility state: progress,
 * thumbnail, error and success are hidden, and the add-image prompt is shown.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;
using DeepSoundDesktop.Helpers.Utils;

namespace DeepSoundDesktop.Helpers.Model;

public class SongViewModel : INotifyPropertyChanged
{
    private string songId;
    private string fileName;
    private string fileLocation;
    private string thumbnailPath;
    private string idGenres;
    private string idPrice;
    private string idAgeRestriction;
    private string idAllowDownloads;
    private string selectionType;
    private string status;
    private string songDescription;
    private string songLyrics;
    private string songTags;
    private string pathImage;
    private bool isUploaded;
    private Visibility showError;
    private Visibility showSuccess;
    /// <summary>
    /// Backing store of ErrorText; assigning this field directly, instead of the property, raises
    /// no PropertyChanged, so bound views keep showing the old text.
    /// </summary>
    public string errorText;
    private BitmapImage imageBitmap;
    private Visibility progressBarVisibility;
    private Visibility thumbnailVisibility;
    private Visibility addSongImageVisibility;
    private ObservableCollection<DeepSoundClient.Classes.User.GenresObject.DataGenres> genresList;
    /// <summary>
    /// Initialised here because the constructor calls PriceList.Add before anything else could
    /// assign a collection; without it, Add would throw a NullReferenceException.
    /// </summary>
    private ObservableCollection<string> priceList = new ObservableCollection<string>();
    /// <summary>
    /// Default symbol; the constructor replaces it with the site setting before any price string is
    /// built.
    /// </summary>
    private string CurrencySymbol  = "$";

    public string SongId
    {
        get => songId;
        set
        {
            // Ordinal comparison, so values that differ only in case, such as "rock" and "Rock",
            // count as a change and notify, while null to null raises nothing.
            if (string.Equals(songId, value, StringComparison.Ordinal)) return;

            songId = value;
            OnPropertyChanged("SongId");
        }
    }

    public string FileName
    {
        get => fileName;
        set
        {
            if (string.Equals(fileName, value, StringComparison.Ordinal)) return;

            fileName = value;
            OnPropertyChanged("FileName");
        }
    }

    public string FileLocation
    {
        get => fileLocation;
        set
        {
            if (string.Equals(fileLocation, value, StringComparison.Ordinal)) return;

            fileLocation = value;
            OnPropertyChanged("FileLocation");
        }
    }

    public string ThumbnailPath
    {
        get => thumbnailPath;
        set
        {
            if (string.Equals(thumbnailPath, value, StringComparison.Ordinal)) return;

            thumbnailPath = value;
            OnPropertyChanged("ThumbnailPath");
        }
    }

    public string IdGenres
    {
        get => idGenres;
        set
        {
            if (string.Equals(idGenres, value, StringComparison.Ordinal)) return;

            idGenres = value;
            OnPropertyChanged("IdGenres");
        }
    }

    public string IdPrice
    {
        get => idPrice;
        set
        {
            if (string.Equals(idPrice, value, StringComparison.Ordinal)) return;

            idPrice = value;
            OnPropertyChanged("IdPrice");
        }
    }

    public string IdAgeRestriction
    {
        get => idAgeRestriction;
        set
        {
            if (string.Equals(idAgeRestriction, value, StringComparison.Ordinal)) return;

            idAgeRestriction = value;
            OnPropertyChanged("IdAgeRestriction");
        }
    }

    public string IdAllowDownloads
    {
        get => idAllowDownloads;
        set
        {
            if (string.Equals(idAllowDownloads, value, StringComparison.Ordinal)) return;

            idAllowDownloads = value;
            OnPropertyChanged("IdAllowDownloads");
        }
    }

    public string SelectionType
    {
        get => selectionType;
        set
        {
            if (string.Equals(selectionType, value, StringComparison.Ordinal)) return;

            selectionType = value;
            OnPropertyChanged("SelectionType");
        }
    }

    public string Status
    {
        get => status;
        set
        {
            if (string.Equals(status, value, StringComparison.Ordinal)) return;

            status = value;
            OnPropertyChanged("Status");
        }
    }

    public string SongDescription
    {
        get => songDescription;
        set
        {
            if (string.Equals(songDescription, value, StringComparison.Ordinal)) return;

            songDescription = value;
            OnPropertyChanged("SongDescription");
        }
    }

    public string SongLyrics
    {
        get => songLyrics;
        set
        {
            if (string.Equals(songLyrics, value, StringComparison.Ordinal)) return;

            songLyrics = value;
            OnPropertyChanged("SongLyrics");
        }
    }

    public string SongTags
    {
        get => songTags;
        set
        {
            if (string.Equals(songTags, value, StringComparison.Ordinal)) return;

            songTags = value;
            OnPropertyChanged("SongTags");
        }
    }

    public string PathImage
    {
        get => pathImage;
        set
        {
            if (string.Equals(pathImage, value, StringComparison.Ordinal)) return;

            pathImage = value;
            OnPropertyChanged("PathImage");
        }
    }

    public bool IsUploaded
    {
        get => isUploaded;
        set
        {
            // Value-type comparison; setting the same flag again sends no notification.
            if (isUploaded == value) return;

            isUploaded = value;
            OnPropertyChanged("IsUploaded");
        }
    }

    public Visibility ShowError
    {
        get => showError;
        set
        {
            if (showError == value) return;

            showError = value;
            OnPropertyChanged("ShowError");
        }
    }

    public Visibility ShowSuccess
    {
        get => showSuccess;
        set
        {
            if (showSuccess == value) return;

            showSuccess = value;
            OnPropertyChanged("ShowSuccess");
        }
    }

    public string ErrorText
    {
        get => errorText;
        set
        {
            if (string.Equals(errorText, value, StringComparison.Ordinal)) return;

            errorText = value;
            OnPropertyChanged("ErrorText");
        }
    }

    public BitmapImage ImageBitmap
    {
        get => imageBitmap;
        set
        {
            // Static object.Equals treats two nulls as equal and otherwise uses the bitmap's own
            // equality, so assigning the same instance again raises no event.
            if (Equals(imageBitmap, value)) return;

            imageBitmap = value;
            OnPropertyChanged("ImageBitmap");
        }
    }

    public Visibility ProgressBarVisibility
    {
        get => progressBarVisibility;
        set
        {
            if (progressBarVisibility == value) return;

            progressBarVisibility = value;
            OnPropertyChanged("ProgressBarVisibility");
        }
    }

    public Visibility ThumbnailVisibility
    {
        get => thumbnailVisibility;
        set
        {
            if (thumbnailVisibility == value) return;

            thumbnailVisibility = value;
            OnPropertyChanged("ThumbnailVisibility");
        }
    }

    public Visibility AddSongImageVisibility
    {
        get => addSongImageVisibility;
        set
        {
            if (addSongImageVisibility == value) return;

            addSongImageVisibility = value;
            OnPropertyChanged("AddSongImageVisibility");
        }
    }

    public ObservableCollection<DeepSoundClient.Classes.User.GenresObject.DataGenres> GenresList
    {
        get => genresList;
        set
        {
            // Only replacing the whole collection notifies here; items added to or removed from
            // the current collection are reported by ObservableCollection's own CollectionChanged
            // event.
            if (Equals(genresList, value)) return;

            genresList = value;
            OnPropertyChanged("GenresList");
        }
    }

    public ObservableCollection<string> PriceList
    {
        get => priceList;
        set
        {
            // Assigning a new collection discards the display strings the constructor built and
            // notifies the view to rebind.
            if (Equals(priceList, value)) return;

            priceList = value;
            OnPropertyChanged("PriceList");
        }
    }


    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        // The null-conditional call skips raising the event when nothing is subscribed. The names
        // passed in are string literals, so each one must match its property name exactly or the
        // binding will not refresh.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public SongViewModel()
    {
        // Stores a reference to the shared ListUtils collection, so every SongViewModel sees the
        // same genre items and any change made to that list.
        GenresList = ListUtils.GenresList;

        // Hidden keeps the progress bar's layout space reserved, while Collapsed, used below,
        // removes the element from layout entirely.
        ProgressBarVisibility = Visibility.Hidden;
        ThumbnailVisibility = Visibility.Collapsed;
        AddSongImageVisibility = Visibility.Visible;

        ShowError = Visibility.Collapsed;
        ShowSuccess = Visibility.Collapsed;

        // Falls back to "$" when either the settings object or its CurrencySymbol is null.
        CurrencySymbol = ListUtils.SettingsSiteList?.CurrencySymbol ?? "$";

        // Enumerating ListUtils.PriceList throws if it is null, so that list must be loaded before
        // any SongViewModel is created. The order of its entries becomes the order of the choices.
        foreach (var price in ListUtils.PriceList)
        {
            // Only these three exact spellings count as zero. For example, "0.0" becomes "Free",
            // but "0.000" or " 0" fall through and show as "$0.000" or "$ 0".
            if (price.Price == "0.00" || price.Price == "0.0" || price.Price == "0")
            {
                PriceList.Add("Free");
            }
            else
            {
                // Plain concatenation with no separator: with symbol "€" and price "1.99" the
                // entry reads "€1.99". The amount text is used exactly as stored, with no numeric
                // formatting.
                PriceList.Add(CurrencySymbol + price.Price);
            }
        }
    }
}
