using System;
using System.Windows;
using System.Windows.Controls;

namespace Intel.OBRORIO.Library
{
    /// <summary>
    /// WebBrowser.Source cannot be bound, so this attached property navigates the browser to the
    /// bound address, and to a blank page when it is emptied.
    /// </summary>
    public static class WebBrowserSource
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.RegisterAttached("Source", typeof(string), typeof(WebBrowserSource),
                new PropertyMetadata(null, (d, e) =>
                {
                    var browser = d as WebBrowser;
                    if (browser != null)
                    {
                        browser.Navigate(string.IsNullOrEmpty((string)e.NewValue) ? "about:blank" : (string)e.NewValue);
                    }
                }));

        public static string GetSource(DependencyObject d)
        {
            return (string)d.GetValue(SourceProperty);
        }

        public static void SetSource(DependencyObject d, string value)
        {
            d.SetValue(SourceProperty, value);
        }
    }
}
