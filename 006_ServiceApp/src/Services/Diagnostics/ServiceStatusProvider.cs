/*
 * Builds a plain-text report on the Windows services whose display names are in a requested list.
 * It enumerates every installed service and writes a block with display name, service name and
 * status for each exact match. Failures become text in the report instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Text;
using ServiceApp.Interfaces;

namespace ServiceApp.Services.Diagnostics;

/// <summary>
/// Реализация поставщика статуса системной службы через ServiceController.
/// </summary>
public class ServiceStatusProvider : IServiceStatusProvider
{
    /// <summary>
    /// Возвращает текстовое описание статуса указанных системных служб по отображаемому имени.
    /// </summary>
    public string GetServiceStatusText(IReadOnlyList<string> displayNames)
    {
        StringBuilder result = new StringBuilder();
        // Matching is ordinal and case-sensitive. An empty list gives an empty set, so nothing
        // matches and the report is only the not-found line.
        HashSet<string> targetNames = displayNames.Count > 0
            ? new HashSet<string>(displayNames, StringComparer.Ordinal)
            : new HashSet<string>(StringComparer.Ordinal);

        try
        {
            ServiceController[] services = ServiceController.GetServices();

            foreach (ServiceController service in services)
            {
                try
                {
                    string? displayName = service.DisplayName;
                    if (string.IsNullOrEmpty(displayName) || !targetNames.Contains(displayName))
                    {
                        continue;
                    }

                    result.AppendLine($"[{service.DisplayName}]");
                    result.AppendLine($"  ServiceName: {service.ServiceName}");
                    result.AppendLine($"  Status: {service.Status}");
                    result.AppendLine();
                }
                finally
                {
                    // Runs for skipped services too, so every controller from GetServices is
                    // disposed. An exception while reading one still disposes it, then ends the
                    // loop in the outer catch.
                    service?.Dispose();
                }
            }

            if (result.Length == 0)
            {
                result.AppendLine("Указанные службы не найдены или недоступны.");
            }
        }
        catch (Exception ex)
        {
            if (result.Length > 0)
            {
                result.AppendLine();
            }

            result.AppendLine(ex.Message);
        }

        return result.ToString();
    }
}
