namespace Solvelia.Components.RequestContextPanel.Authentication;

public enum AuthenticationType
{
    None,
    Bearer,
    Basic,
    ApiKey,
    OAuth2
}

/// <summary>
/// The authentication applied to every request: Bearer uses AuthParams "token", Basic "username"
/// and "password", ApiKey "header" (default X-API-Key) and "value".
/// </summary>
public class RequestAuthenticationState
{
    public AuthenticationType AuthType { get; set; } = AuthenticationType.None;

    public Dictionary<string, string> AuthParams { get; set; } = new();
}
