/*
 * Shows a GPS attachment from the media gallery. LoadLocation reads the selected item's file as a
 * vCard, puts a shortened address from its LABEL property into LocationName, and loads the vCard's
 * URL into an embedded web browser inside an iframe. The browser grid is disabled while a page
 * loads and enabled again in LoadCompleted, and each navigation switches the underlying browser to
 * silent mode through COM. The view acts only when its DataContext is exactly a
 * MediaGalleryViewModel, and the compose button passes the selected item to that view model's
 * ComposeCommand.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using WinWELNEFENCommon.Parsers.vCard;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENDataLibrary.Enums;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// Interaction logic for LocationEnlargedView.xaml
    /// </summary>
    public partial class LocationEnlargedView : UserControl
    {
        /// <summary>
        /// Declares the COM service-provider interface, so the browser's document object can be
        /// cast to it and asked for the browser automation object; PreserveSig keeps the HRESULT as
        /// the return value instead of turning failures into exceptions.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
        private interface IOleServiceProvider
        {
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid,
            [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }

        private MethodInfo effectiveValueEntryValueGetMethod;
        private MethodInfo effectiveValuesGetMethod;

        public LocationEnlargedView()
        {
            InitializeComponent();

            //detail with memory leak issues with internet explorer
            this.Unloaded += new RoutedEventHandler(Usercontrol_Unloaded);
        }

        private void Usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            //Clear the effective values to release potential memory leaks of IE
            try
            {
                // Reflection failures, including those thrown by the getter, are swallowed by the
                // catch below, so unloading goes on even if the property cannot be found.
                Array effectiveValues = this.EffectiveValuesGetMethod.Invoke(this, null) as Array;
                if (effectiveValues == null)
                {
                    throw new InvalidOperationException();
                }

                for (int i = 0; i < effectiveValues.Length; i++)
                {
                    effectiveValues.SetValue(null, i);
                }
            }
            catch (Exception)
            {

            }
        }

        protected MethodInfo EffectiveValueEntryValueGetMethod
        {
            get
            {
                if (effectiveValueEntryValueGetMethod == null)
                {
                    Type effectiveValueEntryType = (from a in AppDomain.CurrentDomain.GetAssemblies()
                                                    from t in a.GetTypes()
                                                    where t.Name == "EffectiveValueEntry"
                                                    select t).FirstOrDefault();
                    if (effectiveValueEntryType == null)
                    {
                        throw new InvalidOperationException();
                    }

                    PropertyInfo propInfo = effectiveValueEntryType.GetProperty("Value",
              BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance);

                    if (propInfo == null)
                    {
                        throw new InvalidOperationException();
                    }

                    this.effectiveValueEntryValueGetMethod = propInfo.GetGetMethod(true);

                    if (effectiveValueEntryValueGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return this.effectiveValueEntryValueGetMethod;
            }
        }
        /// <summary>
        /// Finds the getter of DependencyObject's non-public EffectiveValues once per instance and
        /// caches it; GetGetMethod(true) is needed because the accessor is non-public.
        /// </summary>
        protected MethodInfo EffectiveValuesGetMethod
        {
            get
            {
                if (this.effectiveValuesGetMethod == null)
                {
                    Type dependencyObjectType = typeof(DependencyObject);

                    PropertyInfo propInfo = dependencyObjectType.GetProperty("EffectiveValues",
                        BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance);

                    if (propInfo == null)
                    {
                        throw new InvalidOperationException();
                    }

                    this.effectiveValuesGetMethod = propInfo.GetGetMethod(true);

                    if (effectiveValuesGetMethod == null)
                    {
                        throw new InvalidOperationException();
                    }
                }

                return this.effectiveValuesGetMethod;
            }
        }

        public void LoadLocation()
        {

            // Resetting to the Loading placeholder first means a map from a previous item is not
            // left showing, whichever branch follows.
            this.NavigateToBlank();

            //if we are not in media gallery then exit
            if (DataContext.GetType() != typeof(MediaGalleryViewModel))
            {
                return;
            }

            // Reached only when the run-time type of DataContext is exactly MediaGalleryViewModel;
            // a derived type would have returned above.
            MediaGalleryViewModel mediaGalleryViewModel = (MediaGalleryViewModel)DataContext;
            // DetailGrid binds directly to the selected item, so it is updated even when the item
            // is not GPS or is null.
            DetailGrid.DataContext = mediaGalleryViewModel.SelectedMediaItem;

            // An empty selection falls through to the placeholder.
            if (mediaGalleryViewModel != null && mediaGalleryViewModel.SelectedMediaItem != null && mediaGalleryViewModel.SelectedMediaItem.MediaType == AttachmentType.GPS)
            {
                // Any failure in parsing the vCard, formatting the address or checking the URL
                // lands in the catch and replaces the placeholder with an error message.
                try
                {
                    //create the vcard object using the contents of the attachment
                    vCard vCard = new vCard(mediaGalleryViewModel.SelectedMediaItem.FilePath);

                    LocationName.Text = FormatMapAddress(vCard);

                    //try and load URL property
                    vCardProperty urlProp = vCard.AdditionalProperties.Where(x => x.Name == "URL").FirstOrDefault();
                    // With no URL property nothing more is navigated, and the browser keeps the
                    // Loading placeholder set at the start.
                    if (urlProp != null)
                    {
                        string urlValue = (urlProp.Value).ToString();

                        //only web addresses are shown in the map frame
                        Uri mapUri;
                        // A relative string, or an absolute one with any scheme other than http or
                        // https, fails this test, and the FormatException goes to the catch.
                        if (!Uri.TryCreate(urlValue, UriKind.Absolute, out mapUri)
                            || (mapUri.Scheme != Uri.UriSchemeHttp && mapUri.Scheme != Uri.UriSchemeHttps))
                        {
                            throw new FormatException();
                        }

                        //disable the browser control during load events
                        this.BrowserGrid.IsEnabled = false;

                        // The value is placed between double quotes in the src attribute, so
                        // encoding quotes and angle brackets keeps it inside that attribute; an
                        // ampersand becomes &amp;, which the HTML parser decodes back.
                        string sinaldom = WebUtility.HtmlEncode(urlValue);

                        // The wrapper page removes margins and scrolling so the iframe fills the
                        // browser area at full width and height.
                        string htmlSource = @"<html><head><style>body{margin:0;scroll:no;padding:0;height:100%;width:100%;overflow:hidden;}</style></head><body>" + @"<iframe width=100% height=100% src=""" + sinaldom + @""" frameborder=0></iframe></body></html>";
                        LocationBrowser.NavigateToString(htmlSource);
                    }

                }
                catch
                {
                    // Errors are shown in the browser page rather than logged.
                    LocationBrowser.NavigateToString(@"<strong>Unable to load location</strong>");
                }
            }
            else
            {
                // Non-GPS items and an empty selection end on the same placeholder set at the
                // start.
                NavigateToBlank();
            }
        }

        public void NavigateToBlank()
        {
            try
            {
                LocationBrowser.NavigateToString(@"<strong>Loading...</strong>");
            }
            catch (Exception ex)
            {
                // Navigation failures are logged with the stack trace and not passed on to
                // LoadLocation.
                Logger.Log(new LogEntry(ex.Message + ex.StackTrace));
            }
        }

        /// <summary>
        /// Runs after each finished navigation, including NavigateToString pages, so the grid
        /// disabled in LoadLocation becomes usable again and focus moves into the browser.
        /// </summary>
        private void LocationBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            this.BrowserGrid.IsEnabled = true; //re enable the control afterwards
            LocationBrowser.Focus();
        }

        private string FormatMapAddress(vCard vCard)
        {
            //get the location address from the label property, then split it at semi colons, then
            //drop the first part and join the rest together
            string location = vCard.AdditionalProperties.Where(x => x.Name == "LABEL").Select(x => Convert.ToString(x.Value)).FirstOrDefault();
            // Returns null when there is no LABEL property. Example: 'x;12 High St, ,Leeds' splits
            // into 'x' and '12 High St, ,Leeds', the first part is dropped, and ', ,' collapses to
            // ',' giving '12 High St,Leeds'.
            if (!string.IsNullOrEmpty(location))
            {
                // Remaining parts are joined with no separator, so 'a;b;c' becomes 'bc', and a
                // label with no semicolon becomes an empty string.
                location = string.Join("", location.Split(';').Skip(1).ToArray());
                location = location.Replace(", ,", ",");
            }
            

            // Text longer than 90 characters is cut to its first 87 plus '...', so a 100-character
            // address comes out at 87 + 3 = 90 characters.
            if (location != null && location.Length > 90)
            {
                location = location.Substring(0, 87) + "...";
            }
            

            return location;
        }

        private void LocationBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            // browser.Document is null before any page has loaded, so silent mode is applied here,
            // after each navigation.
            SetSilent(this.LocationBrowser, true); // make it silent
        }

        private void SetSilent(WebBrowser browser, bool silent)
        {
            if (browser == null)
            {
                throw new ArgumentNullException("browser");
            }

            // get an IWebBrowser2 from the document
            IOleServiceProvider sp = browser.Document as IOleServiceProvider;
            // A null document, or one that does not expose this interface, leaves the browser
            // unchanged.
            if (sp != null)
            {
                Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");


                object webBrowser;
                // The returned HRESULT is ignored; only a non-null out object is acted on.
                sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out webBrowser);
                if (webBrowser != null)
                {
                    // The result is typed only as object, so Silent is set late-bound through
                    // IDispatch with PutDispProperty; true makes the browser suppress its dialog
                    // boxes.
                    webBrowser.GetType().InvokeMember("Silent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty, null, webBrowser, new object[] { silent });
                }
            }
        }

        /// <summary>
        /// Does nothing without a MediaGalleryViewModel as DataContext; otherwise the selected
        /// item, which may be null, is passed as the command parameter.
        /// </summary>
        private void btnCompose_Click(object sender, RoutedEventArgs e)
        {
            if(DataContext == null)
            {
                return;
            }

            //if we are not in media gallery then exit
            if (DataContext.GetType() != typeof(MediaGalleryViewModel))
            {
                return;
            }

            MediaGalleryViewModel mediaGalleryViewModel = (MediaGalleryViewModel)DataContext; 

            if(mediaGalleryViewModel != null)
            {
                mediaGalleryViewModel.ComposeCommand.Execute(mediaGalleryViewModel.SelectedMediaItem);
            }
        }
    }
}
