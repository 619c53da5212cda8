using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Interfaces
{
    /// <summary>
    /// The signed-in user's details, roles and country configuration, and the last logged-in
    /// user's name and country.
    /// </summary>
    public interface IUserService
    {
        User GetUserDetails();
        IEnumerable<UserRole> GetUserRoles();
        Task FetchUserDetailsFromMyValdano();
        Task FetchUserCountryConfiguration();
        MyValdanoType GetMyValdanoType();
        string GetUserCountry();
        string GetLastLoggedInCountry();
        string GetUserLanguage();
        string GetUserName();
        string GetLastLoggedInUserName();
        string GetUserStatus();
        bool IsActivated();
        void Reset();
    }
}
