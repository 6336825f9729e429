/*
 * Acts as the sign-in browser for an OIDC client. It listens on the redirect address, hands the
 * start address to openUrl with an escaped login_hint when an email is given, and returns the
 * first request to arrive as a successful result. A small page in that request's response tells
 * the user they can go back to the application.
 */
using System.Net;
using System.Text;
using Duende.IdentityModel.OidcClient.Browser;
using ManicTime.Client.UiCore.ViewModel;

namespace ManicTime.Client.UiCore.MacOs.Browser;

// Hands the sign-in address to openUrl and waits on the redirect address; cancelling either token gives UserCancel.
public class OIDCAuthenticationBrowser(Action<string> openUrl, CancellationToken cancellationToken, string? email) : IBrowser
{
    public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken ct = default)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, ct);
        using var listener = new HttpListener();
        // HttpListener prefixes must end in a slash, so EndUrl is normalised to exactly one.
        listener.Prefixes.Add(options.EndUrl.TrimEnd('/') + "/");
        // The listener starts before the address is opened, so the redirect cannot arrive before
        // anyone listens.
        listener.Start();
        openUrl(email == null ? options.StartUrl : options.StartUrl + "&login_hint=" + Uri.EscapeDataString(email));
        try
        {
            var context = await listener.GetContextAsync().WaitAsync(cts.Token).ConfigureAwait(false);
            var page = OIDCAuthenticationHtmlResponseBuilder.BuildDefaultHtmlTemplate("Sign-in", "You can return to the application.");
            context.Response.ContentType = "text/html; charset=utf-8";
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(page), cts.Token).ConfigureAwait(false);
            context.Response.Close();
            // The full redirect URL, query included, is handed back as the response.
            return new BrowserResult { ResultType = BrowserResultType.Success, Response = context.Request.Url!.ToString() };
        }
        catch (OperationCanceledException)
        {
            return new BrowserResult { ResultType = BrowserResultType.UserCancel, Error = "UserCancel" };
        }
    }
}
