namespace ManicTime.Client.Licensing.Cloud.CloudCommunication;

/// <summary>Marks a server reached through the cloud sign-in instead of a user name and password.</summary>
public class CloudCredentials
{
}
