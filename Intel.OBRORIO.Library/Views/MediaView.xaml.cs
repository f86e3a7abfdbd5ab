/*
 * Plays the view model's content source in a media player that holds a single item, and empties
 * the player when the content is killed.
 */
using System;
using System.Windows.Controls;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Library.ViewModels;

namespace Intel.OBRORIO.Library.Views
{
    /// <summary>
    /// Interaction logic for MediaView.xaml
    /// </summary>
    public partial class MediaView : UserControl, IContentView, IView
    {

        public MediaView(IContentViewModel viewModel)
        {         
            InitializeComponent();
            ViewModel = viewModel;

            mediaPlayer.Items.Clear();
            // The source must form a valid absolute URI; otherwise the Uri constructor throws and
            // the view is not built.
            mediaPlayer.Items.Add(new C1.WPF.MediaPlayer.C1MediaItem { MediaSource = new Uri(viewModel.ContentSource) });
        }

        public IViewModel ViewModel
        {
            get { return (IContentViewModel)DataContext; }
            set { DataContext = value; }
        }

        public void KillContent()
        {
            mediaPlayer.Stop();
            mediaPlayer.Items.Clear();
        }
    }
}
