/*
 * Carries data between view models through MvvmCross navigation, with each class handed to a
 * target view model's Prepare. Most are set once through a constructor and expose get-only
 * properties. The ServiceReportsParameter subclasses each set one protected property, and
 * SparePartOrderDetailSelectionParameter is filled through public setters.
 */
using System;
using System.Collections.Generic;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.ViewModels.ViewModelParameters
{
    /// <summary>Opens the root tabs; CallIdToOpen names a call to open at once (from a push notification).</summary>
    public class CustomerInfoParameter
    {
        public CustomerInfoParameter(string parameters)
        {
            CallIdToOpen = parameters;
        }

        public string CallIdToOpen { get; }
    }

    public class CallDetailsParameter
    {
        /// <summary>
        /// TechnicalGuideFeedbackViewModel passes false for openTechnicalGuidesIfPossible when it
        /// returns to the call.
        /// </summary>
        public CallDetailsParameter(ServiceCall serviceCall, bool openTechnicalGuidesIfPossible)
        {
            ServiceCall = serviceCall;
            OpenTechnicalGuidesIfPossible = openTechnicalGuidesIfPossible;
        }

        public ServiceCall ServiceCall { get; }
        public bool OpenTechnicalGuidesIfPossible { get; }
    }

    public class AmendCallParameter
    {
        public AmendCallParameter(ServiceCall serviceCall)
        {
            ServiceCall = serviceCall;
        }

        public ServiceCall ServiceCall { get; }
    }

    /// <summary>Amends a call in reply to one of its chat messages.</summary>
    public class ReplyChatMessageParameter : AmendCallParameter
    {
        /// <summary>
        /// Chat is the message being replied to; the call itself goes to the base class's
        /// ServiceCall.
        /// </summary>
        public ReplyChatMessageParameter(ServiceCall serviceCall, Chat chat) : base(serviceCall)
        {
            Chat = chat;
        }

        public Chat Chat { get; }
    }

    /// <summary>Pattern recognition for a call being created, or for a machine.</summary>
    public class PatRecParameter
    {
        public PatRecParameter(ServiceCall serviceCall)
        {
            ServiceCall = serviceCall;
            // The equipment number prefers the affected product's ProductNumber and falls back to
            // AffectedProductId. A call with AffectedProduct null and AffectedProductId "4711"
            // yields "4711", and a null call yields null.
            EquipmentNumber = serviceCall?.AffectedProduct?.ProductNumber ?? serviceCall?.AffectedProductId;
        }

        /// <summary>
        /// In the machine form only the equipment number is known, and ServiceCall stays null.
        /// </summary>
        public PatRecParameter(string equipmentNumber)
        {
            EquipmentNumber = equipmentNumber;
        }

        public ServiceCall ServiceCall { get; }
        public string EquipmentNumber { get; }
    }

    /// <summary>The service reports of a machine or of a mission.</summary>
    public abstract class ServiceReportsParameter
    {
        /// <summary>
        /// Each subclass sets exactly one of these two properties; the other stays null.
        /// </summary>
        public string MachineNumber { get; protected set; }
        public string MissionNumber { get; protected set; }
    }

    public class ServiceReportsMachineParameter : ServiceReportsParameter
    {
        public ServiceReportsMachineParameter(string machineNumber)
        {
            MachineNumber = machineNumber;
        }
    }

    public class ServiceReportsMissionParameter : ServiceReportsParameter
    {
        public ServiceReportsMissionParameter(string missionNumber)
        {
            MissionNumber = missionNumber;
        }
    }

    /// <summary>A mission by its number; Mission is given when it is already loaded.</summary>
    public class MissionCallParameter
    {
        public MissionCallParameter(string missionNumber, Models.Mission mission = null)
        {
            MissionNumber = missionNumber;
            Mission = mission;
        }

        public string MissionNumber { get; }
        public Models.Mission Mission { get; }
    }

    /// <summary>OnClose runs when the privacy policy page is closed (may be null).</summary>
    public class PrivacyPolicyParameter
    {
        public PrivacyPolicyParameter(Action onClose)
        {
            OnClose = onClose;
        }

        public Action OnClose { get; }
    }

    public class LocalHtmlParameter
    {
        public LocalHtmlParameter(string title, string filePath)
        {
            Title = title;
            FilePath = filePath;
        }

        public string Title { get; }
        public string FilePath { get; }
    }

    /// <summary>TemplateName is the local HTML file's name without its language suffix.</summary>
    public class HelpParameter
    {
        public HelpParameter(string templateName)
        {
            TemplateName = templateName;
        }

        public string TemplateName { get; }
    }

    public class TechnicalGuideOverviewParameter
    {
        /// <summary>
        /// TechnicalGuideOverviewViewModel.Prepare reads both values into its ServiceCall and
        /// Guides.
        /// </summary>
        public TechnicalGuideOverviewParameter(ServiceCall serviceCall, IList<Models.TechnicalGuide> technicalGuides)
        {
            ServiceCall = serviceCall;
            TechnicalGuides = technicalGuides;
        }

        public ServiceCall ServiceCall { get; }
        public IList<Models.TechnicalGuide> TechnicalGuides { get; }
    }

    public class SolutionGuideOverviewParameter
    {
        /// <summary>
        /// SolutionGuideOverviewViewModel.Prepare reads only SolutionGuides.
        /// </summary>
        public SolutionGuideOverviewParameter(ServiceCall serviceCall, IList<ActionLogEntry> solutionGuides)
        {
            ServiceCall = serviceCall;
            SolutionGuides = solutionGuides;
        }

        public ServiceCall ServiceCall { get; }
        public IList<ActionLogEntry> SolutionGuides { get; }
    }

    /// <summary>
    /// SparePartOrderDetailsViewModel parses ActionLogEntry.RelatedSisId with int.Parse as the
    /// order id and shows the two equipment texts unchanged. With no constructor, all three
    /// properties start null until an object initializer sets them.
    /// </summary>
    public class SparePartOrderDetailSelectionParameter
    {
        public ActionLogEntry ActionLogEntry { get; set; }
        public string EquipmentMainText { get; set; }
        public string EquipmentSubText { get; set; }
    }
}
