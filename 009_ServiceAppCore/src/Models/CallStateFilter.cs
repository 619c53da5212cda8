/*
 * Defines the call list filters, each a pair of a CallStateFilterEnum key and a predicate on
 * ServiceCall. Every property builds a new pair on each read, while OrderedFilterItems captures
 * one set of them once, in display order. The masked filters call HasFlag on a combined mask, so a
 * call passes when every bit of its State lies inside that mask.
 */
using ServiceApp.Core.Models.Enums;
using System;
using System.Collections.Generic;

namespace ServiceApp.Core.Models
{
    public static class CallStateFilter
    {
        /// <summary>
        /// Selects by the IsPredictive flag alone, whatever the call's State.
        /// </summary>
        public static KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>> Predictive => new KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>>(
            CallStateFilterEnum.Predictive,
            call => call.IsPredictive);

        /// <summary>
        /// The mask holds six states; a call matches when its State is one of them or a combination
        /// of them.
        /// </summary>
        public static KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>> All => 
            new KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>>( 
                CallStateFilterEnum.All, 
                call => (ServiceCallState.CallOpen | ServiceCallState.CallWaitingForCustomer | ServiceCallState.CallClosed | ServiceCallState.CallInProcess | ServiceCallState.CallTransmitting | ServiceCallState.CallDraft).HasFlag(call.State));
        /// <summary>
        /// Same mask as All without CallClosed, so closed calls are the only ones dropped.
        /// </summary>
        public static KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>> Active =>
            new KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>>(
                CallStateFilterEnum.Active,
                call => (ServiceCallState.CallOpen | ServiceCallState.CallWaitingForCustomer | ServiceCallState.CallInProcess | ServiceCallState.CallTransmitting | ServiceCallState.CallDraft).HasFlag(call.State));
        /// <summary>
        /// The filters from here down to InProcess compare State for equality, so a value with
        /// several flags set does not match them.
        /// </summary>
        public static KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>> Open => 
            new KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>>( 
                CallStateFilterEnum.Open, 
                call => call.State == ServiceCallState.CallOpen);
        public static KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>> WaitingForCustomer => 
            new KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>>( 
                CallStateFilterEnum.WaitingForCustomer, 
                call => call.State == ServiceCallState.CallWaitingForCustomer);
        public static KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>> Closed => 
            new KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>>(
                CallStateFilterEnum.CallClosed,
                call => call.State == ServiceCallState.CallClosed);
        public static KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>> InProcess => 
            new KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>>( 
                CallStateFilterEnum.InProcess, 
                call => call.State == ServiceCallState.CallInProcess);
        /// <summary>
        /// Calls in the InMyValdano state are counted as transmitting too.
        /// </summary>
        public static KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>> Transmitting => 
            new KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>>( 
                CallStateFilterEnum.Transmitting, 
                call => (ServiceCallState.CallTransmitting | ServiceCallState.CallInMyValdano).HasFlag(call.State));

        /// <summary>
        /// Order of this array is the order shown to the user; it is built once at type
        /// initialization from the properties above.
        /// </summary>
        public static KeyValuePair<CallStateFilterEnum, Func<ServiceCall, bool>>[] OrderedFilterItems = {
            All, Active, Open, Transmitting, InProcess, WaitingForCustomer, Closed, Predictive
        };
    }
}
