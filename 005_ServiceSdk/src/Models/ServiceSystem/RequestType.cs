/*
 * Request kinds a ServiceRequest can carry, with fixed numeric values.
 */
namespace Service.Sdk.Models.ServiceSystem;

public enum RequestType
{
    Submit = 0,
    GetStatus = 1,
    GetClientResults = 2,
    Cancel = 3,
    Ack = 4,
    Health = 5,
}
