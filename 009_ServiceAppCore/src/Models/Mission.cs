using System;
using Newtonsoft.Json;
using ServiceApp.Core.Resources;

namespace ServiceApp.Core.Models
{
    /// <summary>A technician's assignment (mission) for a call: when, who, and its state.</summary>
    public class Mission
    {
        public string SisMissionId { get; set; }

        /// <summary>The assignment type code (RW, WA, RP).</summary>
        public string Type { get; set; }

        public string Description { get; set; }
        public string ServiceCallId { get; set; }

        /// <summary>"Completed" or "Planned".</summary>
        public string State { get; set; }

        public bool IsFeedbackDesired { get; set; }
        public Technician Technician { get; set; }
        public MissionScheduling Scheduling { get; set; }
        public MissionContact Contact { get; set; }

        /// <summary>The same texts as an appointment's type.</summary>
        [JsonIgnore]
        public string TypeText => new Appointment { Type = Type }.TypeText;

        [JsonIgnore]
        public string LabeledServiceCallId => string.IsNullOrEmpty(ServiceCallId) ? null : $"{AppResources.txt_case_number}: {ServiceCallId}";

        [JsonIgnore]
        public string StateText => State == "Completed" ? AppResources.txt_mission_state_completed : AppResources.txt_mission_state_planned;
    }

    public class MissionScheduling
    {
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }

        [JsonIgnore]
        public string StartText => Start?.ToLocalTime().ToString("g") ?? AppResources.txt_no_mission_date;
    }

    /// <summary>The customer's contact person for a mission.</summary>
    public class MissionContact
    {
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string MailAddress { get; set; }
    }
}
