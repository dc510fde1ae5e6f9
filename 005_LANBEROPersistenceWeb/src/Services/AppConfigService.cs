using Microsoft.Extensions.Configuration;

namespace LANBERO.PresentationShared.Services;

/// <summary>
/// Reads a setting by its key, for example "Stripe:ApiKey".
/// </summary>
public class AppConfigService(IConfiguration configuration)
{
    public string? GetValue(string key) => configuration[key];
}
