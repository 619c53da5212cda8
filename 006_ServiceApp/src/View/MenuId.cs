namespace ServiceApp.View
{
    /// <summary>
    /// The items of the master menu, numbered as MenuMasterViewModel's MenuItem ids.
    /// </summary>
    public enum MenuId
    {
        Home = 0,
        Download = 1,
        Settings = 2,
        Help = 3,
        Eula = 4,
        Logout = 5
    }
}
