// Stand-in for the ECS feature-flag client, which no registry serves; written from the app's calls.
// It fetches the configuration as JSON, { "<agent>": { "<key>": value } }, from its endpoints with
// its query parameters and user id, keeps it in its cache folder, and raises ConfigurationChanged.
using System.Net.Http;
using System.Text.Json;
using System.Web;

namespace EcsClient;

public enum UserAuthTokenType
{
    AuthCode,
}

public class UIVersion(Version version)
{
    public Version Version { get; } = version;
}

public class QueryParameter(string @namespace, string name, string value)
{
    public string Namespace { get; } = @namespace;
    public string Name { get; } = name;
    public string Value { get; } = value;
}

public interface ITelemetryEvent
{
}

public interface IEcsTelemetryHost
{
    void LogEvent(string eventName, Action<ITelemetryEvent> addProperties);
}

public class ClientConfig(UIVersion version, IEnumerable<Uri> endpoints, string cacheFolderPath, IEnumerable<QueryParameter> queryParameters, IEcsTelemetryHost telemetryHost)
{
    public UIVersion Version { get; } = version;
    public IReadOnlyList<Uri> Endpoints { get; } = [.. endpoints];
    public string CacheFolderPath { get; } = cacheFolderPath;
    public IEnumerable<QueryParameter> QueryParameters { get; } = queryParameters;
    public IEcsTelemetryHost TelemetryHost { get; } = telemetryHost;
    public UserAuthTokenType UserAuthTokenType { get; set; }
}

/// <summary>
/// Tells the listeners which endpoint the new configuration came from.
/// </summary>
public class ConfigurationContext(Uri endpoint)
{
    public Uri Endpoint { get; } = endpoint;
}

public interface IEcsConfiguration
{
    DateTimeOffset Expires { get; }
    string GetStringOrDefault(string agent, string key, string? defaultValue);
    bool GetBoolOrDefault(string agent, string key, bool defaultValue);
    double GetDoubleOrDefault(string agent, string key, double defaultValue);
    int GetIntOrDefault(string agent, string key, int defaultValue);
}

public class Client : IDisposable
{
    /// <summary>
    /// How long a fetched configuration holds when the server sets no max-age.
    /// </summary>
    private static readonly TimeSpan DefaultLifetime = TimeSpan.FromHours(1);

    private readonly ClientConfig config;
    private readonly Dictionary<string, string> query = [];
    private readonly HttpClient http = new();
    private CancellationTokenSource fetches = new();
    private string? userId;

    public event Action<ConfigurationContext>? ConfigurationChanged;

    public IEcsConfiguration ConfigurationSnapshot { get; private set; }

    private string CacheFile => Path.Combine(config.CacheFolderPath, "config.json");

    public Client(ClientConfig config)
    {
        this.config = config;
        foreach (var parameter in config.QueryParameters)
        {
            AddQueryParameter(parameter);
        }

        ConfigurationSnapshot = File.Exists(CacheFile)
            ? EcsConfiguration.Read(File.ReadAllText(CacheFile))
            : new EcsConfiguration(DateTimeOffset.MinValue, []);
    }

    /// <summary>
    /// A parameter replaces the one of the same name.
    /// </summary>
    public void AddQueryParameter(QueryParameter parameter) => query[parameter.Name] = parameter.Value;

    /// <summary>
    /// Sets the subject the configuration is asked for, and fetches it.
    /// </summary>
    public void SetUserId(string id)
    {
        userId = id;
        _ = Fetch(fetches.Token);
    }

    /// <summary>
    /// Forgets the subject and its configuration, and stops fetches still running for it.
    /// </summary>
    public void SignOut()
    {
        fetches.Cancel();
        fetches = new();
        userId = null;
        ConfigurationSnapshot = new EcsConfiguration(DateTimeOffset.MinValue, []);
        // A cache never written (its folder may not exist yet) has nothing to delete.
        if (File.Exists(CacheFile))
        {
            File.Delete(CacheFile);
        }
    }

    private async Task Fetch(CancellationToken token)
    {
        var parameters = HttpUtility.ParseQueryString(string.Empty);
        foreach (var (name, value) in query)
        {
            parameters[name] = value;
        }
        parameters["id"] = userId;

        // The endpoints are tried in order; the first that answers wins.
        foreach (var endpoint in config.Endpoints)
        {
            try
            {
                using var response = await http.GetAsync(new UriBuilder(endpoint) { Query = parameters.ToString() }.Uri, token).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                var body = await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);
                var expires = DateTimeOffset.UtcNow + (response.Headers.CacheControl?.MaxAge ?? DefaultLifetime);
                var snapshot = EcsConfiguration.Read(body, expires);

                token.ThrowIfCancellationRequested();
                Directory.CreateDirectory(config.CacheFolderPath);
                await File.WriteAllTextAsync(CacheFile, snapshot.Write(), CancellationToken.None).ConfigureAwait(false);
                ConfigurationSnapshot = snapshot;
                ConfigurationChanged?.Invoke(new ConfigurationContext(endpoint));
                return;
            }
            catch (Exception e) when (e is HttpRequestException or JsonException or IOException)
            {
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }

    public void Dispose()
    {
        fetches.Cancel();
        http.Dispose();
        GC.SuppressFinalize(this);
    }
}

/// <summary>
/// One fetched configuration: the settings of each agent and when they expire.
/// </summary>
internal sealed class EcsConfiguration(DateTimeOffset expires, Dictionary<string, Dictionary<string, JsonElement>> agents) : IEcsConfiguration
{
    public DateTimeOffset Expires { get; } = expires;

    public static EcsConfiguration Read(string json, DateTimeOffset expires) =>
        new(expires, JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(json) ?? []);

    /// <summary>
    /// Reads the cache file, which keeps the expiry beside the agents.
    /// </summary>
    public static EcsConfiguration Read(string cache)
    {
        var saved = JsonSerializer.Deserialize<Saved>(cache)!;
        return new(saved.Expires, saved.Agents);
    }

    public string Write() => JsonSerializer.Serialize(new Saved(Expires, agents));

    public string GetStringOrDefault(string agent, string key, string? defaultValue) =>
        Find(agent, key) is { ValueKind: JsonValueKind.String } value ? value.GetString()! : defaultValue!;

    public bool GetBoolOrDefault(string agent, string key, bool defaultValue) =>
        Find(agent, key) is { ValueKind: JsonValueKind.True or JsonValueKind.False } value ? value.GetBoolean() : defaultValue;

    public double GetDoubleOrDefault(string agent, string key, double defaultValue) =>
        Find(agent, key) is { ValueKind: JsonValueKind.Number } value ? value.GetDouble() : defaultValue;

    public int GetIntOrDefault(string agent, string key, int defaultValue) =>
        Find(agent, key) is { ValueKind: JsonValueKind.Number } value && value.TryGetInt32(out var result) ? result : defaultValue;

    private JsonElement? Find(string agent, string key) =>
        agents.TryGetValue(agent, out var settings) && settings.TryGetValue(key, out var value) ? value : null;

    private sealed record Saved(DateTimeOffset Expires, Dictionary<string, Dictionary<string, JsonElement>> Agents);
}
