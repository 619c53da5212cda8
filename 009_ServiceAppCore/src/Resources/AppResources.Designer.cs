namespace ServiceApp.Core.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class AppResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ServiceApp.Core.Resources.AppResources", typeof(AppResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string additional_text_multiple_media {
            get {
                return ResourceManager.GetString("additional_text_multiple_media", resourceCulture);
            }
        }
        
        public static string additional_text_request_service_agreements_information {
            get {
                return ResourceManager.GetString("additional_text_request_service_agreements_information", resourceCulture);
            }
        }
        
        public static string alert_call_create_no_internet {
            get {
                return ResourceManager.GetString("alert_call_create_no_internet", resourceCulture);
            }
        }
        
        public static string alert_call_create_no_internet_title {
            get {
                return ResourceManager.GetString("alert_call_create_no_internet_title", resourceCulture);
            }
        }
        
        public static string alert_call_create_no_permission {
            get {
                return ResourceManager.GetString("alert_call_create_no_permission", resourceCulture);
            }
        }
        
        public static string alert_call_create_no_permission_title {
            get {
                return ResourceManager.GetString("alert_call_create_no_permission_title", resourceCulture);
            }
        }
        
        public static string alert_call_create_server_error {
            get {
                return ResourceManager.GetString("alert_call_create_server_error", resourceCulture);
            }
        }
        
        public static string alert_call_create_server_error_title {
            get {
                return ResourceManager.GetString("alert_call_create_server_error_title", resourceCulture);
            }
        }
        
        public static string alert_call_internal_error {
            get {
                return ResourceManager.GetString("alert_call_internal_error", resourceCulture);
            }
        }
        
        public static string alert_call_internal_error_title {
            get {
                return ResourceManager.GetString("alert_call_internal_error_title", resourceCulture);
            }
        }
        
        public static string alert_callback_already_exists {
            get {
                return ResourceManager.GetString("alert_callback_already_exists", resourceCulture);
            }
        }
        
        public static string alert_camera_usage_description {
            get {
                return ResourceManager.GetString("alert_camera_usage_description", resourceCulture);
            }
        }
        
        public static string alert_cancel_call_confirmation {
            get {
                return ResourceManager.GetString("alert_cancel_call_confirmation", resourceCulture);
            }
        }
        
        public static string alert_changes_saved {
            get {
                return ResourceManager.GetString("alert_changes_saved", resourceCulture);
            }
        }
        
        public static string alert_client_update_required {
            get {
                return ResourceManager.GetString("alert_client_update_required", resourceCulture);
            }
        }
        
        public static string alert_contacts_usage_description {
            get {
                return ResourceManager.GetString("alert_contacts_usage_description", resourceCulture);
            }
        }
        
        public static string alert_country_not_unlocked_yet {
            get {
                return ResourceManager.GetString("alert_country_not_unlocked_yet", resourceCulture);
            }
        }
        
        public static string alert_create_call_customer_blocked {
            get {
                return ResourceManager.GetString("alert_create_call_customer_blocked", resourceCulture);
            }
        }
        
        public static string alert_create_call_equipment_not_found {
            get {
                return ResourceManager.GetString("alert_create_call_equipment_not_found", resourceCulture);
            }
        }
        
        public static string alert_create_call_outside_service_hours {
            get {
                return ResourceManager.GetString("alert_create_call_outside_service_hours", resourceCulture);
            }
        }
        
        public static string alert_create_call_outside_service_hours_call_hotline {
            get {
                return ResourceManager.GetString("alert_create_call_outside_service_hours_call_hotline", resourceCulture);
            }
        }
        
        public static string alert_delete_draft {
            get {
                return ResourceManager.GetString("alert_delete_draft", resourceCulture);
            }
        }
        
        public static string alert_draft_will_be_saved {
            get {
                return ResourceManager.GetString("alert_draft_will_be_saved", resourceCulture);
            }
        }
        
        public static string alert_error_deserialize_response {
            get {
                return ResourceManager.GetString("alert_error_deserialize_response", resourceCulture);
            }
        }
        
        public static string alert_error_invalid_attachment {
            get {
                return ResourceManager.GetString("alert_error_invalid_attachment", resourceCulture);
            }
        }
        
        public static string alert_error_invalid_qr_code {
            get {
                return ResourceManager.GetString("alert_error_invalid_qr_code", resourceCulture);
            }
        }
        
        public static string alert_error_invalid_url {
            get {
                return ResourceManager.GetString("alert_error_invalid_url", resourceCulture);
            }
        }
        
        public static string alert_error_media_file_compress {
            get {
                return ResourceManager.GetString("alert_error_media_file_compress", resourceCulture);
            }
        }
        
        public static string alert_error_media_file_general {
            get {
                return ResourceManager.GetString("alert_error_media_file_general", resourceCulture);
            }
        }
        
        public static string alert_error_media_file_read {
            get {
                return ResourceManager.GetString("alert_error_media_file_read", resourceCulture);
            }
        }
        
        public static string alert_error_media_file_write {
            get {
                return ResourceManager.GetString("alert_error_media_file_write", resourceCulture);
            }
        }
        
        public static string alert_error_title {
            get {
                return ResourceManager.GetString("alert_error_title", resourceCulture);
            }
        }
        
        public static string alert_exception_login_failed_title {
            get {
                return ResourceManager.GetString("alert_exception_login_failed_title", resourceCulture);
            }
        }
        
        public static string alert_fill_out_all_required_fields {
            get {
                return ResourceManager.GetString("alert_fill_out_all_required_fields", resourceCulture);
            }
        }
        
        public static string alert_info_equipment_not_found {
            get {
                return ResourceManager.GetString("alert_info_equipment_not_found", resourceCulture);
            }
        }
        
        public static string alert_info_missing_camera_permission {
            get {
                return ResourceManager.GetString("alert_info_missing_camera_permission", resourceCulture);
            }
        }
        
        public static string alert_info_title {
            get {
                return ResourceManager.GetString("alert_info_title", resourceCulture);
            }
        }
        
        public static string alert_insufficient_input {
            get {
                return ResourceManager.GetString("alert_insufficient_input", resourceCulture);
            }
        }
        
        public static string alert_intent_not_found {
            get {
                return ResourceManager.GetString("alert_intent_not_found", resourceCulture);
            }
        }
        
        public static string alert_list_required_fields {
            get {
                return ResourceManager.GetString("alert_list_required_fields", resourceCulture);
            }
        }
        
        public static string alert_loading_title {
            get {
                return ResourceManager.GetString("alert_loading_title", resourceCulture);
            }
        }
        
        public static string alert_login_failed {
            get {
                return ResourceManager.GetString("alert_login_failed", resourceCulture);
            }
        }
        
        public static string alert_login_failed_try_again {
            get {
                return ResourceManager.GetString("alert_login_failed_try_again", resourceCulture);
            }
        }
        
        public static string alert_media_file_too_large {
            get {
                return ResourceManager.GetString("alert_media_file_too_large", resourceCulture);
            }
        }
        
        public static string alert_microphone_usage_description {
            get {
                return ResourceManager.GetString("alert_microphone_usage_description", resourceCulture);
            }
        }
        
        public static string alert_no_camera_description {
            get {
                return ResourceManager.GetString("alert_no_camera_description", resourceCulture);
            }
        }
        
        public static string alert_open_uri_failed {
            get {
                return ResourceManager.GetString("alert_open_uri_failed", resourceCulture);
            }
        }
        
        public static string alert_option_accept {
            get {
                return ResourceManager.GetString("alert_option_accept", resourceCulture);
            }
        }
        
        public static string alert_option_cancel {
            get {
                return ResourceManager.GetString("alert_option_cancel", resourceCulture);
            }
        }
        
        public static string alert_option_close {
            get {
                return ResourceManager.GetString("alert_option_close", resourceCulture);
            }
        }
        
        public static string alert_option_copy_url {
            get {
                return ResourceManager.GetString("alert_option_copy_url", resourceCulture);
            }
        }
        
        public static string alert_option_delete {
            get {
                return ResourceManager.GetString("alert_option_delete", resourceCulture);
            }
        }
        
        public static string alert_option_deny {
            get {
                return ResourceManager.GetString("alert_option_deny", resourceCulture);
            }
        }
        
        public static string alert_option_ok {
            get {
                return ResourceManager.GetString("alert_option_ok", resourceCulture);
            }
        }
        
        public static string alert_option_phone_call {
            get {
                return ResourceManager.GetString("alert_option_phone_call", resourceCulture);
            }
        }
        
        public static string alert_pending_media_upload {
            get {
                return ResourceManager.GetString("alert_pending_media_upload", resourceCulture);
            }
        }
        
        public static string alert_photo_library_description {
            get {
                return ResourceManager.GetString("alert_photo_library_description", resourceCulture);
            }
        }
        
        public static string alert_privacy_policy_description {
            get {
                return ResourceManager.GetString("alert_privacy_policy_description", resourceCulture);
            }
        }
        
        public static string alert_privacy_policy_title {
            get {
                return ResourceManager.GetString("alert_privacy_policy_title", resourceCulture);
            }
        }
        
        public static string alert_push_background_required_description {
            get {
                return ResourceManager.GetString("alert_push_background_required_description", resourceCulture);
            }
        }
        
        public static string alert_reading_contact_failed {
            get {
                return ResourceManager.GetString("alert_reading_contact_failed", resourceCulture);
            }
        }
        
        public static string alert_reading_image_failed {
            get {
                return ResourceManager.GetString("alert_reading_image_failed", resourceCulture);
            }
        }
        
        public static string alert_refresh_failed {
            get {
                return ResourceManager.GetString("alert_refresh_failed", resourceCulture);
            }
        }
        
        public static string alert_session_timeout {
            get {
                return ResourceManager.GetString("alert_session_timeout", resourceCulture);
            }
        }
        
        public static string alert_valdano_call_amended {
            get {
                return ResourceManager.GetString("alert_valdano_call_amended", resourceCulture);
            }
        }
        
        public static string alert_valdano_call_created {
            get {
                return ResourceManager.GetString("alert_valdano_call_created", resourceCulture);
            }
        }
        
        public static string alert_valdano_call_created_failed {
            get {
                return ResourceManager.GetString("alert_valdano_call_created_failed", resourceCulture);
            }
        }
        
        public static string alert_valdano_invalid_entry_msg {
            get {
                return ResourceManager.GetString("alert_valdano_invalid_entry_msg", resourceCulture);
            }
        }
        
        public static string alert_valdano_load_image_camera {
            get {
                return ResourceManager.GetString("alert_valdano_load_image_camera", resourceCulture);
            }
        }
        
        public static string alert_valdano_load_image_gallery {
            get {
                return ResourceManager.GetString("alert_valdano_load_image_gallery", resourceCulture);
            }
        }
        
        public static string alert_valdano_load_image_title {
            get {
                return ResourceManager.GetString("alert_valdano_load_image_title", resourceCulture);
            }
        }
        
        public static string alert_valdano_load_media_remove {
            get {
                return ResourceManager.GetString("alert_valdano_load_media_remove", resourceCulture);
            }
        }
        
        public static string alert_valdano_load_media_title {
            get {
                return ResourceManager.GetString("alert_valdano_load_media_title", resourceCulture);
            }
        }
        
        public static string alert_valdano_load_video_camera {
            get {
                return ResourceManager.GetString("alert_valdano_load_video_camera", resourceCulture);
            }
        }
        
        public static string alert_valdano_load_video_gallery {
            get {
                return ResourceManager.GetString("alert_valdano_load_video_gallery", resourceCulture);
            }
        }
        
        public static string alert_valdano_load_video_title {
            get {
                return ResourceManager.GetString("alert_valdano_load_video_title", resourceCulture);
            }
        }
        
        public static string alert_txt_product_report {
            get {
                return ResourceManager.GetString("alert_txt_product_report", resourceCulture);
            }
        }
        
        public static string alert_upload_on_cellular_always {
            get {
                return ResourceManager.GetString("alert_upload_on_cellular_always", resourceCulture);
            }
        }
        
        public static string alert_upload_on_cellular_no {
            get {
                return ResourceManager.GetString("alert_upload_on_cellular_no", resourceCulture);
            }
        }
        
        public static string alert_upload_on_cellular_title {
            get {
                return ResourceManager.GetString("alert_upload_on_cellular_title", resourceCulture);
            }
        }
        
        public static string alert_upload_on_cellular_yes {
            get {
                return ResourceManager.GetString("alert_upload_on_cellular_yes", resourceCulture);
            }
        }
        
        public static string alert_user_email_not_confirmed {
            get {
                return ResourceManager.GetString("alert_user_email_not_confirmed", resourceCulture);
            }
        }
        
        public static string alert_user_not_activated {
            get {
                return ResourceManager.GetString("alert_user_not_activated", resourceCulture);
            }
        }
        
        public static string alert_waiting_for_video_compression {
            get {
                return ResourceManager.GetString("alert_waiting_for_video_compression", resourceCulture);
            }
        }
        
        public static string button_acknowledge {
            get {
                return ResourceManager.GetString("button_acknowledge", resourceCulture);
            }
        }
        
        public static string button_add_attachment {
            get {
                return ResourceManager.GetString("button_add_attachment", resourceCulture);
            }
        }
        
        public static string button_add_machine_log {
            get {
                return ResourceManager.GetString("button_add_machine_log", resourceCulture);
            }
        }
        
        public static string button_add_to_service_call {
            get {
                return ResourceManager.GetString("button_add_to_service_call", resourceCulture);
            }
        }
        
        public static string button_amend_case {
            get {
                return ResourceManager.GetString("button_amend_case", resourceCulture);
            }
        }
        
        public static string button_call_close_detail {
            get {
                return ResourceManager.GetString("button_call_close_detail", resourceCulture);
            }
        }
        
        public static string button_call_show_detail {
            get {
                return ResourceManager.GetString("button_call_show_detail", resourceCulture);
            }
        }
        
        public static string button_cancel_call {
            get {
                return ResourceManager.GetString("button_cancel_call", resourceCulture);
            }
        }
        
        public static string button_close_call {
            get {
                return ResourceManager.GetString("button_close_call", resourceCulture);
            }
        }
        
        public static string button_close_call_full {
            get {
                return ResourceManager.GetString("button_close_call_full", resourceCulture);
            }
        }
        
        public static string button_continue_editing {
            get {
                return ResourceManager.GetString("button_continue_editing", resourceCulture);
            }
        }
        
        public static string button_create_machine_service_call {
            get {
                return ResourceManager.GetString("button_create_machine_service_call", resourceCulture);
            }
        }
        
        public static string button_create_service_call {
            get {
                return ResourceManager.GetString("button_create_service_call", resourceCulture);
            }
        }
        
        public static string button_delete_account {
            get {
                return ResourceManager.GetString("button_delete_account", resourceCulture);
            }
        }
        
        public static string button_delete_call {
            get {
                return ResourceManager.GetString("button_delete_call", resourceCulture);
            }
        }
        
        public static string button_delete_draft {
            get {
                return ResourceManager.GetString("button_delete_draft", resourceCulture);
            }
        }
        
        public static string button_logbook_save {
            get {
                return ResourceManager.GetString("button_logbook_save", resourceCulture);
            }
        }
        
        public static string button_login {
            get {
                return ResourceManager.GetString("button_login", resourceCulture);
            }
        }
        
        public static string button_logout {
            get {
                return ResourceManager.GetString("button_logout", resourceCulture);
            }
        }
        
        public static string button_negative {
            get {
                return ResourceManager.GetString("button_negative", resourceCulture);
            }
        }
        
        public static string button_open_shop {
            get {
                return ResourceManager.GetString("button_open_shop", resourceCulture);
            }
        }
        
        public static string button_pattern_recognition_call {
            get {
                return ResourceManager.GetString("button_pattern_recognition_call", resourceCulture);
            }
        }
        
        public static string button_positive {
            get {
                return ResourceManager.GetString("button_positive", resourceCulture);
            }
        }
        
        public static string button_productreport_disclaimer_submit {
            get {
                return ResourceManager.GetString("button_productreport_disclaimer_submit", resourceCulture);
            }
        }
        
        public static string button_register {
            get {
                return ResourceManager.GetString("button_register", resourceCulture);
            }
        }
        
        public static string button_reply_message {
            get {
                return ResourceManager.GetString("button_reply_message", resourceCulture);
            }
        }
        
        public static string button_request_assistance {
            get {
                return ResourceManager.GetString("button_request_assistance", resourceCulture);
            }
        }
        
        public static string button_request_callback {
            get {
                return ResourceManager.GetString("button_request_callback", resourceCulture);
            }
        }
        
        public static string button_retry_call_media_send {
            get {
                return ResourceManager.GetString("button_retry_call_media_send", resourceCulture);
            }
        }
        
        public static string button_retry_call_send {
            get {
                return ResourceManager.GetString("button_retry_call_send", resourceCulture);
            }
        }
        
        public static string button_save_changes {
            get {
                return ResourceManager.GetString("button_save_changes", resourceCulture);
            }
        }
        
        public static string button_save_draft {
            get {
                return ResourceManager.GetString("button_save_draft", resourceCulture);
            }
        }
        
        public static string button_select_article {
            get {
                return ResourceManager.GetString("button_select_article", resourceCulture);
            }
        }
        
        public static string button_send {
            get {
                return ResourceManager.GetString("button_send", resourceCulture);
            }
        }
        
        public static string button_send_feedback {
            get {
                return ResourceManager.GetString("button_send_feedback", resourceCulture);
            }
        }
        
        public static string button_share_info {
            get {
                return ResourceManager.GetString("button_share_info", resourceCulture);
            }
        }
        
        public static string button_submit_call {
            get {
                return ResourceManager.GetString("button_submit_call", resourceCulture);
            }
        }
        
        public static string button_take_photo {
            get {
                return ResourceManager.GetString("button_take_photo", resourceCulture);
            }
        }
        
        public static string button_text_start_object_recognition {
            get {
                return ResourceManager.GetString("button_text_start_object_recognition", resourceCulture);
            }
        }
        
        public static string button_visual_assistance {
            get {
                return ResourceManager.GetString("button_visual_assistance", resourceCulture);
            }
        }
        
        public static string description_text_tva_callback {
            get {
                return ResourceManager.GetString("description_text_tva_callback", resourceCulture);
            }
        }
        
        public static string error_changes_not_saved {
            get {
                return ResourceManager.GetString("error_changes_not_saved", resourceCulture);
            }
        }
        
        public static string error_connection {
            get {
                return ResourceManager.GetString("error_connection", resourceCulture);
            }
        }
        
        public static string error_connection_message {
            get {
                return ResourceManager.GetString("error_connection_message", resourceCulture);
            }
        }
        
        public static string error_delete_local {
            get {
                return ResourceManager.GetString("error_delete_local", resourceCulture);
            }
        }
        
        public static string error_delete_local_title {
            get {
                return ResourceManager.GetString("error_delete_local_title", resourceCulture);
            }
        }
        
        public static string error_mission_deleted {
            get {
                return ResourceManager.GetString("error_mission_deleted", resourceCulture);
            }
        }
        
        public static string hint_add_error_number {
            get {
                return ResourceManager.GetString("hint_add_error_number", resourceCulture);
            }
        }
        
        public static string hint_add_media {
            get {
                return ResourceManager.GetString("hint_add_media", resourceCulture);
            }
        }
        
        public static string hint_amend_description {
            get {
                return ResourceManager.GetString("hint_amend_description", resourceCulture);
            }
        }
        
        public static string hint_callback_reason {
            get {
                return ResourceManager.GetString("hint_callback_reason", resourceCulture);
            }
        }
        
        public static string hint_closing_reason {
            get {
                return ResourceManager.GetString("hint_closing_reason", resourceCulture);
            }
        }
        
        public static string hint_create_description {
            get {
                return ResourceManager.GetString("hint_create_description", resourceCulture);
            }
        }
        
        public static string hint_language_selection {
            get {
                return ResourceManager.GetString("hint_language_selection", resourceCulture);
            }
        }
        
        public static string hint_machine_selection {
            get {
                return ResourceManager.GetString("hint_machine_selection", resourceCulture);
            }
        }
        
        public static string hint_this_function_could_generate_costs {
            get {
                return ResourceManager.GetString("hint_this_function_could_generate_costs", resourceCulture);
            }
        }
        
        public static string label_address_book {
            get {
                return ResourceManager.GetString("label_address_book", resourceCulture);
            }
        }
        
        public static string label_always_upload_media {
            get {
                return ResourceManager.GetString("label_always_upload_media", resourceCulture);
            }
        }
        
        public static string label_attachments {
            get {
                return ResourceManager.GetString("label_attachments", resourceCulture);
            }
        }
        
        public static string label_call_history {
            get {
                return ResourceManager.GetString("label_call_history", resourceCulture);
            }
        }
        
        public static string label_call_reason {
            get {
                return ResourceManager.GetString("label_call_reason", resourceCulture);
            }
        }
        
        public static string label_callback_contact {
            get {
                return ResourceManager.GetString("label_callback_contact", resourceCulture);
            }
        }
        
        public static string label_classification_fault {
            get {
                return ResourceManager.GetString("label_classification_fault", resourceCulture);
            }
        }
        
        public static string label_classification_general_inquiry {
            get {
                return ResourceManager.GetString("label_classification_general_inquiry", resourceCulture);
            }
        }
        
        public static string label_classification_slight_impairment {
            get {
                return ResourceManager.GetString("label_classification_slight_impairment", resourceCulture);
            }
        }
        
        public static string label_classification_standstill {
            get {
                return ResourceManager.GetString("label_classification_standstill", resourceCulture);
            }
        }
        
        public static string label_comment {
            get {
                return ResourceManager.GetString("label_comment", resourceCulture);
            }
        }
        
        public static string label_company {
            get {
                return ResourceManager.GetString("label_company", resourceCulture);
            }
        }
        
        public static string label_contact {
            get {
                return ResourceManager.GetString("label_contact", resourceCulture);
            }
        }
        
        public static string label_current_disruptions {
            get {
                return ResourceManager.GetString("label_current_disruptions", resourceCulture);
            }
        }
        
        public static string label_current_information {
            get {
                return ResourceManager.GetString("label_current_information", resourceCulture);
            }
        }
        
        public static string label_current_marketing_information {
            get {
                return ResourceManager.GetString("label_current_marketing_information", resourceCulture);
            }
        }
        
        public static string label_customer_number {
            get {
                return ResourceManager.GetString("label_customer_number", resourceCulture);
            }
        }
        
        public static string label_data_usage {
            get {
                return ResourceManager.GetString("label_data_usage", resourceCulture);
            }
        }
        
        public static string label_dismiss_notification {
            get {
                return ResourceManager.GetString("label_dismiss_notification", resourceCulture);
            }
        }
        
        public static string label_dont_show_again {
            get {
                return ResourceManager.GetString("label_dont_show_again", resourceCulture);
            }
        }
        
        public static string label_email {
            get {
                return ResourceManager.GetString("label_email", resourceCulture);
            }
        }
        
        public static string label_enable_filter {
            get {
                return ResourceManager.GetString("label_enable_filter", resourceCulture);
            }
        }
        
        public static string label_enable_update_info {
            get {
                return ResourceManager.GetString("label_enable_update_info", resourceCulture);
            }
        }
        
        public static string label_error_description {
            get {
                return ResourceManager.GetString("label_error_description", resourceCulture);
            }
        }
        
        public static string label_error_number {
            get {
                return ResourceManager.GetString("label_error_number", resourceCulture);
            }
        }
        
        public static string label_homepage {
            get {
                return ResourceManager.GetString("label_homepage", resourceCulture);
            }
        }
        
        public static string label_join_notification {
            get {
                return ResourceManager.GetString("label_join_notification", resourceCulture);
            }
        }
        
        public static string label_join_visual_assistance {
            get {
                return ResourceManager.GetString("label_join_visual_assistance", resourceCulture);
            }
        }
        
        public static string label_library_name {
            get {
                return ResourceManager.GetString("label_library_name", resourceCulture);
            }
        }
        
        public static string label_license {
            get {
                return ResourceManager.GetString("label_license", resourceCulture);
            }
        }
        
        public static string label_license_info_description {
            get {
                return ResourceManager.GetString("label_license_info_description", resourceCulture);
            }
        }
        
        public static string label_logbook_attachments {
            get {
                return ResourceManager.GetString("label_logbook_attachments", resourceCulture);
            }
        }
        
        public static string label_logbook_description {
            get {
                return ResourceManager.GetString("label_logbook_description", resourceCulture);
            }
        }
        
        public static string label_logbook_title {
            get {
                return ResourceManager.GetString("label_logbook_title", resourceCulture);
            }
        }
        
        public static string label_logbook_type {
            get {
                return ResourceManager.GetString("label_logbook_type", resourceCulture);
            }
        }
        
        public static string label_logbook_type_event {
            get {
                return ResourceManager.GetString("label_logbook_type_event", resourceCulture);
            }
        }
        
        public static string label_logbook_type_info {
            get {
                return ResourceManager.GetString("label_logbook_type_info", resourceCulture);
            }
        }
        
        public static string label_logbook_type_order {
            get {
                return ResourceManager.GetString("label_logbook_type_order", resourceCulture);
            }
        }
        
        public static string label_logbook_type_other {
            get {
                return ResourceManager.GetString("label_logbook_type_other", resourceCulture);
            }
        }
        
        public static string label_machine {
            get {
                return ResourceManager.GetString("label_machine", resourceCulture);
            }
        }
        
        public static string label_machine_city {
            get {
                return ResourceManager.GetString("label_machine_city", resourceCulture);
            }
        }
        
        public static string label_machine_description {
            get {
                return ResourceManager.GetString("label_machine_description", resourceCulture);
            }
        }
        
        public static string label_machine_logbook {
            get {
                return ResourceManager.GetString("label_machine_logbook", resourceCulture);
            }
        }
        
        public static string label_machine_number {
            get {
                return ResourceManager.GetString("label_machine_number", resourceCulture);
            }
        }
        
        public static string label_machine_selection_is_limited {
            get {
                return ResourceManager.GetString("label_machine_selection_is_limited", resourceCulture);
            }
        }
        
        public static string label_machine_year {
            get {
                return ResourceManager.GetString("label_machine_year", resourceCulture);
            }
        }
        
        public static string label_machineselection_all_locations {
            get {
                return ResourceManager.GetString("label_machineselection_all_locations", resourceCulture);
            }
        }
        
        public static string label_machineselection_all_technologies {
            get {
                return ResourceManager.GetString("label_machineselection_all_technologies", resourceCulture);
            }
        }
        
        public static string label_mission_date {
            get {
                return ResourceManager.GetString("label_mission_date", resourceCulture);
            }
        }
        
        public static string label_mission_feedback_page {
            get {
                return ResourceManager.GetString("label_mission_feedback_page", resourceCulture);
            }
        }
        
        public static string label_mission_feedback_rating {
            get {
                return ResourceManager.GetString("label_mission_feedback_rating", resourceCulture);
            }
        }
        
        public static string label_mission_technician {
            get {
                return ResourceManager.GetString("label_mission_technician", resourceCulture);
            }
        }
        
        public static string label_MyVALDANO_user_required {
            get {
                return ResourceManager.GetString("label_MyVALDANO_user_required", resourceCulture);
            }
        }
        
        public static string label_name {
            get {
                return ResourceManager.GetString("label_name", resourceCulture);
            }
        }
        
        public static string label_no_current_service_agreement {
            get {
                return ResourceManager.GetString("label_no_current_service_agreement", resourceCulture);
            }
        }
        
        public static string label_optional {
            get {
                return ResourceManager.GetString("label_optional", resourceCulture);
            }
        }
        
        public static string label_patrec_article_not_available {
            get {
                return ResourceManager.GetString("label_patrec_article_not_available", resourceCulture);
            }
        }
        
        public static string label_patrec_description {
            get {
                return ResourceManager.GetString("label_patrec_description", resourceCulture);
            }
        }
        
        public static string label_patrec_header {
            get {
                return ResourceManager.GetString("label_patrec_header", resourceCulture);
            }
        }
        
        public static string label_patrec_recognized_articles {
            get {
                return ResourceManager.GetString("label_patrec_recognized_articles", resourceCulture);
            }
        }
        
        public static string label_patrec_recognized_category {
            get {
                return ResourceManager.GetString("label_patrec_recognized_category", resourceCulture);
            }
        }
        
        public static string label_patrec_scanning_tip_title {
            get {
                return ResourceManager.GetString("label_patrec_scanning_tip_title", resourceCulture);
            }
        }
        
        public static string label_patrec_scanning_tip1 {
            get {
                return ResourceManager.GetString("label_patrec_scanning_tip1", resourceCulture);
            }
        }
        
        public static string label_patrec_scanning_tip2 {
            get {
                return ResourceManager.GetString("label_patrec_scanning_tip2", resourceCulture);
            }
        }
        
        public static string label_patrec_scanning_tip3 {
            get {
                return ResourceManager.GetString("label_patrec_scanning_tip3", resourceCulture);
            }
        }
        
        public static string label_patrec_scanning_tip4 {
            get {
                return ResourceManager.GetString("label_patrec_scanning_tip4", resourceCulture);
            }
        }
        
        public static string label_patrec_scanning_tip5 {
            get {
                return ResourceManager.GetString("label_patrec_scanning_tip5", resourceCulture);
            }
        }
        
        public static string label_patrec_scanning_tip6 {
            get {
                return ResourceManager.GetString("label_patrec_scanning_tip6", resourceCulture);
            }
        }
        
        public static string label_patrec_scanning_tip7 {
            get {
                return ResourceManager.GetString("label_patrec_scanning_tip7", resourceCulture);
            }
        }
        
        public static string label_phone {
            get {
                return ResourceManager.GetString("label_phone", resourceCulture);
            }
        }
        
        public static string label_product_report_feedback_page {
            get {
                return ResourceManager.GetString("label_product_report_feedback_page", resourceCulture);
            }
        }
        
        public static string label_product_reports_description {
            get {
                return ResourceManager.GetString("label_product_reports_description", resourceCulture);
            }
        }
        
        public static string label_product_reports_numbers {
            get {
                return ResourceManager.GetString("label_product_reports_numbers", resourceCulture);
            }
        }
        
        public static string label_productreport_disclaimer_understood {
            get {
                return ResourceManager.GetString("label_productreport_disclaimer_understood", resourceCulture);
            }
        }
        
        public static string label_purchase_order_number {
            get {
                return ResourceManager.GetString("label_purchase_order_number", resourceCulture);
            }
        }
        
        public static string label_reporter_valdano_service {
            get {
                return ResourceManager.GetString("label_reporter_valdano_service", resourceCulture);
            }
        }
        
        public static string label_request_service_agreements_infos {
            get {
                return ResourceManager.GetString("label_request_service_agreements_infos", resourceCulture);
            }
        }
        
        public static string label_salutation {
            get {
                return ResourceManager.GetString("label_salutation", resourceCulture);
            }
        }
        
        public static string label_select_all_visible {
            get {
                return ResourceManager.GetString("label_select_all_visible", resourceCulture);
            }
        }
        
        public static string label_service_contract_required {
            get {
                return ResourceManager.GetString("label_service_contract_required", resourceCulture);
            }
        }
        
        public static string label_services_terms_and_conditions {
            get {
                return ResourceManager.GetString("label_services_terms_and_conditions", resourceCulture);
            }
        }
        
        public static string label_shop_description {
            get {
                return ResourceManager.GetString("label_shop_description", resourceCulture);
            }
        }
        
        public static string label_show_machine_filter {
            get {
                return ResourceManager.GetString("label_show_machine_filter", resourceCulture);
            }
        }
        
        public static string label_software_installation_problem {
            get {
                return ResourceManager.GetString("label_software_installation_problem", resourceCulture);
            }
        }
        
        public static string label_software_license_topic {
            get {
                return ResourceManager.GetString("label_software_license_topic", resourceCulture);
            }
        }
        
        public static string label_software_module {
            get {
                return ResourceManager.GetString("label_software_module", resourceCulture);
            }
        }
        
        public static string label_software_problem_classification {
            get {
                return ResourceManager.GetString("label_software_problem_classification", resourceCulture);
            }
        }
        
        public static string label_software_type {
            get {
                return ResourceManager.GetString("label_software_type", resourceCulture);
            }
        }
        
        public static string label_subject_delete_account {
            get {
                return ResourceManager.GetString("label_subject_delete_account", resourceCulture);
            }
        }
        
        public static string label_subject_feedback_email {
            get {
                return ResourceManager.GetString("label_subject_feedback_email", resourceCulture);
            }
        }
        
        public static string label_subject_share_features {
            get {
                return ResourceManager.GetString("label_subject_share_features", resourceCulture);
            }
        }
        
        public static string label_technology_2dlasercutting {
            get {
                return ResourceManager.GetString("label_technology_2dlasercutting", resourceCulture);
            }
        }
        
        public static string label_technology_3dlasercutting {
            get {
                return ResourceManager.GetString("label_technology_3dlasercutting", resourceCulture);
            }
        }
        
        public static string label_technology_3dprinting {
            get {
                return ResourceManager.GetString("label_technology_3dprinting", resourceCulture);
            }
        }
        
        public static string label_technology_aquacut {
            get {
                return ResourceManager.GetString("label_technology_aquacut", resourceCulture);
            }
        }
        
        public static string label_technology_automation {
            get {
                return ResourceManager.GetString("label_technology_automation", resourceCulture);
            }
        }
        
        public static string label_technology_bending {
            get {
                return ResourceManager.GetString("label_technology_bending", resourceCulture);
            }
        }
        
        public static string label_technology_co2laser {
            get {
                return ResourceManager.GetString("label_technology_co2laser", resourceCulture);
            }
        }
        
        public static string label_technology_combined {
            get {
                return ResourceManager.GetString("label_technology_combined", resourceCulture);
            }
        }
        
        public static string label_technology_cooler {
            get {
                return ResourceManager.GetString("label_technology_cooler", resourceCulture);
            }
        }
        
        public static string label_technology_diodelaser {
            get {
                return ResourceManager.GetString("label_technology_diodelaser", resourceCulture);
            }
        }
        
        public static string label_technology_disklaser {
            get {
                return ResourceManager.GetString("label_technology_disklaser", resourceCulture);
            }
        }
        
        public static string label_technology_electronics {
            get {
                return ResourceManager.GetString("label_technology_electronics", resourceCulture);
            }
        }
        
        public static string label_technology_fiberlaser {
            get {
                return ResourceManager.GetString("label_technology_fiberlaser", resourceCulture);
            }
        }
        
        public static string label_technology_laser {
            get {
                return ResourceManager.GetString("label_technology_laser", resourceCulture);
            }
        }
        
        public static string label_technology_lasertubecutting {
            get {
                return ResourceManager.GetString("label_technology_lasertubecutting", resourceCulture);
            }
        }
        
        public static string label_technology_markinglaser {
            get {
                return ResourceManager.GetString("label_technology_markinglaser", resourceCulture);
            }
        }
        
        public static string label_technology_pulsedlaser {
            get {
                return ResourceManager.GetString("label_technology_pulsedlaser", resourceCulture);
            }
        }
        
        public static string label_technology_punching {
            get {
                return ResourceManager.GetString("label_technology_punching", resourceCulture);
            }
        }
        
        public static string label_technology_shear {
            get {
                return ResourceManager.GetString("label_technology_shear", resourceCulture);
            }
        }
        
        public static string label_technology_shortpulsed_laser {
            get {
                return ResourceManager.GetString("label_technology_shortpulsed_laser", resourceCulture);
            }
        }
        
        public static string label_technology_software {
            get {
                return ResourceManager.GetString("label_technology_software", resourceCulture);
            }
        }
        
        public static string label_technology_solidstatelaser {
            get {
                return ResourceManager.GetString("label_technology_solidstatelaser", resourceCulture);
            }
        }
        
        public static string label_technology_storagesystem {
            get {
                return ResourceManager.GetString("label_technology_storagesystem", resourceCulture);
            }
        }
        
        public static string label_technology_undefined {
            get {
                return ResourceManager.GetString("label_technology_undefined", resourceCulture);
            }
        }
        
        public static string label_technology_welding {
            get {
                return ResourceManager.GetString("label_technology_welding", resourceCulture);
            }
        }
        
        public static string label_tracking_link_button {
            get {
                return ResourceManager.GetString("label_tracking_link_button", resourceCulture);
            }
        }
        
        public static string label_uploaded_at {
            get {
                return ResourceManager.GetString("label_uploaded_at", resourceCulture);
            }
        }
        
        public static string label_uploaded_by {
            get {
                return ResourceManager.GetString("label_uploaded_by", resourceCulture);
            }
        }
        
        public static string picker_please_select {
            get {
                return ResourceManager.GetString("picker_please_select", resourceCulture);
            }
        }
        
        public static string placeholder_country {
            get {
                return ResourceManager.GetString("placeholder_country", resourceCulture);
            }
        }
        
        public static string placeholder_firstname {
            get {
                return ResourceManager.GetString("placeholder_firstname", resourceCulture);
            }
        }
        
        public static string placeholder_mail_address {
            get {
                return ResourceManager.GetString("placeholder_mail_address", resourceCulture);
            }
        }
        
        public static string placeholder_password {
            get {
                return ResourceManager.GetString("placeholder_password", resourceCulture);
            }
        }
        
        public static string placeholder_phone {
            get {
                return ResourceManager.GetString("placeholder_phone", resourceCulture);
            }
        }
        
        public static string placeholder_product_name {
            get {
                return ResourceManager.GetString("placeholder_product_name", resourceCulture);
            }
        }
        
        public static string placeholder_surname {
            get {
                return ResourceManager.GetString("placeholder_surname", resourceCulture);
            }
        }
        
        public static string placeholder_username {
            get {
                return ResourceManager.GetString("placeholder_username", resourceCulture);
            }
        }
        
        public static string placeholder_username_email {
            get {
                return ResourceManager.GetString("placeholder_username_email", resourceCulture);
            }
        }
        
        public static string service_error_msg_400 {
            get {
                return ResourceManager.GetString("service_error_msg_400", resourceCulture);
            }
        }
        
        public static string service_error_msg_401 {
            get {
                return ResourceManager.GetString("service_error_msg_401", resourceCulture);
            }
        }
        
        public static string service_error_msg_403 {
            get {
                return ResourceManager.GetString("service_error_msg_403", resourceCulture);
            }
        }
        
        public static string service_error_msg_404 {
            get {
                return ResourceManager.GetString("service_error_msg_404", resourceCulture);
            }
        }
        
        public static string service_error_msg_429 {
            get {
                return ResourceManager.GetString("service_error_msg_429", resourceCulture);
            }
        }
        
        public static string service_error_msg_500 {
            get {
                return ResourceManager.GetString("service_error_msg_500", resourceCulture);
            }
        }
        
        public static string service_error_msg_unknown {
            get {
                return ResourceManager.GetString("service_error_msg_unknown", resourceCulture);
            }
        }
        
        public static string text_call_product_report {
            get {
                return ResourceManager.GetString("text_call_product_report", resourceCulture);
            }
        }
        
        public static string title_amend_case {
            get {
                return ResourceManager.GetString("title_amend_case", resourceCulture);
            }
        }
        
        public static string title_call_product_report {
            get {
                return ResourceManager.GetString("title_call_product_report", resourceCulture);
            }
        }
        
        public static string title_connection_error {
            get {
                return ResourceManager.GetString("title_connection_error", resourceCulture);
            }
        }
        
        public static string title_current_disruptions {
            get {
                return ResourceManager.GetString("title_current_disruptions", resourceCulture);
            }
        }
        
        public static string title_existing_call_callback {
            get {
                return ResourceManager.GetString("title_existing_call_callback", resourceCulture);
            }
        }
        
        public static string title_max_two_open_cases {
            get {
                return ResourceManager.GetString("title_max_two_open_cases", resourceCulture);
            }
        }
        
        public static string title_new_logbook_entry {
            get {
                return ResourceManager.GetString("title_new_logbook_entry", resourceCulture);
            }
        }
        
        public static string title_new_service_call {
            get {
                return ResourceManager.GetString("title_new_service_call", resourceCulture);
            }
        }
        
        public static string title_product_catalog {
            get {
                return ResourceManager.GetString("title_product_catalog", resourceCulture);
            }
        }
        
        public static string title_product_report_feedback_page {
            get {
                return ResourceManager.GetString("title_product_report_feedback_page", resourceCulture);
            }
        }
        
        public static string title_product_report_overview_page {
            get {
                return ResourceManager.GetString("title_product_report_overview_page", resourceCulture);
            }
        }
        
        public static string title_request_assistance {
            get {
                return ResourceManager.GetString("title_request_assistance", resourceCulture);
            }
        }
        
        public static string title_solution_guide_overview_page {
            get {
                return ResourceManager.GetString("title_solution_guide_overview_page", resourceCulture);
            }
        }
        
        public static string toast_productreport_downloading {
            get {
                return ResourceManager.GetString("toast_productreport_downloading", resourceCulture);
            }
        }
        
        public static string toast_productreport_downloading_failed {
            get {
                return ResourceManager.GetString("toast_productreport_downloading_failed", resourceCulture);
            }
        }
        
        public static string toast_productreport_downloading_network_failed {
            get {
                return ResourceManager.GetString("toast_productreport_downloading_network_failed", resourceCulture);
            }
        }
        
        public static string toast_productreport_downloading_successful {
            get {
                return ResourceManager.GetString("toast_productreport_downloading_successful", resourceCulture);
            }
        }
        
        public static string toast_url_was_copied {
            get {
                return ResourceManager.GetString("toast_url_was_copied", resourceCulture);
            }
        }
        
        public static string txt_account {
            get {
                return ResourceManager.GetString("txt_account", resourceCulture);
            }
        }
        
        public static string txt_action_callback_request {
            get {
                return ResourceManager.GetString("txt_action_callback_request", resourceCulture);
            }
        }
        
        public static string txt_action_case_amended {
            get {
                return ResourceManager.GetString("txt_action_case_amended", resourceCulture);
            }
        }
        
        public static string txt_action_case_closed {
            get {
                return ResourceManager.GetString("txt_action_case_closed", resourceCulture);
            }
        }
        
        public static string txt_action_case_created {
            get {
                return ResourceManager.GetString("txt_action_case_created", resourceCulture);
            }
        }
        
        public static string txt_action_case_mission {
            get {
                return ResourceManager.GetString("txt_action_case_mission", resourceCulture);
            }
        }
        
        public static string txt_action_case_taken {
            get {
                return ResourceManager.GetString("txt_action_case_taken", resourceCulture);
            }
        }
        
        public static string txt_action_chat_attachment {
            get {
                return ResourceManager.GetString("txt_action_chat_attachment", resourceCulture);
            }
        }
        
        public static string txt_action_chat_message {
            get {
                return ResourceManager.GetString("txt_action_chat_message", resourceCulture);
            }
        }
        
        public static string txt_action_close_request {
            get {
                return ResourceManager.GetString("txt_action_close_request", resourceCulture);
            }
        }
        
        public static string txt_action_hmi_error {
            get {
                return ResourceManager.GetString("txt_action_hmi_error", resourceCulture);
            }
        }
        
        public static string txt_action_image_uploaded {
            get {
                return ResourceManager.GetString("txt_action_image_uploaded", resourceCulture);
            }
        }
        
        public static string txt_action_mail_sent {
            get {
                return ResourceManager.GetString("txt_action_mail_sent", resourceCulture);
            }
        }
        
        public static string txt_action_mission_feedback {
            get {
                return ResourceManager.GetString("txt_action_mission_feedback", resourceCulture);
            }
        }
        
        public static string txt_action_mission_order {
            get {
                return ResourceManager.GetString("txt_action_mission_order", resourceCulture);
            }
        }
        
        public static string txt_action_phone_out {
            get {
                return ResourceManager.GetString("txt_action_phone_out", resourceCulture);
            }
        }
        
        public static string txt_action_product_report_negative {
            get {
                return ResourceManager.GetString("txt_action_product_report_negative", resourceCulture);
            }
        }
        
        public static string txt_action_product_report_positive {
            get {
                return ResourceManager.GetString("txt_action_product_report_positive", resourceCulture);
            }
        }
        
        public static string txt_action_solution_guide {
            get {
                return ResourceManager.GetString("txt_action_solution_guide", resourceCulture);
            }
        }
        
        public static string txt_action_sparepart_order {
            get {
                return ResourceManager.GetString("txt_action_sparepart_order", resourceCulture);
            }
        }
        
        public static string txt_action_teleservice {
            get {
                return ResourceManager.GetString("txt_action_teleservice", resourceCulture);
            }
        }
        
        public static string txt_action_video_uploaded {
            get {
                return ResourceManager.GetString("txt_action_video_uploaded", resourceCulture);
            }
        }
        
        public static string txt_action_visual_assistance {
            get {
                return ResourceManager.GetString("txt_action_visual_assistance", resourceCulture);
            }
        }
        
        public static string txt_action_visual_assistance_requested {
            get {
                return ResourceManager.GetString("txt_action_visual_assistance_requested", resourceCulture);
            }
        }
        
        public static string txt_all_assignments {
            get {
                return ResourceManager.GetString("txt_all_assignments", resourceCulture);
            }
        }
        
        public static string txt_all_service_reports {
            get {
                return ResourceManager.GetString("txt_all_service_reports", resourceCulture);
            }
        }
        
        public static string txt_app_improvements {
            get {
                return ResourceManager.GetString("txt_app_improvements", resourceCulture);
            }
        }
        
        public static string txt_app_information {
            get {
                return ResourceManager.GetString("txt_app_information", resourceCulture);
            }
        }
        
        public static string txt_app_version {
            get {
                return ResourceManager.GetString("txt_app_version", resourceCulture);
            }
        }
        
        public static string txt_body_delete_account {
            get {
                return ResourceManager.GetString("txt_body_delete_account", resourceCulture);
            }
        }
        
        public static string txt_body_share_features {
            get {
                return ResourceManager.GetString("txt_body_share_features", resourceCulture);
            }
        }
        
        public static string txt_by {
            get {
                return ResourceManager.GetString("txt_by", resourceCulture);
            }
        }
        
        public static string txt_calendar {
            get {
                return ResourceManager.GetString("txt_calendar", resourceCulture);
            }
        }
        
        public static string txt_callback {
            get {
                return ResourceManager.GetString("txt_callback", resourceCulture);
            }
        }
        
        public static string txt_callback_message {
            get {
                return ResourceManager.GetString("txt_callback_message", resourceCulture);
            }
        }
        
        public static string txt_calls_overview {
            get {
                return ResourceManager.GetString("txt_calls_overview", resourceCulture);
            }
        }
        
        public static string txt_calls_overview_no_permission {
            get {
                return ResourceManager.GetString("txt_calls_overview_no_permission", resourceCulture);
            }
        }
        
        public static string txt_case_number {
            get {
                return ResourceManager.GetString("txt_case_number", resourceCulture);
            }
        }
        
        public static string txt_chat_attachments_description {
            get {
                return ResourceManager.GetString("txt_chat_attachments_description", resourceCulture);
            }
        }
        
        public static string txt_chat_attachments_title {
            get {
                return ResourceManager.GetString("txt_chat_attachments_title", resourceCulture);
            }
        }
        
        public static string txt_chat_title_reply {
            get {
                return ResourceManager.GetString("txt_chat_title_reply", resourceCulture);
            }
        }
        
        public static string txt_customer_response {
            get {
                return ResourceManager.GetString("txt_customer_response", resourceCulture);
            }
        }
        
        public static string txt_feedback {
            get {
                return ResourceManager.GetString("txt_feedback", resourceCulture);
            }
        }
        
        public static string txt_found_spare_part_material_numbers {
            get {
                return ResourceManager.GetString("txt_found_spare_part_material_numbers", resourceCulture);
            }
        }
        
        public static string txt_help {
            get {
                return ResourceManager.GetString("txt_help", resourceCulture);
            }
        }
        
        public static string txt_input_validation {
            get {
                return ResourceManager.GetString("txt_input_validation", resourceCulture);
            }
        }
        
        public static string txt_language {
            get {
                return ResourceManager.GetString("txt_language", resourceCulture);
            }
        }
        
        public static string txt_legal_information {
            get {
                return ResourceManager.GetString("txt_legal_information", resourceCulture);
            }
        }
        
        public static string txt_legal_notice {
            get {
                return ResourceManager.GetString("txt_legal_notice", resourceCulture);
            }
        }
        
        public static string txt_license_info {
            get {
                return ResourceManager.GetString("txt_license_info", resourceCulture);
            }
        }
        
        public static string txt_machine_filter_all {
            get {
                return ResourceManager.GetString("txt_machine_filter_all", resourceCulture);
            }
        }
        
        public static string txt_machine_selection {
            get {
                return ResourceManager.GetString("txt_machine_selection", resourceCulture);
            }
        }
        
        public static string txt_machines_overview {
            get {
                return ResourceManager.GetString("txt_machines_overview", resourceCulture);
            }
        }
        
        public static string txt_max_two_open_cases {
            get {
                return ResourceManager.GetString("txt_max_two_open_cases", resourceCulture);
            }
        }
        
        public static string txt_mission_state {
            get {
                return ResourceManager.GetString("txt_mission_state", resourceCulture);
            }
        }
        
        public static string txt_mission_state_completed {
            get {
                return ResourceManager.GetString("txt_mission_state_completed", resourceCulture);
            }
        }
        
        public static string txt_mission_state_planned {
            get {
                return ResourceManager.GetString("txt_mission_state_planned", resourceCulture);
            }
        }
        
        public static string txt_missions {
            get {
                return ResourceManager.GetString("txt_missions", resourceCulture);
            }
        }
        
        public static string txt_more_category_items {
            get {
                return ResourceManager.GetString("txt_more_category_items", resourceCulture);
            }
        }
        
        public static string txt_no_appointments_available {
            get {
                return ResourceManager.GetString("txt_no_appointments_available", resourceCulture);
            }
        }
        
        public static string txt_no_mission_date {
            get {
                return ResourceManager.GetString("txt_no_mission_date", resourceCulture);
            }
        }
        
        public static string txt_no_mission_technician {
            get {
                return ResourceManager.GetString("txt_no_mission_technician", resourceCulture);
            }
        }
        
        public static string txt_no_service_calls_available {
            get {
                return ResourceManager.GetString("txt_no_service_calls_available", resourceCulture);
            }
        }
        
        public static string txt_no_service_reports_available {
            get {
                return ResourceManager.GetString("txt_no_service_reports_available", resourceCulture);
            }
        }
        
        public static string txt_open_service_reports {
            get {
                return ResourceManager.GetString("txt_open_service_reports", resourceCulture);
            }
        }
        
        public static string txt_order {
            get {
                return ResourceManager.GetString("txt_order", resourceCulture);
            }
        }
        
        public static string txt_predictive_case {
            get {
                return ResourceManager.GetString("txt_predictive_case", resourceCulture);
            }
        }
        
        public static string txt_privacy_policy {
            get {
                return ResourceManager.GetString("txt_privacy_policy", resourceCulture);
            }
        }
        
        public static string txt_product_report_overview {
            get {
                return ResourceManager.GetString("txt_product_report_overview", resourceCulture);
            }
        }
        
        public static string txt_product_report_toolbar_item {
            get {
                return ResourceManager.GetString("txt_product_report_toolbar_item", resourceCulture);
            }
        }
        
        public static string txt_productreport_disclaimer {
            get {
                return ResourceManager.GetString("txt_productreport_disclaimer", resourceCulture);
            }
        }
        
        public static string txt_push_notification_case_closed {
            get {
                return ResourceManager.GetString("txt_push_notification_case_closed", resourceCulture);
            }
        }
        
        public static string txt_push_notification_case_imported {
            get {
                return ResourceManager.GetString("txt_push_notification_case_imported", resourceCulture);
            }
        }
        
        public static string txt_push_notification_case_in_progress {
            get {
                return ResourceManager.GetString("txt_push_notification_case_in_progress", resourceCulture);
            }
        }
        
        public static string txt_push_notification_case_predictive {
            get {
                return ResourceManager.GetString("txt_push_notification_case_predictive", resourceCulture);
            }
        }
        
        public static string txt_push_notification_case_waiting_for_customer {
            get {
                return ResourceManager.GetString("txt_push_notification_case_waiting_for_customer", resourceCulture);
            }
        }
        
        public static string txt_push_notification_cases_updated {
            get {
                return ResourceManager.GetString("txt_push_notification_cases_updated", resourceCulture);
            }
        }
        
        public static string txt_push_notification_new_message {
            get {
                return ResourceManager.GetString("txt_push_notification_new_message", resourceCulture);
            }
        }
        
        public static string txt_push_notification_solution_guide {
            get {
                return ResourceManager.GetString("txt_push_notification_solution_guide", resourceCulture);
            }
        }
        
        public static string txt_push_notification_sparepart_order_added {
            get {
                return ResourceManager.GetString("txt_push_notification_sparepart_order_added", resourceCulture);
            }
        }
        
        public static string txt_push_notification_technical_guide_linked {
            get {
                return ResourceManager.GetString("txt_push_notification_technical_guide_linked", resourceCulture);
            }
        }
        
        public static string txt_push_notification_visual_assistance {
            get {
                return ResourceManager.GetString("txt_push_notification_visual_assistance", resourceCulture);
            }
        }
        
        public static string txt_qr_code_scanner_bottom {
            get {
                return ResourceManager.GetString("txt_qr_code_scanner_bottom", resourceCulture);
            }
        }
        
        public static string txt_qr_code_scanner_flash {
            get {
                return ResourceManager.GetString("txt_qr_code_scanner_flash", resourceCulture);
            }
        }
        
        public static string txt_qr_code_scanner_title {
            get {
                return ResourceManager.GetString("txt_qr_code_scanner_title", resourceCulture);
            }
        }
        
        public static string txt_qr_code_scanner_top {
            get {
                return ResourceManager.GetString("txt_qr_code_scanner_top", resourceCulture);
            }
        }
        
        public static string txt_ref_case_number {
            get {
                return ResourceManager.GetString("txt_ref_case_number", resourceCulture);
            }
        }
        
        public static string txt_request_case_closing {
            get {
                return ResourceManager.GetString("txt_request_case_closing", resourceCulture);
            }
        }
        
        public static string txt_review_app {
            get {
                return ResourceManager.GetString("txt_review_app", resourceCulture);
            }
        }
        
        public static string txt_rp_assignments {
            get {
                return ResourceManager.GetString("txt_rp_assignments", resourceCulture);
            }
        }
        
        public static string txt_rp_assignments_document {
            get {
                return ResourceManager.GetString("txt_rp_assignments_document", resourceCulture);
            }
        }
        
        public static string txt_rw_assignments {
            get {
                return ResourceManager.GetString("txt_rw_assignments", resourceCulture);
            }
        }
        
        public static string txt_rw_assignments_document {
            get {
                return ResourceManager.GetString("txt_rw_assignments_document", resourceCulture);
            }
        }
        
        public static string txt_salutation_female {
            get {
                return ResourceManager.GetString("txt_salutation_female", resourceCulture);
            }
        }
        
        public static string txt_salutation_male {
            get {
                return ResourceManager.GetString("txt_salutation_male", resourceCulture);
            }
        }
        
        public static string txt_service_reports {
            get {
                return ResourceManager.GetString("txt_service_reports", resourceCulture);
            }
        }
        
        public static string txt_settings {
            get {
                return ResourceManager.GetString("txt_settings", resourceCulture);
            }
        }
        
        public static string txt_shop {
            get {
                return ResourceManager.GetString("txt_shop", resourceCulture);
            }
        }
        
        public static string txt_software_filter_all {
            get {
                return ResourceManager.GetString("txt_software_filter_all", resourceCulture);
            }
        }
        
        public static string txt_solution_guide_description {
            get {
                return ResourceManager.GetString("txt_solution_guide_description", resourceCulture);
            }
        }
        
        public static string txt_solution_guide_overview {
            get {
                return ResourceManager.GetString("txt_solution_guide_overview", resourceCulture);
            }
        }
        
        public static string txt_solution_guide_title {
            get {
                return ResourceManager.GetString("txt_solution_guide_title", resourceCulture);
            }
        }
        
        public static string txt_spare_part_offer {
            get {
                return ResourceManager.GetString("txt_spare_part_offer", resourceCulture);
            }
        }
        
        public static string txt_spare_part_order {
            get {
                return ResourceManager.GetString("txt_spare_part_order", resourceCulture);
            }
        }
        
        public static string txt_state_active {
            get {
                return ResourceManager.GetString("txt_state_active", resourceCulture);
            }
        }
        
        public static string txt_state_all {
            get {
                return ResourceManager.GetString("txt_state_all", resourceCulture);
            }
        }
        
        public static string txt_state_closed {
            get {
                return ResourceManager.GetString("txt_state_closed", resourceCulture);
            }
        }
        
        public static string txt_state_customer {
            get {
                return ResourceManager.GetString("txt_state_customer", resourceCulture);
            }
        }
        
        public static string txt_state_draft {
            get {
                return ResourceManager.GetString("txt_state_draft", resourceCulture);
            }
        }
        
        public static string txt_state_in_process {
            get {
                return ResourceManager.GetString("txt_state_in_process", resourceCulture);
            }
        }
        
        public static string txt_state_media_not_transmitted {
            get {
                return ResourceManager.GetString("txt_state_media_not_transmitted", resourceCulture);
            }
        }
        
        public static string txt_state_mediaupload_pending {
            get {
                return ResourceManager.GetString("txt_state_mediaupload_pending", resourceCulture);
            }
        }
        
        public static string txt_state_open {
            get {
                return ResourceManager.GetString("txt_state_open", resourceCulture);
            }
        }
        
        public static string txt_state_predictive {
            get {
                return ResourceManager.GetString("txt_state_predictive", resourceCulture);
            }
        }
        
        public static string txt_state_transmitting {
            get {
                return ResourceManager.GetString("txt_state_transmitting", resourceCulture);
            }
        }
        
        public static string txt_title_service_report {
            get {
                return ResourceManager.GetString("txt_title_service_report", resourceCulture);
            }
        }
        
        public static string txt_user_settings {
            get {
                return ResourceManager.GetString("txt_user_settings", resourceCulture);
            }
        }
        
        public static string txt_validation_description {
            get {
                return ResourceManager.GetString("txt_validation_description", resourceCulture);
            }
        }
        
        public static string txt_validation_description_length {
            get {
                return ResourceManager.GetString("txt_validation_description_length", resourceCulture);
            }
        }
        
        public static string txt_validation_email {
            get {
                return ResourceManager.GetString("txt_validation_email", resourceCulture);
            }
        }
        
        public static string txt_validation_error_number {
            get {
                return ResourceManager.GetString("txt_validation_error_number", resourceCulture);
            }
        }
        
        public static string txt_validation_event_type {
            get {
                return ResourceManager.GetString("txt_validation_event_type", resourceCulture);
            }
        }
        
        public static string txt_validation_phone_number {
            get {
                return ResourceManager.GetString("txt_validation_phone_number", resourceCulture);
            }
        }
        
        public static string txt_validation_title {
            get {
                return ResourceManager.GetString("txt_validation_title", resourceCulture);
            }
        }
        
        public static string txt_validation_title_length {
            get {
                return ResourceManager.GetString("txt_validation_title_length", resourceCulture);
            }
        }
        
        public static string txt_wa_assignments {
            get {
                return ResourceManager.GetString("txt_wa_assignments", resourceCulture);
            }
        }
        
        public static string txt_wa_assignments_document {
            get {
                return ResourceManager.GetString("txt_wa_assignments_document", resourceCulture);
            }
        }
    }
}
