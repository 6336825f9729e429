namespace ManicTime.Client.Licensing.Cloud.CloudAuthentication;

// What a successful cloud sign-in gives.
public record CloudAuthorizationData(
    string AccessToken, string RefreshToken, DateTimeOffset AccessTokenExpiration, DateTimeOffset? AuthenticationTime, string? Name);
