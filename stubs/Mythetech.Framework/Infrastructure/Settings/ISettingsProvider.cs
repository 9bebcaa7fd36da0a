// Replacement of the maker's framework (Mythetech.Framework), written from this project's callers.
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;

namespace Mythetech.Framework.Infrastructure.Settings;

public interface ISettingsProvider
{
    /// <summary>The one live instance of a registered settings class, or null when it is not registered.</summary>
    T? GetSettings<T>() where T : SettingsBase;

    /// <summary>Every registered settings instance, in Order.</summary>
    IReadOnlyList<SettingsBase> AllSettings { get; }

    Task SaveAsync(SettingsBase settings);
}

public record SettingsRegistration(Type SettingsType);

/// <summary>Creates each registered settings class once, loading its saved values.</summary>
public class JsonSettingsProvider : ISettingsProvider
{
    private readonly AppDataFolder _folder;
    private readonly List<SettingsBase> _settings;

    public JsonSettingsProvider(AppDataFolder folder, IEnumerable<SettingsRegistration> registrations)
    {
        _folder = folder;
        _settings = registrations.Select(r => r.SettingsType).Distinct()
            .Select(Load).OrderBy(s => s.Order).ToList();
    }

    public IReadOnlyList<SettingsBase> AllSettings => _settings;

    public T? GetSettings<T>() where T : SettingsBase => _settings.OfType<T>().FirstOrDefault();

    public async Task SaveAsync(SettingsBase settings)
    {
        var values = SettingProperties(settings.GetType()).ToDictionary(p => p.Name, p => p.GetValue(settings));
        await File.WriteAllTextAsync(PathOf(settings.SettingsId), JsonSerializer.Serialize(values)).ConfigureAwait(false);
    }

    /// <summary>The public read/write properties marked [Setting].</summary>
    public static IEnumerable<PropertyInfo> SettingProperties(Type type) =>
        type.GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetCustomAttribute<SettingAttribute>() != null);

    /// <summary>Copies the [Setting] values of one instance onto another of the same class.</summary>
    public static void CopyValues(SettingsBase from, SettingsBase to)
    {
        foreach (var property in SettingProperties(from.GetType()))
            property.SetValue(to, property.GetValue(from));
    }

    private SettingsBase Load(Type type)
    {
        var settings = (SettingsBase)Activator.CreateInstance(type)!;
        var path = PathOf(settings.SettingsId);
        if (!File.Exists(path))
            return settings;
        try
        {
            using var document = JsonDocument.Parse(File.ReadAllText(path));
            foreach (var property in SettingProperties(type))
            {
                if (document.RootElement.TryGetProperty(property.Name, out var value))
                    property.SetValue(settings, value.Deserialize(property.PropertyType));
            }
        }
        catch (JsonException)
        {
            // A damaged file leaves the defaults in place.
        }
        return settings;
    }

    private string PathOf(string settingsId) => _folder.File("settings", settingsId + ".json");
}

public static class SettingsServiceCollectionExtensions
{
    /// <summary>Registers a settings class: it shows in the settings panel and is injectable as itself.</summary>
    public static IServiceCollection AddSettings<T>(this IServiceCollection services) where T : SettingsBase, new()
    {
        services.AddSingleton(new SettingsRegistration(typeof(T)));
        services.AddSingleton(sp => sp.GetRequiredService<ISettingsProvider>().GetSettings<T>()!);
        return services;
    }
}
