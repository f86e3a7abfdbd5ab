/*
 * Declares IContentView, the KillContent contract that the media, PDF and web views here
 * implement, and a web view that shows the view model's content in a WPF WebBrowser. After each
 * navigation it reaches the browser's COM object through IOleServiceProvider and sets its Silent
 * property by late binding, so the control shows no dialog boxes.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Intel.OBRORIO.Infrastructure;
using Intel.OBRORIO.Library.ViewModels;


namespace Intel.OBRORIO.Library.Views
{
    public interface IContentView
    {
        /// <summary>
        /// Releases what the view is showing; each view does this its own way, by stopping a player
        /// or by blanking its source.
        /// </summary>
        void KillContent();
    }

    public partial class WPFWebContentView : UserControl,IContentView, IView
    {
        public WPFWebContentView(IContentViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            webBrowser.Navigated += webBrowser_Navigated;

        }
        public IViewModel ViewModel
        {
            get { return (IContentViewModel)DataContext; }
            set { DataContext = value; }
        }

        public void KillContent()
        {
            ((ContentViewModel) ViewModel).ContentSource = string.Empty;
        }

        /// <summary>
        /// Silent is set on every navigation because it is reached through the document, which
        /// exists only once a page has loaded.
        /// </summary>
        private void webBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            SetSilent(webBrowser, true); // make it silent
        }

        #region Web Scripting Control

        [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), 
          InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IOleServiceProvider
        {
            [PreserveSig]
            int QueryService([In] ref Guid guidService,
              [In] ref Guid riid,
              [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }

        public static void SetSilent(WebBrowser browser, bool silent)
        {
            if (browser == null)
                throw new ArgumentNullException("browser");

            // get an IWebBrowser2 from the document
            IOleServiceProvider sp = browser.Document as IOleServiceProvider;
            // Before any page has loaded there is no document, so the cast gives null and nothing
            // is changed.
            if (sp != null)
            {
                Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

                object webBrowser;
                sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out webBrowser);

                if (webBrowser != null)
                {
                    // PutDispProperty sets the property through IDispatch, since the object is
                    // known only as a late-bound COM object.
                    webBrowser.GetType().InvokeMember("Silent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty, null, webBrowser, new object[] { silent });
                }
            }
        }

        #endregion
    }
}
