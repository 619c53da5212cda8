/*
 * Gathers the string keys sent with analytics: event names, event parameter names and user
 * property names. The nested static classes only group keys by area such as call, menu or pattern
 * recognition, so code reads a key as, for example, Events.Call.Submit. The strings are the names
 * that reach the analytics backend, so changing one splits the reported data under a new name.
 */
namespace ServiceApp.Core.Models
{
    public static class AnalyticsConstants
    {
        /// <summary>
        /// Event names; top-level members cover app-wide events, and the nested classes hold events
        /// raised from one screen or flow.
        /// </summary>
        public static class Events { 
            public static string ScreenView = "screen_view";
            public static string Login = "login";
            public static string Logout = "logout";

            public static class CallOverview
            {
                public static string OpenScanner = "open_scanner";
            }

            /// <summary>
            /// Events along the life of a service call, from draft through submission and creation
            /// to amendments, assistance or callback requests, closure requests and errors.
            /// </summary>
            public static class Call
            {
                public static string Draft = "call_draft";
                public static string Cancel = "call_cancel";
                public static string Amend = "call_amend";

                public static string RequestAssistance = "call_req_assistance";

                public static string RequestAssistanceInfo = "call_req_assistance_info";
                public static string RequestCallback = "call_req_callback";
                public static string RequestClosure = "call_req_close";

                public static string Error = "call_error";

                public static string Submit = "call_submit";
                public static string Created = "call_created";
            }

            public static class Menu
            {
                public static string Open = "menu_open";
            }

            public static class ServiceReport
            {
                public static string Open = "service_report_open";
            }

            /// <summary>
            /// Events for the image pattern recognition flow, from recognizing an object to
            /// selecting, transferring, answering or cancelling a case.
            /// </summary>
            public static class PatternRecognition
            {
                public static string OpenShop = "pattern_recognition_shop";

                public static string RecognizedObject = "pattern_recognized";
                public static string Selected = "pattern_case_selected";
                public static string Transfer = "pattern_transfer";
                public static string Response = "pattern_case_response";
                public static string Canceled = "pattern_case_canceled";
            }

            public static class VisualAssistance
            {
                public static string Started = "visual_assistance_started";
            }

            public static class SolutionGuide
            {
                public static string Open = "solution_guide_open";
            }
        }

        /// <summary>
        /// Parameter names attached to events, grouped like the events that carry them.
        /// </summary>
        public static class Parameters
        {
            public static class Screen
            {
                public static string Name = "screen_name";
                public static string Class = "screen_class";
            }

            /// <summary>
            /// Identify a call and count its images, videos and errors when a call event is logged.
            /// </summary>
            public static class Call
            {
                public static string Id = "call_id";
                public static string Images = "images_count";
                public static string Videos = "videos_count";
                public static string Errors = "errors_count";
            }

            public static class Menu
            {
                public static string Name = "menu_name";
            }

            public static class PatternRecognition
            {
                public static string MaterialNumber = "material_number";
            }
        }

        /// <summary>
        /// Names of user-level properties, set once per user rather than per event: whether the
        /// machine filter is on and how many machines there are.
        /// </summary>
        public static class UserProperties
        {
            public static string MachineFilterEnabled = "machine_filter";
            public static string MachineCount = "machine_count";
        }
    }
}
