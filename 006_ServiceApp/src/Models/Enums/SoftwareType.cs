/*
 * Enumerates the concrete software kinds; ISoftwareCenter takes one of these to select which
 * software an operation targets.
 */
namespace ServiceApp.Models.Enums
{
    public enum SoftwareType
    {
        DynamicModule,
        IikoFront,
        CryptoProCsp,
        CryptoProBrowserPlugin,
        SabyPlugin,
        RutokenDriver,
        Agent,
        ServiceSystemController,
        IikoConfigurator,
        MarkingVerificationPlugin,
        AlcoholMarkingPlugin
    }
}
