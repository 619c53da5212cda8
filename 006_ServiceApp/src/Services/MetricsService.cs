/*
 * Sends a metric object to a metrics server as JSON through an HTTP PUT with Basic authentication.
 * SendMetricAsync builds the credential with GenerateBasicToken, fills empty identifiers through
 * ValidateMetric, and then puts the JSON to the server path the caller gives. Only a successful
 * response status reaches the telemetry counter and the success log.
 */
using Service.Sdk.Interface;
using Service.Sdk.Models;
using System.Net.Http.Headers;
using System.Text;

namespace ServiceApp.Services;

public class MetricsService : IMetricsService
{
    private readonly HttpClient _httpClient;
    private readonly ILoggerService _loggerService;
    private readonly ServiceControllerMetricsCollector _telemetryCollector;

    private readonly string _metricsServerUrl = "https://metrics.example";

    public MetricsService(HttpClient httpClient, ILoggerService loggerService, ServiceControllerMetricsCollector telemetryCollector)
    {
        _httpClient = httpClient;
        _loggerService = loggerService;
        _telemetryCollector = telemetryCollector;
    }

    /// <summary>
    /// Отправка метрик
    /// </summary>
    /// <param name="metric"></param>
    /// <param name="path"></param>
    public async Task SendMetricAsync(IMetrics metric, string path)
    {
        var authToken = GenerateBasicToken();
        if (string.IsNullOrEmpty(authToken))
        {
            _loggerService.Info("Не удалось получить токен, метрики не будут отправлены");
            return; // Прерываем, если токен не сгенерирован
        }

        // Runs before GetJson so that the identifiers set here are part of the serialized body; it
        // changes the caller's metric object in place.
        ValidateMetric(metric);
        var content = new StringContent(metric.GetJson(), Encoding.UTF8, "application/json");
        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authToken);
        var response = await _httpClient.PutAsync($"{_metricsServerUrl}/metrics/{path}", content);
        // Throws HttpRequestException on a non-success status, so the telemetry record and success
        // log below run only for accepted requests.
        response.EnsureSuccessStatusCode();

        _telemetryCollector.RecordSuccessfulSend();
        _loggerService.Info("Метрики успешно отправлены");
    }

    /// <summary>
    /// Replaces each empty Guid identifier with App.ApplicationId and leaves non-empty values as
    /// they are.
    /// </summary>
    private static void ValidateMetric(IMetrics metric)
    {
        if (metric.ComputerId == Guid.Empty)
        {
            metric.ComputerId = App.ApplicationId;
        }

        if (metric.LegalPersonId == Guid.Empty)
        {
            metric.LegalPersonId = App.ApplicationId;
        }
    }

    /// <summary>
    /// The username and password are both the application id; the pair "id:id" is UTF-8 encoded and
    /// then Base64 encoded, as the Basic scheme requires.
    /// </summary>
    private string GenerateBasicToken()
    {
        var username = App.ApplicationId.ToString(); 
        var password = username;
        var credentials = $"{username}:{password}";
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
    }
}
