/*
 * Answers permission checks from the roles the user service reports: creating cases needs
 * ServiceFull, and reading cases needs ServiceRead or ServiceFull. The roles are fetched anew on
 * each check.
 */
using System.Linq;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Repositories
{
    public class UserRolesRepository : IUserRolesRepository
    {
        private readonly IUserService userService;

        public UserRolesRepository(IUserService userService)
        {
            this.userService = userService;
        }

        public bool CreateCasesEnabled()
        {
            return HasRole(UserRole.ServiceFull);
        }

        public bool ReadCasesEnabled()
        {
            return HasAnyRole(new[] { UserRole.ServiceRead, UserRole.ServiceFull });
        }

        private bool HasRole(UserRole role)
        {
            return HasRoles(new[] { role });
        }

        /// <summary>
        /// Requires every listed role; All over an empty list returns true.
        /// </summary>
        private bool HasRoles(System.Collections.Generic.IEnumerable<UserRole> roles)
        {
            var userRoles = userService.GetUserRoles();
            return roles.All(role => userRoles.Contains(role));
        }

        /// <summary>
        /// Requires at least one listed role; Any over an empty list returns false.
        /// </summary>
        private bool HasAnyRole(System.Collections.Generic.IEnumerable<UserRole> roles)
        {
            var userRoles = userService.GetUserRoles();
            return roles.Any(role => userRoles.Contains(role));
        }
    }
}
