/*
 * Pairs a software item with the action requested for it.
 */
using ServiceApp.Models.Enums;
using ServiceApp.Models.ServiceHub;

namespace ServiceApp.Models;

public class SoftwareParameter
{
    public Software Software { get; set; }
    public SoftwareAction Action { get; set; }
}
