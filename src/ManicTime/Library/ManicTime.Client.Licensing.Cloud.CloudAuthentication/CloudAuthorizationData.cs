/*
 * Holds the tokens, token expiry, sign-in time and name from a cloud sign-in.
 */
namespace ManicTime.Client.Licensing.Cloud.CloudAuthentication;

public record CloudAuthorizationData(
    string AccessToken, string RefreshToken, DateTimeOffset AccessTokenExpiration, DateTimeOffset? AuthenticationTime, string? Name);
