/*
 * Holds the relative request paths the app sends to its web service. Each path starts with a slash
 * and has no host, so callers must join it to a base address such as ApiBaseUrl in
 * ApplicationSettings. The controller a request reaches is fixed by the path prefix, not by the
 * grouping comment above it. One path is a composite format string whose query value is filled in
 * before the request is sent.
 */
namespace ElraLor.Common.Constants
{
    /// <summary>
    /// Constants for API Endpoints on web
    /// </summary>
    public class ApiReference
    {
        // DirectSite API
        public const string ApiGetUserSites =  "/api/DirectSite/GetUserSites";
        /// <summary>
        /// All members are const, so their text is copied into every assembly that uses them; any
        /// assembly that references a changed path must be rebuilt to pick it up.
        /// </summary>
        public const string ApiGetConnectionStateOfSiteAppliances =  "/api/DirectSite/GetConnectionStateOfSiteAppliances";
        public const string ApiGetAllSchedulesForSites = "/api/DirectSite/GetAllSchedulesForSites";
        public const string ApiCreateSite = "/api/DirectSite/CreateNewSite";
        /// <summary>
        /// The {0} slot takes the site id through string.Format, so an id of 42 gives
        /// "/api/DirectZones/GetZonesAndAppliancesForSiteId?SiteId=42". string.Format does no URL
        /// escaping, so a value that needs escaping must be escaped before it is inserted.
        /// </summary>
        public const string ApiGetZonesAndAppliancesForSiteId = "/api/DirectZones/GetZonesAndAppliancesForSiteId?SiteId={0}";
        public const string ApiUsersRegisterNewUser = "/api/Identity/RegisterNewUserReturnHubsAndSites";
        public const string ApiFetchTimezoneDetails = "/api/Hubs/FetchTimezoneDetails";

        /// <summary>
        /// This one, like ApiUsersRegisterNewUser, ApiDeleteUser, ApiAcceptTermsAndConditions and
        /// ApiAddOrUpdateMobileAppUserRecord, goes to the Identity controller.
        /// </summary>
        public const string ApiUsersGetUserContext = "/api/Identity/GetUserContext";
        public const string ApiUpdateSite = "/api/DirectSite/UpdateSite";
        public const string ApiTranferOwnership = "/api/DirectSite/TransferOwnership";
        public const string ApiDeleteSite = "/api/DirectSite/DeleteSite";
        /// <summary>
        /// The notification calls are separate endpoints: one deletes a single item, one deletes a
        /// chosen set, and one clears all in-app notifications.
        /// </summary>
        public const string ApiGetNotifications = "/api/Notification/GetNotifications";
        public const string ApiGetUnreadNotificationCount = "/api/Notification/GetUnreadInAppNotificationCount";
        public const string ApiMarkNotificationAsRead = "/api/Notification/MarkNotificationAsRead";
        public const string ApiDeleteSingleNotification = "/api/Notification/DeleteInAppNotification";
        public const string ApiDeleteNotifications = "/api/Notification/DeleteInAppNotifications";
        public const string ApiDeleteAllNotifications = "/api/Notification/ClearInAppNotifications";
        public const string ApiAcceptOrRejectSiteInvitation = "/api/DirectSite/AcceptRejectInvitationToSite";
        /// <summary>
        /// This path and the one below form a pair. The register call returns a registration id,
        /// and the unregister call takes that id back.
        /// </summary>
        public const string ApiUnregisterFromNotificationsByRegistrationId = "/api/Notification/UnregisterFromNotificationsByRegistrationId";
        public const string ApiRegisterForNotificationsAndGetRegistrationId = "/api/Notification/RegisterForNotificationsAndGetRegistrationId";
        public const string ApiInviteUserToSite = "/api/DirectSite/InviteUserToSite";
        public const string ApiRemoveUserFromSite = "/api/DirectSite/RemoveUserFromSite";
        public const string ApiGetAllUsersForSites = "/api/DirectSite/GetAllUsersForSites";
        public const string ApiCreateZone = "/api/DirectZones/CreateNewZone";

        public const string ApiGetZone = "/api/DirectZones/GetZone";
        /// <summary>
        /// The zone delete request goes through the DirectSite controller, while the other zone
        /// calls here use DirectZones. Keep the prefix as it is when editing.
        /// </summary>
        public const string ApiDeleteZone = "/api/DirectSite/DeleteZone";
        public const string ApiUpdateZone = "/api/DirectZones/UpdateZone";
        public const string ApiVerifyApplianceIdAndCode = "/api/DirectAppliance/VerifyApplianceIdAndCode";
        public const string ApiAddAppliance = "/api/DirectAppliance/AddAppliance";

        // DirectZones API
        public const string ApiApplySiteOverride = "/api/DirectSite/UpdateSiteMode";
        public const string ApiApplyZoneOverride = "/api/DirectZones/UpdateZoneMode";
        public const string ApiUpdateZoneEcoTemperature = "/api/DirectZones/UpdateZoneEcoTemperature";
        public const string ApiUpdateZoneComfortTemperature = "/api/DirectZones/UpdateZoneComfortTemperature";
        public const string ApiUpdateZoneLock = "/api/DirectZones/UpdateZoneLock";

        // DirectSchedule(s) APIs
        public const string ApiCreateSchedule = "/api/DirectSchedule/CreateSchedule";
        public const string ApiDeleteSchedule = "/api/DirectSchedule/DeleteSchedule";
        public const string ApiUpdateSchedulePeriods = "/api/DirectSchedule/UpdateSchedulePeriods";
        /// <summary>
        /// These two paths sit under the schedule comment but target the DirectZones controller.
        /// One assigns schedules to zones and the other assigns appliances to a zone.
        /// </summary>
        public const string ApiUpdateScheduleForZones = "/api/DirectZones/UpdateScheduleForZones";
        public const string ApiUpdateZoneForAppliances = "/api/DirectZones/UpdateZoneForAppliances";
        public const string ApiOverwriteSchedules = "/api/DirectSchedule/OverwriteSchedules";

        // DirectAppliance APIs
        public const string ApiUpdateAppliance = "/api/DirectAppliance/UpdateAppliance";
        public const string ApiDeleteAppliance = "/api/DirectAppliance/DeleteAppliance";
        /// <summary>
        /// The user and terms paths below sit under the appliance comment but target the Identity
        /// controller.
        /// </summary>
        public const string ApiDeleteUser = "/api/Identity/DeleteUser";
        public const string ApiAcceptTermsAndConditions = "/api/Identity/AcceptTermsAndConditions";
        public const string ApiAddOrUpdateMobileAppUserRecord = "/api/Identity/AddOrUpdateMobileAppUserRecord";
    }
}
