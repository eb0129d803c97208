// Stand-in for Avalonia 12's NativeWebView (a browser engine; no web view is served for
// Avalonia 11). It loads a page over HTTP and shows its address and text, runs no script, and
// raises the navigation events WeChatLoginView handles: NavigationStarted for each address it
// goes to (each redirect too, so a sign-in callback is seen and can be cancelled),
// NavigationCompleted when a page has loaded, AdapterCreated once it is on screen.
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Threading;

[assembly: XmlnsDefinition("https://github.com/avaloniaui", "Avalonia.Controls")]

namespace Avalonia.Controls
{
    public class WebViewAdapterEventArgs : EventArgs
    {
    }

    public class WebViewNavigationStartingEventArgs : EventArgs
    {
        public Uri Request { get; init; }
        public bool Cancel { get; set; }
    }

    public class WebViewNavigationCompletedEventArgs : EventArgs
    {
        public Uri Request { get; init; }
        public bool IsSuccess { get; init; }
    }

    public class WebViewNewWindowRequestedEventArgs : EventArgs
    {
        public Uri Request { get; init; }
        public bool Handled { get; set; }
    }

    public class NativeWebView : Decorator
    {
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        private readonly TextBlock _text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(8) };

        public NativeWebView()
        {
            Child = new ScrollViewer { Content = _text };
        }

        public event EventHandler<WebViewAdapterEventArgs> AdapterCreated;
        public event EventHandler<WebViewNavigationStartingEventArgs> NavigationStarted;
        public event EventHandler<WebViewNavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<WebViewNewWindowRequestedEventArgs> NewWindowRequested;

        /// <summary>The address of the page shown.</summary>
        public Uri Source { get; private set; }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            Dispatcher.UIThread.Post(() => AdapterCreated?.Invoke(this, new WebViewAdapterEventArgs()));
        }

        public void Navigate(Uri uri)
        {
            _ = NavigateAsync(uri);
        }

        /// <summary>No script engine: scripts are not run and give no result.</summary>
        public Task<string> InvokeScript(string script)
        {
            return Task.FromResult<string>(null);
        }

        private async Task NavigateAsync(Uri uri)
        {
            for (var hop = 0; hop < 10 && uri != null; hop++)
            {
                var starting = new WebViewNavigationStartingEventArgs { Request = uri };
                NavigationStarted?.Invoke(this, starting);
                if (starting.Cancel)
                {
                    return;
                }
                Source = uri;
                if (!uri.IsAbsoluteUri || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    _text.Text = string.Empty;
                    NavigationCompleted?.Invoke(this, new WebViewNavigationCompletedEventArgs { Request = uri, IsSuccess = true });
                    return;
                }
                try
                {
                    using var response = await Http.GetAsync(uri);
                    if (response.Headers.Location != null && (int)response.StatusCode / 100 == 3)
                    {
                        uri = new Uri(uri, response.Headers.Location);
                        continue;
                    }
                    var body = await response.Content.ReadAsStringAsync();
                    _text.Text = uri + Environment.NewLine + Environment.NewLine + Regex.Replace(body, "<[^>]*>", " ").Trim();
                    NavigationCompleted?.Invoke(this, new WebViewNavigationCompletedEventArgs { Request = uri, IsSuccess = response.IsSuccessStatusCode });
                }
                catch (HttpRequestException ex)
                {
                    _text.Text = uri + Environment.NewLine + ex.Message;
                    NavigationCompleted?.Invoke(this, new WebViewNavigationCompletedEventArgs { Request = uri, IsSuccess = false });
                }
                return;
            }
        }
    }
}
