/*
 * Holds one bindable row of album or track data for list views. Each setter stores a new value and
 * raises a change notification through the inherited NotifyPropertyChanged, but only when the
 * value differs, so assigning the same value again does not refresh bound controls. Duration and
 * Position are kept as display strings. LibPivot clears Background on every library item when a
 * song is played.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace zaltania.MusicController
{
    public class ItemViewModel : ViewModelBase
    {
        string _albumName;
        string _filePath;
        string _albumArtist;
        string _duration;
        string _position;

        BitmapImage _albumArt;
        Brush _background;
        public string AlbumName 
        {
            get { return _albumName; }
            set 
            { 
                // Strings compare by value here, so setting an equal string raises no
                // notification.
                if (value != _albumName)
                {
                    _albumName = value;
                    NotifyPropertyChanged("AlbumName");
                }
            }
        }
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                if (value != _filePath)
                {
                    _filePath = value;
                    NotifyPropertyChanged("FilePath");
                }
            }
        }

        public string AlbumArtist 
        {
            get { return _albumArtist; }
            set
            {
                if (value != _albumArtist)
                {
                    _albumArtist = value;
                    NotifyPropertyChanged("AlbumArtist");
                }
            }
        }

        public string Duration
        {
            get { return _duration; }
            set
            {
                if (value != _duration)
                {
                    _duration = value;
                    NotifyPropertyChanged("Duration");
                }
            }
        }

        public string Position
        {
            get { return _position; }
            set
            {
                if (value != _position)
                {
                    _position = value;
                    NotifyPropertyChanged("Position");
                }
            }
        }

        public BitmapImage AlbumArt
        {
            get { return _albumArt; }
            set
            {
                // For BitmapImage and Brush, the comparison is by reference, so a new but
                // identical object still notifies.
                if (value != _albumArt)
                {
                    _albumArt = value;
                    NotifyPropertyChanged("AlbumArt");
                }
            }
        }

        public Brush Background
        {
            get { return _background; }
            set
            {
                if (value != _background)
                {
                    _background = value;
                    NotifyPropertyChanged("Background");
                }
            }
        }
        /// <summary>
        /// All properties start as null until they are assigned.
        /// </summary>
        public ItemViewModel()
        {

        } 
    }
}
