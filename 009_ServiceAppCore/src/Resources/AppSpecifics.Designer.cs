namespace ServiceApp.Core.Resources
{
    /// <summary>
    /// Deployment-specific texts (AppSpecifics.resx): the support address and the web pages the app
    /// links to. The pages the app checks on its own (customer information, update information) are
    /// empty here, so none is requested; a deployment fills them in, or sets any of these texts in an
    /// environment variable of its name (as Configs reads the servers).
    /// </summary>
    public class AppSpecifics
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new EnvironmentResourceManager("ServiceApp.Core.Resources.AppSpecifics", typeof(AppSpecifics).Assembly);

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string support_email_address => ResourceManager.GetString("support_email_address", Culture);

        public static string url_mytrumpf_registration => ResourceManager.GetString("url_mytrumpf_registration", Culture);

        public static string url_mytrumpf_privacy_policy => ResourceManager.GetString("url_mytrumpf_privacy_policy", Culture);

        public static string url_services_terms_and_conditions => ResourceManager.GetString("url_services_terms_and_conditions", Culture);

        public static string url_mytrumpf_app_info_settings => ResourceManager.GetString("url_mytrumpf_app_info_settings", Culture);

        public static string url_mytrumpf_patrec_feedback => ResourceManager.GetString("url_mytrumpf_patrec_feedback", Culture);

        public static string url_mytrumpf_disruption_info => ResourceManager.GetString("url_mytrumpf_disruption_info", Culture);

        public static string url_mytrumpf_general_info => ResourceManager.GetString("url_mytrumpf_general_info", Culture);

        public static string url_mytrumpf_marketing_info => ResourceManager.GetString("url_mytrumpf_marketing_info", Culture);

        public static string url_mytrumpf_app_info_update => ResourceManager.GetString("url_mytrumpf_app_info_update", Culture);

        private sealed class EnvironmentResourceManager : global::System.Resources.ResourceManager
        {
            public EnvironmentResourceManager(string baseName, global::System.Reflection.Assembly assembly) : base(baseName, assembly)
            {
            }

            public override string GetString(string name, global::System.Globalization.CultureInfo culture) =>
                global::System.Environment.GetEnvironmentVariable(name) ?? base.GetString(name, culture);
        }
    }
}
