/*
 * Models a service case that is exchanged as JSON and bound to the UI through property-change
 * notifications. Serialized properties carry the case data, while JsonIgnore members derive
 * display texts, the icon name and chat groupings from the state, the two media upload flags and
 * the action log. Setting State or either media flag raises change events for CallStateText and
 * IconName, because both getters read all three. GetEmptyRequiredFields lists missing inputs as
 * display labels and IsValid builds on it, while identity for Equals and GetHashCode rests on
 * CallId alone.
 */
using Newtonsoft.Json;
using ServiceApp.Core.Converters.Json;
using ServiceApp.Core.Infrastructure;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MvvmCross.ViewModels;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ServiceApp.Core.Models
{
    public class ServiceCall : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string as CallId; Newtonsoft.Json runs this
        /// constructor before populating, so a callId present in the JSON replaces it.
        /// </summary>
        public ServiceCall()
        {
            CallId = Guid.NewGuid().ToString();
        }

        [JsonProperty("callId")]
        public string CallId { get; set; }

        [JsonProperty("sisCaseId")]
        public string SisCaseId { get; set; }


        [JsonProperty("product")]
        public string AffectedProductId { get; set; }
        public Product AffectedProduct { get; set; }
        public Software Software { get; set; }

        [JsonProperty("callBackContact")]
        public CallBackContact CallBackContact { get; set; }

        [JsonProperty("reportingUser")]
        public string UserId { get; set; }

        [JsonProperty("reportingUserContact")]
        public CallBackContact ReportingUserContact { get; set; }

        public User User { get; set; }

        /// <summary>
        /// ErrorTypeId is a non-nullable int, so a null notificationType in the JSON is skipped and
        /// the value stays 0.
        /// </summary>
        [JsonProperty("notificationType", NullValueHandling = NullValueHandling.Ignore)]
        public int ErrorTypeId { get; set; }
        public ErrorType ErrorType { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        public IList<ErrorNumberEntry> ErrorNumbers { get; set; }

        [JsonIgnore]
        public int MediaCount { get; set; }

        private ServiceCallState state;

        [JsonProperty("callState")]
        [JsonConverter(typeof(CallStateEnumConverter))]
        public ServiceCallState State 
        { 
            get { return state; } 
            set {
                // SetProperty returns true only when the value really changed, so the dependent
                // notifications fire once per change and not on repeated assignments of the same
                // state.
                if (SetProperty(ref state, value))
                {
                    RaisePropertyChanged(nameof(CallStateText));
                    RaisePropertyChanged(nameof(IconName));
                }
            } 
        }

        [JsonProperty("applicationTopicOptions", NullValueHandling = NullValueHandling.Ignore)]
        public int[] ApplicationOptions { get; set; }

        [JsonProperty("purchaseOrderNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string PurchaseOrderNumber { get; set; }

        [JsonProperty("requestServiceAgreementInformation", NullValueHandling = NullValueHandling.Ignore)]
        public bool? RequestServiceAgreementInformation { get; set; }

        [JsonProperty("actionLogEntries")]
        public ObservableCollection<ActionLogEntry> ActionLogEntries { get; set; }  

        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("isPredictive")]
        public bool IsPredictive { get; set; }

        [JsonIgnore]
        public bool ShowServiceAgreementInfos { get; set; }

        [JsonIgnore]
        public string CallStateText
        {
            get
            {
                // Upload status wins over the case state for all states except closed and
                // CallInMyValdano, so a case with pending media reads as pending even while open.
                if (State != ServiceCallState.CallClosed && State != ServiceCallState.CallInMyValdano)
                {
                    // Pending is checked first, and HasFailedMediaUploads reads false while
                    // uploads are pending anyway, so the two upload texts never compete.
                    if (HasPendingMediaUploads)
                    {
                        return AppResources.txt_state_mediaupload_pending;
                    }

                    if (HasFailedMediaUploads)
                    {
                        return AppResources.txt_state_media_not_transmitted;
                    }
                }

                switch (State)
                {
                    case ServiceCallState.CallOpen:
                        return AppResources.txt_state_open;
                    case ServiceCallState.CallWaitingForCustomer:
                        return AppResources.txt_state_customer;
                    case ServiceCallState.CallClosed:
                        return AppResources.txt_state_closed;
                    case ServiceCallState.CallInProcess:
                        return AppResources.txt_state_in_process;
                    case ServiceCallState.CallTransmitting:
                        return AppResources.txt_state_transmitting;
                    case ServiceCallState.CallDraft:
                        return AppResources.txt_state_draft;
                    case ServiceCallState.CallInMyValdano:
                        // CallInMyValdano shows the same text as CallTransmitting.
                        return AppResources.txt_state_transmitting;
                    // A state not listed here yields an empty string instead of throwing.
                    default:
                        return string.Empty;
                }
            }
        }

        [JsonIgnore]
        public bool IsDraft => State == ServiceCallState.CallDraft;

        /// <summary>
        /// Drafts show no case number; otherwise the label and SisCaseId are joined by a space, so
        /// a null SisCaseId leaves only the label with a trailing space.
        /// </summary>
        [JsonIgnore]
        public string LabeledServiceCallId => IsDraft ? string.Empty : AppResources.txt_case_number + " " + SisCaseId;

        /// <summary>
        /// Either the numeric id or the loaded ErrorType object can mark the call as software, so
        /// it counts as one when only one of the two is set.
        /// </summary>
        [JsonIgnore]
        public bool IsSoftwareServiceCall => ErrorTypeId == Constants.ErrorType.Software || ErrorType?.Id == Constants.ErrorType.Software;

        [JsonIgnore]
        public bool HasPendingMediaUploads
        {
            get => hasPendingMediaUploads; 
            set {
                // Both dependent properties are raised because CallStateText and IconName check
                // the upload flags before they look at the state.
                if(SetProperty(ref hasPendingMediaUploads, value))
                {
                    RaisePropertyChanged(nameof(CallStateText));
                    RaisePropertyChanged(nameof(IconName));
                }
            }
        }

        private bool hasPendingMediaUploads = false;

        [JsonIgnore]
        public bool HasFailedMediaUploads
        {
            // Pending takes precedence: with pending true and failed true this reads false, and it
            // reads true again once pending is cleared while the stored failed flag is still set.
            get => hasPendingMediaUploads ? false : hasFailedMediaUploads;
            set
            {
                // The setter compares the raw field rather than the getter, so setting failed
                // while uploads are pending still stores the value and notifies.
                if(SetProperty(ref hasFailedMediaUploads, value))
                {
                    RaisePropertyChanged(nameof(CallStateText));
                    RaisePropertyChanged(nameof(IconName));
                }
            }
        }

        private bool hasFailedMediaUploads = false;

        [JsonIgnore]
        public string AffectedEquipmentText
        {
            get
            {
                // For software, a null module gives just the type, e.g. type X with no module
                // gives X, and a null Software gives null; for hardware, null parts concatenate as
                // empty strings, so a missing product gives " - ".
                if (IsSoftwareServiceCall)
                {
                    if (Software?.SoftwareModule == null)
                    {
                        return Software?.SoftwareType;
                    }
                    return Software.SoftwareType + " - "+ Software.SoftwareModule;
                }

                return AffectedProduct?.Title + " - " + AffectedProduct?.ProductNumber;
            }
        }

        [JsonIgnore]
        public string AffectedEquipmentMainText
        {
            get
            {
                if (IsSoftwareServiceCall)
                {
                    return Software?.SoftwareType;
                }

                return AffectedProduct?.Title;
            }
        }

        [JsonIgnore]
        public string AffectedEquipmentSubText
        {
            get
            {
                if (IsSoftwareServiceCall)
                {
                    // Unlike the hardware branch, a missing module becomes an empty string rather
                    // than null.
                    return Software?.SoftwareModule ?? string.Empty;
                }

                return AffectedProduct?.ProductNumber;
            }
        }

        [JsonIgnore]
        public string DateAndReporterText
        {
            get
            {
                var reporter = string.Empty;

                // Drafts carry no reporter, so the text ends in " - " with nothing after it.
                if(State != ServiceCallState.CallDraft)
                {
                    // A missing contact or a contact without a last name is shown as the fixed
                    // service reporter label; otherwise the contact's FullName is used.
                    reporter = ReportingUserContact?.LastName == null ? AppResources.label_reporter_valdano_service : ReportingUserContact.FullName;
                }

                // CreationDate is converted to local time and formatted with the current culture's
                // short date pattern.
                return CreationDate.ToLocalTime().ToString("d") + " - " + reporter;
            }
        }

        [JsonIgnore]
        public string IconName
        {
            get 
            {
                // Overlay priority for states other than closed and CallInMyValdano: media
                // upload, then a visual assistance session within the last hour, then any chat
                // entry, then predictive. Only after these does the state decide.
                if(State != ServiceCallState.CallClosed && State != ServiceCallState.CallInMyValdano)
                {
                    if(HasPendingMediaUploads || HasFailedMediaUploads)
                    {
                        return nameof(IconStateOverlay.CallPendingMediaUpload);
                    }

                    if (HasRecentVisualAssistanceSession)
                    {
                        return nameof(IconStateOverlay.VisualAssistance);
                    }

                    if(ActionLogEntries != null)
                    {
                        // A single chat message or chat attachment entry anywhere in the log is
                        // enough to select the chat icon.
                        if (ActionLogEntries.Any(a => a.Type == ActionLogEntryType.ChatMessage || a.Type == ActionLogEntryType.ChatAttachment))
                        {
                            return nameof(IconStateOverlay.CallChatMessage);
                        }
                    }

                    if (IsPredictive)
                    {
                        return nameof(IconStateOverlay.CallPredictive);
                    }
                }

                // Icons do not match state names one to one: CallOpen shows CallTransmitted, while
                // CallTransmitting, CallInMyValdano and any unlisted state show
                // CallTransmissionFailed.
                switch (State)
                {
                    case ServiceCallState.CallOpen:
                        return nameof(IconStateOverlay.CallTransmitted);
                    case ServiceCallState.CallClosed:
                        return nameof(IconStateOverlay.CallClosed);
                    case ServiceCallState.CallWaitingForCustomer:
                        return nameof(IconStateOverlay.CallWaitingForCustomer);
                    case ServiceCallState.CallInProcess:
                        return nameof(IconStateOverlay.CallInProcess);
                    case ServiceCallState.CallTransmitting:
                        return nameof(IconStateOverlay.CallTransmissionFailed);
                    case ServiceCallState.CallDraft:
                        return nameof(IconStateOverlay.CallDraft);
                    case ServiceCallState.CallInMyValdano:
                        return nameof(IconStateOverlay.CallTransmissionFailed);
                    default:
                        return nameof(IconStateOverlay.CallTransmissionFailed);
                }
            }
        }

        /// <summary>
        /// Chat entries sharing a MessageId become one Chat, and entries with a null MessageId each
        /// become their own Chat; e.g. ids A, A, null, null give three chats, in order of first
        /// appearance. The result is null when there is no action log.
        /// </summary>
        [JsonIgnore]
        public IList<Chat> ChatMessages => ActionLogEntries?.Where(a => a.Type == ActionLogEntryType.ChatMessage || a.Type == ActionLogEntryType.ChatAttachment).GroupBy(e => e.MessageId).SelectMany(g => g.Key != null ? new List<Chat> { new Chat(g.ToList()) } : g.Select(e => new Chat(new List<ActionLogEntry> { e }))).ToList();

        /// <summary>
        /// The result is null when the log is missing or holds no session-start entry; list order
        /// decides which entry counts as first, and AddActionLogEntry puts new entries at the
        /// front.
        /// </summary>
        [JsonIgnore]
        public ActionLogEntry VisualAssistanceActionLogEntry => ActionLogEntries?.FirstOrDefault(a => a.Type == ActionLogEntryType.OculavisSessionStarted); // get first to prevent returning another entry (technican's) that may be available

        [JsonIgnore]
        public bool HasRecentVisualAssistanceSession
        {
            get
            {
                var actionLogEntry = VisualAssistanceActionLogEntry;
                
                if(actionLogEntry == null)
                {
                    return false;
                }

                // The window is 60 minutes and inclusive, measured against UtcNow: an entry 45
                // minutes old counts, one 61 minutes old does not.
                return (DateTime.UtcNow - actionLogEntry.CreationDate).TotalMinutes <= 60; //only user's entries are saved for 1 hour
            }  
        }

        [JsonIgnore]
        public bool HasVisualAssistanceSessionRequested
        {
            get
            {
                // Applies the same one-hour rule as HasRecentVisualAssistanceSession to the first
                // VisualAssistanceRequested entry.
                var actionLogEntry = ActionLogEntries?.FirstOrDefault(a => a.Type == ActionLogEntryType.VisualAssistanceRequested);

                if (actionLogEntry == null)
                {
                    return false;
                }

                return (DateTime.UtcNow - actionLogEntry.CreationDate).TotalMinutes <= 60; //only user's entries are saved for 1 hour
            }
        }

        /// <summary>
        /// False when there is no action log.
        /// </summary>
        [JsonIgnore]
        public bool HasRecentSolutionGuides => ActionLogEntries?.Any(a => a.HasRecentSolutionGuide) ?? false;   

        public void AddActionLogEntry(ActionLogEntry actionLogEntry)
        {
            // Inserting at index 0 keeps the newest entry first; nothing happens when
            // ActionLogEntries is null.
            ActionLogEntries?.Insert(0, actionLogEntry);
        }

        public bool IsValid()
        {
            // Any() stops at the first missing field, because GetEmptyRequiredFields yields its
            // labels lazily.
            return User != null && !string.IsNullOrEmpty(CallId) && !GetEmptyRequiredFields().Any();
        }

        /// <summary>
        /// Yields labels in a fixed order: call reason, equipment, description, purchase order,
        /// then user fields. Nothing runs until the result is enumerated, so callers see the call
        /// as it is at enumeration time.
        /// </summary>
        public IEnumerable<string> GetEmptyRequiredFields()
        {
            if (ErrorType == null)
            {
                yield return AppResources.label_call_reason;
            }

            // Software calls need Software and then its classification, and only the first missing
            // one is reported, so a null Software never reports the classification.
            if (IsSoftwareServiceCall)
            {
                if (Software == null)
                {
                    yield return AppResources.label_software_module;
                }
                else if (Software.SoftwareProblemClassification == null)
                {
                    yield return AppResources.label_software_problem_classification;
                }
            }
            else if (AffectedProduct == null)
            {
                yield return AppResources.label_machine;
            }

            if (string.IsNullOrWhiteSpace(Description))
            {
                yield return AppResources.label_error_description;
            }

            // A purchase order is required only when agreement info is shown and a known product
            // has no contract; with no product, null does not equal false and the check is
            // skipped.
            if (ShowServiceAgreementInfos && AffectedProduct?.HasServiceContract == false && string.IsNullOrWhiteSpace(PurchaseOrderNumber))
            {
                yield return AppResources.label_purchase_order_number;
            }

            // These checks go further than User.IsValid, which ignores Salutation and Mail.
            if (User != null)
            {
                if (string.IsNullOrWhiteSpace(User.Salutation))
                {
                    yield return AppResources.label_salutation;
                }

                if (string.IsNullOrWhiteSpace(User.FirstName))
                {
                    yield return AppResources.placeholder_firstname;
                }
                if (string.IsNullOrWhiteSpace(User.Surname))
                {
                    yield return AppResources.placeholder_surname;
                }
                if (string.IsNullOrWhiteSpace(User.Phone))
                {
                    yield return AppResources.label_phone;
                }
                if (string.IsNullOrWhiteSpace(User.Mail))
                {
                    yield return AppResources.label_email;
                }
                // no validation needed for languages, they match by default
            }
        }

        /// <summary>
        /// Two calls are equal when their CallIds match, whatever their other fields hold;
        /// GetHashCode uses the same key so equal calls land together in sets and dictionaries.
        /// </summary>
        public override bool Equals(object obj)
        {
            var serviceCall = obj as ServiceCall;
            return serviceCall != null &&
                   CallId == serviceCall.CallId;
        }

        public override int GetHashCode() =>
            CallId.GetHashCode();
    }
}
