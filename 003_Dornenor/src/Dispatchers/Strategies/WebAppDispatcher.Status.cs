using System.Text.Json;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Messages;
using Dornenor.Utils;

namespace Dornenor.Dispatchers.Strategies;

public partial class WebAppDispatcher
{
    /// <summary>
    /// Asks the web app for its status, which it reports as "Initialized" or "SessionEstablished".
    /// Without a ready WebView2, or without an answer, the web app counts as not initialized.
    /// </summary>
    private async Task<WebAppStatus> GetWebAppStatus()
    {
        try
        {
            if (!await WebView2.IsReady().ConfigureAwait(false))
            {
                return WebAppStatus.Uninitialized;
            }

            var result = await WebView2.ExecuteScriptAsync("window.dornenorWebApp && window.dornenorWebApp.status").ConfigureAwait(false);

            // The script result is JSON, so a string status arrives quoted.
            using var json = JsonDocument.Parse(string.IsNullOrEmpty(result) ? "null" : result);
            return WebAppStatusExtensions.Create(json.RootElement.ValueKind == JsonValueKind.String ? json.RootElement.GetString()! : string.Empty);
        }
        catch (Exception e) when (e is ObjectDisposedException or InvalidOperationException or TaskCanceledException)
        {
            Logger.Log(new DisposedWebView2Detected(e));
            return WebAppStatus.Uninitialized;
        }
    }
}
