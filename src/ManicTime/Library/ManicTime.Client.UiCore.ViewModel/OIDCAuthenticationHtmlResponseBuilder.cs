using System.Net;

namespace ManicTime.Client.UiCore.ViewModel;

// Pages for the sign-in view: while it waits, and after the redirect.
public static class OIDCAuthenticationHtmlResponseBuilder
{
    public static string BuildDefaultHtmlTemplate(string title, string message) =>
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(title)}</title></head>" +
        $"<body style=\"font-family:sans-serif;text-align:center\"><p>{WebUtility.HtmlEncode(message)}</p></body></html>";
}
