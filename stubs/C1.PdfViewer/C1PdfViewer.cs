// Stand-in for the ComponentOne PDF viewer (C1.WPF.PdfViewer), a renderer that is not rebuilt:
// this plain control shows the document it is given in the system's web browser control, which
// hands PDF files to the machine's own PDF reader.
using System;
using System.Windows;
using System.Windows.Controls;

namespace C1.WPF.PdfViewer
{
    public class C1PdfViewer : ContentControl
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(string), typeof(C1PdfViewer),
                new PropertyMetadata(null, (d, e) => ((C1PdfViewer)d).Show((string)e.NewValue)));

        /// <summary>The path or URI of the PDF document; empty closes it.</summary>
        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private void Show(string source)
        {
            Content = string.IsNullOrEmpty(source) ? null : new WebBrowser { Source = new Uri(source, UriKind.Absolute) };
        }
    }
}
