/*
 * Carries one error's data. Only Id, ErrorLog and ErrorContext are serialized to JSON, while the
 * message, link, raw error object and solutions stay local.
 */
using System.Text.Json.Serialization;
using BelroNia.ErrorReporter.Abstractions;

namespace BelroNia.ErrorReporter;

public class ErrorReport
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }
    
    [JsonIgnore]
    public string? Message { get; set; }
    
    [JsonIgnore]
    public string? Link { get; set; }
    
    [JsonPropertyName("log")]
    public string? ErrorLog { get; set; }
    
    [JsonIgnore]
    public object? ErrorObject { get; set; }
    
    [JsonPropertyName("errorContext")]
    public string? ErrorContext { get; set; }
    
    [JsonIgnore]
    public IReadOnlyCollection<IErrorSolution> Solutions { get; set; } = Array.Empty<IErrorSolution>();
}
