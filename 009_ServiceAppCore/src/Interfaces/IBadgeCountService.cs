namespace ServiceApp.Core.Interfaces
{
    public interface IBadgeCountService
    {
        /// <summary>
        /// Updates the badge count on the app launcher with the given count
        /// </summary>
        void SetBadge(int count);
    }
}
