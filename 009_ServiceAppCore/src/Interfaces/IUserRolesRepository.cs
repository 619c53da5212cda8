namespace ServiceApp.Core.Interfaces
{
    /// <summary>
    /// What the user's roles allow.
    /// </summary>
    public interface IUserRolesRepository
    {
        bool CreateCasesEnabled();
        bool ReadCasesEnabled();
    }
}
