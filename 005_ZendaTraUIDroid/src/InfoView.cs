/*
 * Shows the view model's info URL in a WebView with JavaScript and DOM storage enabled and routes
 * some links out of the page. tel: links open the dialer, mailto: links open a mail app, and links
 * ending in .pdf open a PDF viewer. Each shows a toast when no app can take the intent. A back
 * press first walks back through the WebView history and passes through only once that history is
 * empty.
 */
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using System;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public class InfoView : BrirorenBaseFragment<InfoViewModel>, IOnBackPressedListener
    {
        /// <summary>
        /// Decides for each navigation whether the WebView loads the URL itself or hands it to
        /// another app.
        /// </summary>
        private class BRIRORENWebViewClient : WebViewClient
        {
            /// <summary>
            /// Older Android versions call this string overload and newer ones call the request
            /// overload; both route to HandleUrl, so links behave the same on every version.
            /// </summary>
            [Obsolete]
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                return HandleUrl(view, url);
            }

            [Android.Annotation.TargetApi(Value = (int)BuildVersionCodes.N)]
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                return HandleUrl(view, request.Url.ToString());
            }

            private bool HandleUrl(WebView webView, string url)
            {
                // Returning true stops the WebView from loading the URL; false lets it load
                // normally. Checks run in order, so a mailto: URL ending in .pdf goes to the mail
                // app, while "a.pdf?x=1" loads in place because it does not end in .pdf.
                if (url.StartsWith("tel:", StringComparison.OrdinalIgnoreCase))
                {
                    HandlePhoneNumberUrl(webView, url);
                    return true;
                }

                if (url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
                {
                    HandleEmailUrl(webView, url);
                    return true;
                }

                if (url.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    HandlePdfUrl(webView, url);
                    return true;
                }

                return false;
            }

            private void HandlePhoneNumberUrl(WebView webView, string url)
            {
                var intent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse(url));
                // NewTask lets the activity start from the WebView's context even when that
                // context is not an activity.
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop);
                try
                {
                    webView.Context.StartActivity(intent);
                }
                catch (Android.Content.ActivityNotFoundException)
                {
                    Toast.MakeText(webView.Context, Resource.String.cellphone, ToastLength.Short).Show();
                }
            }

            private void HandleEmailUrl(WebView webView, string url)
            {
                var intent = new Intent(Intent.ActionSendto, Android.Net.Uri.Parse(url));
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop);
                try
                {
                    webView.Context.StartActivity(intent);
                }
                catch (Android.Content.ActivityNotFoundException)
                {
                    Toast.MakeText(webView.Context, Resource.String.noemail, ToastLength.Short).Show();
                }
            }

            private void HandlePdfUrl(WebView webView, string url)
            {
                var intent = new Intent(Intent.ActionView);
                // Giving the application/pdf MIME type lets the system offer PDF viewers for the
                // link.
                intent.SetDataAndType(Android.Net.Uri.Parse(url), "application/pdf");
                try
                {
                    webView.Context.StartActivity(intent);
                }
                catch (Android.Content.ActivityNotFoundException)
                {
                    Toast.MakeText(webView.Context, Resource.String.pdf, ToastLength.Short).Show();
                }
            }
        }

        private WebView _webView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.info, container, false);
            _webView = view.FindViewById<WebView>(Resource.Id.fragment_info_web_view);
            _webView.SetWebChromeClient(new WebChromeClient());
            _webView.SetWebViewClient(new BRIRORENWebViewClient());
            _webView.Settings.JavaScriptEnabled = true;
            _webView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
            _webView.Settings.DomStorageEnabled = true;
            // The URL is read from the view model and loaded each time the view is created.
            LoadUrl();

            return view;
        }

        private void LoadUrl()
        {
            _webView.LoadUrl(ViewModel.InfoUrlString);
        }

        public bool OnBackPressed()
        {
            // True means the back press was used up by going back in the page history.
            if (_webView.CanGoBack())
            {
                _webView.GoBack();
                return true;
            }

            return false;
        }
    }
}
