namespace ServiceApp.Core.Interfaces
{
    public interface IConnectionService
    {
        /// <summary>
        /// Returns whether the device has a connection
        /// </summary>
        bool HasConnection();
    }
}
