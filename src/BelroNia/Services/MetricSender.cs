/*
 * Posts each launch outcome as JSON to the metric server through the retrying client. Failures are
 * logged rather than thrown, so launching never fails because of metrics.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;

namespace BelroNia.Services;

public class MetricSender
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<MetricSender> _logger;

    public MetricSender(IHttpClientFactory httpClientFactory, ILogger<MetricSender> logger)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    public async Task SendLaunchResult(string instanceId, bool success)
    {
        try
        {
            var res = await _httpClientFactory.CreatePollyClient().PostAsync(BelroNiaConstants.MetricServer,
                JsonContent.Create(new { instanceId, success }));
            // Turns a non-success status into an exception so that it is logged by the catch
            // below, like network errors.
            res.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while sending the launch result");
        }
    }
}
