namespace ServiceApp.Core.Infrastructure.Exceptions.Enums
{
    /// <summary>
    /// Reasons a sign-in or session can fail. Several of them map one to one to ResponseException
    /// texts.
    /// </summary>
    public enum AuthenticationExceptionType
    {
        // unexpected error 
        Undefined,

        // Login is already in progress (does not refresh token)
        SessionInProgress,

        // Wrong password or username
        InvalidGrant,

        // Oauth API key was tampered with
        InvalidEffectiveUser,

        // Machine selection is enables but user is not allowed to use machine filtering
        NotAllowedOci,

        // User is logged in MyValdano but the account is not set up for MyValdano
        NotAllowedMyValdano,

        // No customer data exists
        NoCustomerData,

        // Customer is in compliance lock
        ComplianceLock,

        // Country is not allowed for the service app
        NotAvailableForCountry,

        // Client version is too old and needs to be updated
        ClientVersionTooOld,

        // User is successfully logged in but account needs to be activated
        UserNotActivated,

        // Epic Fail: We have a token locally but suddenly no working refresh token
        NewAccessTokenFailed,

        //User did not verify their mail address
        UserMailNotConfirmed,

        //User account is not yet approved by VALDANO
        UserNotVerified
    }
}
