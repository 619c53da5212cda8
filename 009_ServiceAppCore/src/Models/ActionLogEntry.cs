/*
 * Holds one entry of a case's action log as it comes from JSON and derives display values from it
 * for the UI. The entry kind in Type drives nearly every computed member: which icon, heading and
 * navigation arrow to show, whether Description is shown and whether the author's name gets a
 * suffix. For chat attachments the icon comes from the file extension in Description, which ties
 * IconName to ExtensionIconName. All derived members are JsonIgnore'd and computed on each read,
 * so none of them travel over the wire or hold state.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using System;
using System.Linq;

namespace ServiceApp.Core.Models
{
    public class ActionLogEntry
    {
        public int Id { get; set; }

        /// <summary>
        /// StringEnumConverter reads and writes Type as the enum member name rather than its
        /// number, so renaming an ActionLogEntryType member changes the JSON contract.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ActionLogEntryType Type { get; set; }

        public string Description { get; set; }

        public string RelatedSisId { get; set; }

        public DateTime CreationDate { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string MessageId { get; set; }

        /// <summary>
        /// True only for the five kinds listed below; IconNameNavigation reads this, so adding a
        /// kind here also gives it the "ArrowRight" arrow.
        /// </summary>
        [JsonIgnore]
        public bool HasDetails
        {
            get
            {
                switch(Type)
                {
                    case ActionLogEntryType.ImageUploaded:
                    case ActionLogEntryType.ChatAttachment:
                    case ActionLogEntryType.ChatAttachmentHandled:
                    case ActionLogEntryType.Mission:
                    case ActionLogEntryType.SparePartOrder:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Resolves an icon resource name per entry kind; kinds not listed fall to null, so callers
        /// must handle a missing icon.
        /// </summary>
        [JsonIgnore]
        public string IconName
        {
            get
            {
                switch (Type)
                {
                    case ActionLogEntryType.CaseCreated:
                        return "CallTransmitted";
                    case ActionLogEntryType.CaseAmended:
                        return "CallAmended";
                    case ActionLogEntryType.CaseTaken:
                        return "CallTaken";
                    case ActionLogEntryType.CallbackRequest:
                        return "RequestCallback";
                    case ActionLogEntryType.PhoneOut:
                        return "Phone";
                    case ActionLogEntryType.MailSent:
                        return "Email";
                    case ActionLogEntryType.CloseRequest:
                        return "CallCloseRequest";
                    case ActionLogEntryType.CaseClosed:
                        return "CallClosed";
                    case ActionLogEntryType.HmiError:
                        return "HmiError";
                    case ActionLogEntryType.TeleService:
                        return "TeleService";
                    case ActionLogEntryType.PrFeedbackPositive:
                        return "Technical_Guide_positive";
                    case ActionLogEntryType.PrFeedbackNegative:
                        return "Technical_Guide_negative";
                    case ActionLogEntryType.ChatMessage:
                    case ActionLogEntryType.ChatMessageHandled:
                        return "ChatMessage";
                    case ActionLogEntryType.ImageUploaded:
                        return "ImageUploaded";
                    case ActionLogEntryType.VideoUploaded:
                        return "VideoUploaded";
                    case ActionLogEntryType.OculavisSessionStarted:
                        return "VisualAssistance";
                    case ActionLogEntryType.VisualAssistanceRequested:
                        return "VisualAssistanceCallBack";
                    case ActionLogEntryType.ChatAttachment:
                    case ActionLogEntryType.ChatAttachmentHandled:
                        // Attachments show an icon chosen by file type, taken from Description as
                        // the file name (see ExtensionIconName).
                        return ExtensionIconName;
                    case ActionLogEntryType.Mission:
                        return "Calendar";
                    case ActionLogEntryType.SparePartOrder:
                        return "SparePartsOrder";
                    case ActionLogEntryType.MissionFeedbackNegative:
                        return "MissionFeedbackNegative";
                    case ActionLogEntryType.MissionFeedbackPositive:
                        return "MissionFeedbackPositive";
                    case ActionLogEntryType.ServiceAppDecisionTreeUrl:
                        return "SolutionGuide";
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Picks an icon from the text after the last dot in Description. Split always yields at
        /// least one part, so "report.PDF" gives "pdf" and "Pdf", while "photo" with no dot gives
        /// "photo" and falls to the default. A null Description makes ext null, which also reaches
        /// the default.
        /// </summary>
        [JsonIgnore]
        public string ExtensionIconName
        {
            get
            {
                var ext = Description?.Split(".").LastOrDefault()?.ToLower();
                switch (ext)
                {
                    case "png":
                    case "jpg":
                    case "jpeg":
                    case "gif":
                        return "ImageUploaded";
                    case "pdf":
                        return "Pdf";
                    case "html":
                        return "Html";
                    default:
                        // Unknown extensions, names without a dot and a null Description all show
                        // the chat message icon.
                        return "ChatMessage";
                }
            }
        }

        /// <summary>
        /// Shows "ArrowRight" only when HasDetails is true, otherwise null.
        /// </summary>
        [JsonIgnore]
        public string IconNameNavigation
        {
            get
            {
                if (!HasDetails)
                {
                    return null;
                }

                return "ArrowRight";
            }
        }

        /// <summary>
        /// Maps each kind to its localized title from AppResources, so the text follows the current
        /// UI language; unlisted kinds yield null.
        /// </summary>
        [JsonIgnore]
        public string Heading
        {
            get
            {
                switch (Type)
                {
                    case ActionLogEntryType.CaseCreated:
                        return AppResources.txt_action_case_created;
                    case ActionLogEntryType.CaseAmended:
                        return AppResources.txt_action_case_amended;
                    case ActionLogEntryType.CaseTaken:
                        return AppResources.txt_action_case_taken;
                    case ActionLogEntryType.CallbackRequest:
                        return AppResources.txt_action_callback_request;
                    case ActionLogEntryType.PhoneOut:
                        return AppResources.txt_action_phone_out;
                    case ActionLogEntryType.MailSent:
                        return AppResources.txt_action_mail_sent;
                    case ActionLogEntryType.CloseRequest:
                        return AppResources.txt_action_close_request;
                    case ActionLogEntryType.CaseClosed:
                        return AppResources.txt_action_case_closed;
                    case ActionLogEntryType.HmiError:
                        return AppResources.txt_action_hmi_error;
                    case ActionLogEntryType.TeleService:
                        return AppResources.txt_action_teleservice;
                    case ActionLogEntryType.PrFeedbackPositive:
                        return AppResources.txt_action_product_report_positive;
                    case ActionLogEntryType.PrFeedbackNegative:
                        return AppResources.txt_action_product_report_negative;
                    case ActionLogEntryType.ChatMessage:
                    case ActionLogEntryType.ChatMessageHandled:
                        return AppResources.txt_action_chat_message;
                    case ActionLogEntryType.ImageUploaded:
                        return AppResources.txt_action_image_uploaded;
                    case ActionLogEntryType.VideoUploaded:
                        return AppResources.txt_action_video_uploaded;
                    case ActionLogEntryType.VisualAssistanceRequested:
                        return AppResources.txt_action_visual_assistance_requested;
                    case ActionLogEntryType.OculavisSessionStarted:
                        return AppResources.txt_action_visual_assistance;
                    case ActionLogEntryType.ChatAttachment:
                    case ActionLogEntryType.ChatAttachmentHandled:
                        return AppResources.txt_action_chat_attachment;
                    case ActionLogEntryType.Mission:
                        return AppResources.txt_action_case_mission;
                    case ActionLogEntryType.SparePartOrder:
                        return AppResources.txt_action_sparepart_order;
                    case ActionLogEntryType.MissionFeedbackPositive:
                    case ActionLogEntryType.MissionFeedbackNegative:
                        return AppResources.txt_action_mission_feedback;
                    case ActionLogEntryType.ServiceAppDecisionTreeUrl:
                        return AppResources.txt_action_solution_guide;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Hides the raw Description for the two kinds below by returning null; every other kind
        /// passes Description through unchanged.
        /// </summary>
        [JsonIgnore]
        public string EnhancedDescription
        {
            get
            {
                switch (Type)
                {
                    case ActionLogEntryType.OculavisSessionStarted:
                    case ActionLogEntryType.ServiceAppDecisionTreeUrl:
                        return null;
                    default:
                        return Description;
                }
            }
        }

        /// <summary>
        /// For the kinds listed here the last name gets a " [VALDANO]" suffix, e.g. "Miller"
        /// becomes "Miller [VALDANO]"; all other kinds show LastName alone.
        /// </summary>
        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                switch (Type)
                {
                    case ActionLogEntryType.CaseTaken:
                    case ActionLogEntryType.PhoneOut:
                    case ActionLogEntryType.CaseClosed:
                    case ActionLogEntryType.MailSent:
                    case ActionLogEntryType.ChatMessage:
                    case ActionLogEntryType.ChatMessageHandled:
                    case ActionLogEntryType.OculavisSessionStarted:
                    case ActionLogEntryType.ChatAttachment:
                    case ActionLogEntryType.ChatAttachmentHandled:
                    case ActionLogEntryType.ServiceAppDecisionTreeUrl:
                        return $"{LastName} [VALDANO]";
                    default:
                        return LastName;
                }
            }
        }

        /// <summary>
        /// Short date format of the current culture; ToLocalTime treats a value of unspecified kind
        /// as UTC before converting it.
        /// </summary>
        [JsonIgnore]
        public string DateAndLastNameText => $"{CreationDate.ToLocalTime():d} - {LastName}";

        /// <summary>
        /// True only for solution guide entries whose age, less two hours, is under 14 whole days.
        /// </summary>
        [JsonIgnore]
        public bool HasRecentSolutionGuide
        {
            get
            {
                if (Type != ActionLogEntryType.ServiceAppDecisionTreeUrl)
                {
                    return false;
                }

                // Subtracting two extra hours shifts the cut-off: diff.Days < 14 holds while the
                // entry is younger than 14 days and 2 hours. An entry 10 days old gives diff of 9
                // days 22 hours, Days 9, so true; one 15 days old gives 14 days 22 hours, Days 14,
                // so false.
                var diff = DateTime.UtcNow - CreationDate - TimeSpan.FromHours(2);
                // Days truncates toward zero, and a CreationDate in the future makes diff
                // negative, which also counts as recent.
                return diff.Days < 14;
            }
        }
    }
}
