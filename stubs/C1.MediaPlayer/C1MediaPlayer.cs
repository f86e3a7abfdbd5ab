// Stand-in for the ComponentOne media player (C1.WPF.MediaPlayer): a list of media items played
// through WPF's own MediaElement, written from how the program calls it.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace C1.WPF.MediaPlayer
{
    public class C1MediaItem
    {
        public Uri MediaSource { get; set; }
    }

    /// <summary>Plays the first of its items as soon as it is added.</summary>
    public class C1MediaPlayer : ContentControl
    {
        private readonly MediaElement _media = new MediaElement { LoadedBehavior = MediaState.Manual };

        public C1MediaPlayer()
        {
            Items = new ObservableCollection<C1MediaItem>();
            Items.CollectionChanged += (s, e) =>
            {
                _media.Stop();
                _media.Source = Items.Select(i => i.MediaSource).FirstOrDefault();
                if (_media.Source != null) _media.Play();
            };
            Content = _media;
        }

        public ObservableCollection<C1MediaItem> Items { get; private set; }

        public void Stop()
        {
            _media.Stop();
        }
    }
}
