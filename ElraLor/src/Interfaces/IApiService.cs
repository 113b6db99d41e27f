using System;
using System.Collections.Generic;
using ElraLor.Model;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace ElraLor.Interfaces
{
    /// <summary>
    /// Calls to the backend API. Each method is one request; failures are reported by the
    /// implementation, not by these signatures.
    /// </summary>
    public interface IAPIService
    {
        /// <summary>
        /// Sends the signed-in user's details from the sign-in result to the backend.
        /// </summary>
        Task<LogonResult> SyncUserDetails(AuthenticationResult ar);

        Task<List<DirectSite>> GetSites();

        /// <summary>
        /// Checks an appliance id and security code against a site before it is added.
        /// </summary>
        Task<VerifyOrAddDirectApplianceResult> VerifyApplianceIdAndCode(string applianceId, string securityCode, Guid siteId);

        Task<VerifyOrAddDirectApplianceResult> AddAppliance(AddApplianceRequest addApplianceRequest);

        Task<List<DirectZone>> GetZonesForSite(Guid siteId);

        Task<User> GetUserDetails(AuthenticationResult ar);

        Task<List<Timezone>> GetTimezones();

        Task<bool> RemoveUserFromSite(DirectSiteUser user);

        /// <summary>
        /// The returned int carries a result code for the invitation.
        /// </summary>
        Task<int> InviteUserToSite(DirectSiteInvitation invite);

        /// <summary>
        /// The returned int carries a result code for the invite response.
        /// </summary>
        Task<int> RespondToSiteInvite(DirectSiteInvitationResponse invResponse);

        Task<List<DirectSiteUser>> GetAllUsersForSites();

        Task<List<Notification>> GetNotifications();

        Task MarkNotificationRead(string notificationId);

        Task DeleteNotification(string notificationId);

        Task DeleteMultipleNotifications(List<string> notificationsIds);

        Task<int> GetUnreadNotificationCount();

        /// <summary>
        /// Exchanges the push handle for a registration id, reusing the one given when it is set.
        /// </summary>
        Task<string> RegisterForNotificationsAndGetRegistrationId(string registrationId, string pnsHandle);

        Task UnregisterFromNotificationsByRegistrationId(string pnsHandle);

        Task<DirectZone> CreateZone(AddZoneRequest zoneToAdd);

        Task<DirectSite> CreateSite(AddSiteRequest siteToAdd);

        Task UpdateSite(DirectSite site);

        /// <summary>
        /// The returned int carries a result code for the transfer.
        /// </summary>
        Task<int> TransferOwnership(TransferOwnershipRequest transferRequest);

        Task DeleteSite(DirectSite site);

        /// <summary>
        /// Changes the comfort set-point for every appliance in the zone; the response describes
        /// the command result.
        /// </summary>
        Task<DirectApplianceCommandResponse> UpdateZoneComfortTemperature(UpdateZoneTempRequest zoneTempRequest);

        /// <summary>
        /// Changes the eco set-point for every appliance in the zone; the response describes the
        /// command result.
        /// </summary>
        Task<DirectApplianceCommandResponse> UpdateZoneEcoTemperature(UpdateZoneTempRequest zoneTempRequest);

        /// <summary>
        /// Changes the child lock for every appliance in the zone.
        /// </summary>
        Task<DirectApplianceCommandResponse> UpdateZoneLock(UpdateZoneLockRequest zoneLockRequest);

        Task<DirectZone> GetZone(Guid siteId, Guid zoneId);

        Task<List<DirectSchedule>> GetAllSchedulesForSites();

        Task<DirectSchedule> CreateSchedule(AddScheduleRequest addScheduleRequest);

        Task DeleteSchedule(DirectSchedule directSchedule);

        /// <summary>
        /// Replaces a schedule's periods with the ones in the request.
        /// </summary>
        Task UpdateSchedulePeriods(UpdateSchedulePeriodsRequest updateRequest);

        /// <summary>
        /// Assigns a schedule to the zones named in the request.
        /// </summary>
        Task UpdateScheduleForZones(UpdateScheduleForZonesRequest updateRequest);

        /// <summary>
        /// Moves the appliances in the request to another zone.
        /// </summary>
        Task UpdateZoneForAppliances(UpdateZoneForAppliancesRequest updateRequest);

        /// <summary>
        /// Applies one override to a whole site.
        /// </summary>
        Task<DirectApplianceCommandResponse> ApplySiteOverride(SiteOverrideRequest siteOverrideRequest);

        /// <summary>
        /// Applies one override to a single zone.
        /// </summary>
        Task<DirectApplianceCommandResponse> ApplyZoneOverride(ZoneOverrideRequest zoneOverrideRequest);

        /// <summary>
        /// Rename appliance with new name.
        /// </summary>
        /// <param name="appliance"></param>
        /// <returns></returns>
        Task RenameAppliance(DirectApplianceParameter appliance);

        /// <summary>
        /// Removes appliance from appliances container.
        /// </summary>
        /// <param name="appliance"></param>
        /// <returns></returns>
        Task DeleteAppliance(DirectApplianceParameter appliance);

        /// <summary>
        /// Deletes zone from zones container.
        /// </summary>
        /// <param name="zone"></param>
        /// <returns></returns>
        Task DeleteZone(DirectZone zone);

        /// <summary>
        /// Saves changed zone details such as its name.
        /// </summary>
        Task UpdateZone(DirectZone zone);

        /// <summary>
        /// Updates existing zone schedules. If some schedule has been changed, set it as current schedule for all zones using that schedule.
        /// </summary>
        /// <param name="updateRequest"></param>
        /// <returns></returns>
        Task OverwriteSchedules(OverwriteSchedulesRequest updateRequest);

        // Bug 375
        /// <summary>
        /// Deletes the whole account - all mobile app data associated with that user, including their record in the ApiUser table.
        /// </summary>
        /// <returns></returns>
        Task<int> DeleteAccount();

        /// <summary>
        /// Records that the user accepted the terms and conditions.
        /// </summary>
        Task AcceptTermsAndConditions();

        /// <summary>
        /// Creates the backend record for this mobile user, or updates it if it already exists.
        /// </summary>
        Task AddOrUpdateMobileAppUserRecord();
    }
}
