// Stand-in for Apple's WebKit: no rendering. LoadRequest fetches the page as a browser would (following
// redirects) and keeps the final address and the text; LoadHtmlString keeps the text.
using AppKit;
using Foundation;

namespace WebKit;

public class WKUIDelegate : NSObject
{
    public virtual WKWebView? CreateWebView(WKWebView webView, WKWebViewConfiguration configuration, WKNavigationAction navigationAction, WKWindowFeatures windowFeatures) => null;
}

public class WKWebView : NSView
{
    private static readonly HttpClient Http = new();

    public WKUIDelegate? UIDelegate { get; set; }

    public NSUrl? Url { get; private set; }

    internal string Content { get; private set; } = "";

    public WKNavigation LoadHtmlString(NSString htmlString, NSUrl? baseUrl)
    {
        Url = baseUrl;
        Content = htmlString;
        return new();
    }

    public WKNavigation LoadRequest(NSUrlRequest request)
    {
        Url = request.Url;
        Content = "";
        _ = FetchAsync(request.Url);
        return new();
    }

    private async Task FetchAsync(NSUrl url)
    {
        string content;
        var final = url;
        try
        {
            using var response = await Http.GetAsync(url.AbsoluteString).ConfigureAwait(false);
            final = new NSUrl(response.RequestMessage!.RequestUri!.AbsoluteUri);
            content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // A failed fetch keeps the exception message as the page text rather than reporting a
            // navigation failure as WebKit does.
            content = e.Message;
        }
        // The address and text are changed together on the main loop, so they are never seen
        // half-updated from that thread.
        MainLoop.Post(() =>
        {
            Url = final;
            Content = content;
        });
    }
}

public class WKWebViewConfiguration : NSObject
{
}

public class WKWindowFeatures : NSObject
{
}

public class WKFrameInfo : NSObject
{
}

public class WKNavigation : NSObject
{
}

public class WKNavigationAction : NSObject
{
    public WKFrameInfo? TargetFrame { get; }

    public NSUrlRequest Request { get; }
}
