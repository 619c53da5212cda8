/*
 * Builds and tears down the user's authenticated session. CreateSession exchanges the OAuth token
 * for a ticket and installs the resulting Session on the API client. Only after that does it call
 * the steps that use authenticated requests: the country availability check, the parallel
 * repository loading, the activation check and culture setup. DestroySession reverses this by
 * dropping the session from the client and resetting the user service and every cached repository
 * it holds.
 */
using System;
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Infrastructure.Exceptions.Enums;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Services
{
    public class SessionService : ISessionService
    {
        private readonly IApiClient apiClient;
        private readonly IApplicationOptionsRepository applicationOptionsRepo;
        private readonly ICultureHelper cultureHelper;
        private readonly IErrorTypesRepository errorTypesRepo;
        private readonly IMachineSelectionRepository machineSelectionRepo;
        private readonly IProductRepository productRepo;
        private readonly IServiceCallRepository serviceCallRepo;
        private readonly ISoftwareRepository softwareRepo;
        private readonly IUserService userService;

        /// <summary>
        /// Null until CreateSession obtains a ticket, and null again after DestroySession. Only
        /// this class sets it.
        /// </summary>
        public ISession Session { get; private set; }

        public SessionService(IApiClient apiClient,
            IApplicationOptionsRepository applicationOptionsRepo,
            ICultureHelper cultureHelper,
            IErrorTypesRepository errorTypesRepo,
            IMachineSelectionRepository machineSelectionRepo,
            IProductRepository productRepo,
            IServiceCallRepository serviceCallRepo,
            ISoftwareRepository softwareRepo,
            IUserService userService)
        {
            this.apiClient = apiClient;
            this.applicationOptionsRepo = applicationOptionsRepo;
            this.cultureHelper = cultureHelper;
            this.errorTypesRepo = errorTypesRepo;
            this.machineSelectionRepo = machineSelectionRepo;
            this.productRepo = productRepo;
            this.serviceCallRepo = serviceCallRepo;
            this.softwareRepo = softwareRepo;
            this.userService = userService;
        }

        /// <summary>
        /// Order matters here. InitSession must come before any PostRequestAuthenticated call, and
        /// activation, MyValdanoType and culture are all read from user data that
        /// InitializeRepositories loads. When this throws AuthenticationException for the country
        /// or activation checks, Session has already been assigned.
        /// </summary>
        public async Task CreateSession(string oAuthToken)
        {
            var createTicketResult = await CreateTicket(oAuthToken);
            Session = new Session(createTicketResult.Token);
            apiClient.InitSession(Session);

            // The availability check runs before repository loading, so a user in an unsupported
            // country triggers no data fetch.
            if (!await IsServiceAppAvailableForCountry())
            {
                throw new AuthenticationException(AuthenticationExceptionType.NotAvailableForCountry);
            }

            //Init repositories
            await InitializeRepositories();

            //Check userState
            if (!userService.IsActivated())
            {
                throw new AuthenticationException(AuthenticationExceptionType.UserNotActivated);
            }

            if (Session != null)
            {
                // MyValdanoType is read from user details loaded by InitializeRepositories, so it
                // must stay after that step.
                Session.MyValdanoType = userService.GetMyValdanoType();
            }

            //Set culture
            AdjustUiCulture();
        }

        public bool IsMyValdanoInternational()
        {
            // With no session, the null-conditional yields null, which never equals Global, so the
            // result is false.
            return Session?.MyValdanoType == MyValdanoType.Global;
        }

        /// <summary>
        /// Session is cleared first, so IsMyValdanoInternational reports false during the reset
        /// that follows.
        /// </summary>
        public void DestroySession()
        {
            Session = null;
            apiClient.DestroySession();

            // Every cache is reset, so the IfEmpty refresh calls made during the next
            // CreateSession start from reset repositories.
            userService.Reset();
            productRepo.Reset();
            softwareRepo.Reset();
            serviceCallRepo.Reset();
            errorTypesRepo.Reset();
            machineSelectionRepo.Reset();
            applicationOptionsRepo.Reset();
        }

        private Task<AuthenticationDto> CreateTicket(string oAuthToken)
        {
            var request = new AuthenticateUserRequest();
            // The ticket request passes the raw OAuth token as bearer because no session exists
            // yet at this point.
            return apiClient.PostRequestWithBearer<AuthenticationDto>("/user/createticket", request, oAuthToken);
        }

        private async Task<bool> IsServiceAppAvailableForCountry()
        {
            var result = await apiClient.PostRequestAuthenticated<IsAvailableForCountryDto, BaseRequest>("/servicecall/isserviceappavailableforcountry", new BaseRequest());
            return result.IsServiceAppAvailable;
        }

        private Task InitializeRepositories()
        {
            // The five loads run concurrently. WhenAll faults if any of them fails, so
            // CreateSession then stops before the activation check.
            return Task.WhenAll(userService.FetchUserDetailsFromMyValdano(), userService.FetchUserCountryConfiguration(), productRepo.RefreshProductsIfEmpty(false), softwareRepo.RefreshSoftwareIfEmpty(), machineSelectionRepo.Refresh());
        }

        private void AdjustUiCulture()
        {
            var country = userService.GetUserCountry();
            var language = userService.GetUserLanguage();
            
            // The same country value fills two parameters. The culture read back afterwards is the
            // one applied.
            cultureHelper.UpdateCultureSettings(language, country, country, false);
            
            var culture = cultureHelper.GetUserCulture();
            cultureHelper.SetCulture(culture);
        }
    }
}
