/*
 * Wraps the app's server API: each method builds a relative path, turns any arguments into a JSON
 * string with Newtonsoft.Json, and passes both to the injected IClient's secure GET or POST
 * helpers, returning whatever that client deserializes. The only state is the client reference, so
 * the methods can be called in any order. Dates are the one thing changed locally. Zones read back
 * (GetZonesForSite, GetZone) have OverrideDateTo converted with App.GetDateTimeForSiteTimeZone.
 * Site and zone override requests have OverrideDateTo converted with
 * App.GetUtcDateTimeForSiteTimeZone before they are posted.
 */
using ElraLor.Interfaces;
using ElraLor.Model;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace ElraLor.Services
{
    /// <summary>
    /// Implements IAPIService with one method per endpoint; apart from the two zone reads and the
    /// two override writes, every method forwards its data unchanged.
    /// </summary>
    public class APIService : IAPIService
    {
        /// <summary>
        /// Set once in the constructor and used by every method; a null client makes each call
        /// throw NullReferenceException when it first touches this field.
        /// </summary>
        IClient _client;

        public APIService(IClient client)
        {
            _client = client;
        }

        public async Task<LogonResult> SyncUserDetails(AuthenticationResult ar)
        {
            // Uses the GetSecureAsync overload that also takes the MSAL AuthenticationResult, as
            // GetUserDetails does; the other GETs pass only the path and the flag.
            return await _client.GetSecureAsync<LogonResult>("/api/Identity/RegisterNewUserReturnHubsAndSites", ar, false);
        }

        public async Task<List<DirectSite>> GetSites()
        {
            return await _client.GetSecureAsync<List<DirectSite>>("/api/DirectSite/GetUserSites", false);
        }

        public async Task<VerifyOrAddDirectApplianceResult> VerifyApplianceIdAndCode(string applianceId, string securityCode, Guid siteId)
        {
            // Builds a fresh DirectApplianceParameter from the three arguments, so only Id, SiteId
            // and SecurityCode are set by this method.
            string parms = JsonConvert.SerializeObject(new DirectApplianceParameter
            {
                Id = applianceId,
                SiteId = siteId,
                SecurityCode = securityCode
            });

            return await _client.PostSecureAsync<VerifyOrAddDirectApplianceResult>("/api/DirectAppliance/VerifyApplianceIdAndCode", parms);
        }

        public async Task<VerifyOrAddDirectApplianceResult> AddAppliance(AddApplianceRequest addApplianceRequest)
        {
            // The caller's request object is serialized as it is, with no checks or conversion.
            string parms = JsonConvert.SerializeObject(addApplianceRequest);
            return await _client.PostSecureAsync<VerifyOrAddDirectApplianceResult>("/api/DirectAppliance/AddAppliance", parms);
        }

        public async Task<List<DirectZone>> GetZonesForSite(Guid siteId)
        {
            // The Guid is appended with its default ToString format, e.g.
            // 0f8fad5b-d9cb-469f-a165-70867728950e, which has only hex digits and hyphens, so it
            // goes into the query string without escaping.
            var zones = await _client.GetSecureAsync<List<DirectZone>>("/api/DirectZones/GetZonesAndAppliancesForSiteId?SiteId=" + siteId, false);
            // If the client returns a null list, this foreach throws NullReferenceException; an
            // empty list is returned unchanged.
            foreach (var zone in zones)
            {
                // Zones with no settings, or with no override end date, are returned exactly as
                // received.
                if (zone.DirectZoneSetting != null)
                {
                    // The conversion is written back into the returned objects. UpdateZone and
                    // DeleteZone later serialize a zone as held, so a zone taken from here is sent
                    // with the converted value.
                    if (zone.DirectZoneSetting.OverrideDateTo.HasValue)
                        zone.DirectZoneSetting.OverrideDateTo = App.GetDateTimeForSiteTimeZone(zone.DirectZoneSetting.OverrideDateTo.Value);
                }                
            }

            return zones;
        }

        public async Task<List<Timezone>> GetTimezones()
        {
            return await _client.GetSecureAsync<List<Timezone>>("/api/Hubs/FetchTimezoneDetails", false);
        }

        public async Task<User> GetUserDetails(AuthenticationResult ar)
        {
            // Same AuthenticationResult overload as SyncUserDetails, with a different path and
            // result type.
            return await _client.GetSecureAsync<User>("/api/Identity/GetUserContext", ar, false);
        }

        public async Task<bool> RemoveUserFromSite(DirectSiteUser user)
        {
            string jsonBody = JsonConvert.SerializeObject(user);
            return await _client.PostSecureAsync<bool>("/api/DirectSite/RemoveUserFromSite", jsonBody);
        }

        public async Task<int> InviteUserToSite(DirectSiteInvitation invite)
        {
            string jsonBody = JsonConvert.SerializeObject(invite);
            return await _client.PostSecureAsync<int>("/api/DirectSite/InviteUserToSite", jsonBody);
        }

        public async Task<int> RespondToSiteInvite(DirectSiteInvitationResponse invResponse)
        {
            string jsonBody = JsonConvert.SerializeObject(invResponse);
            return await _client.PostSecureAsync<int>("/api/DirectSite/AcceptRejectInvitationToSite", jsonBody);
        }

        public async Task<List<DirectSiteUser>> GetAllUsersForSites()
        {
            return await _client.GetSecureAsync<List<DirectSiteUser>>("/api/DirectSite/GetAllUsersForSites", false);
        }

        public async Task<List<DirectSchedule>> GetAllSchedulesForSites()
        {
            return await _client.GetSecureAsync<List<DirectSchedule>>("/api/DirectSite/GetAllSchedulesForSites", false);
        }

        public async Task<List<Notification>> GetNotifications()
        {
            return await _client.GetSecureAsync<List<Notification>>("/api/Notification/GetNotifications", false);
        }

        public async Task<int> GetUnreadNotificationCount()
        {
            // Returns the bare integer count that the client deserializes, not a wrapping object.
            return await _client.GetSecureAsync<int>("/api/Notification/GetUnreadInAppNotificationCount", false);
        }

        public async Task MarkNotificationRead(string notificationID)
        {
            // A plain string serializes to a JSON string literal, e.g. abc becomes "abc" with
            // quotes, so the body is a quoted value rather than an object; null becomes null.
            string jsonBody = JsonConvert.SerializeObject(notificationID);
            // The NoRes variant gives nothing back, so the caller only learns whether the awaited
            // call completed or threw.
            await _client.PostSecureAsyncNoRes("/api/Notification/MarkNotificationAsRead", jsonBody);
        }

        public async Task DeleteNotification(string notificationID)
        {
            string jsonBody = JsonConvert.SerializeObject(notificationID);
            await _client.PostSecureAsyncNoRes("/api/Notification/DeleteInAppNotification", jsonBody);
        }

        public async Task DeleteMultipleNotifications(List<string> notificationIds)
        {
            // The list becomes a JSON array, e.g. ["a","b"]; an empty list sends [].
            string jsonBody = JsonConvert.SerializeObject(notificationIds);
            await _client.PostSecureAsyncNoRes("/api/Notification/DeleteInAppNotifications", jsonBody);
        }

        public async Task<string> RegisterForNotificationsAndGetRegistrationId(string registrationId, string pnsHandle)
        {
            // Both values are wrapped in one RegisterNotificationRequest object, and the string
            // the server returns is passed straight back to the caller.
            string jsonBody = JsonConvert.SerializeObject(new RegisterNotificationRequest { RegistrationId = registrationId, PnsHandle = pnsHandle });
            return await _client.PostSecureAsync<string>("/api/Notification/RegisterForNotificationsAndGetRegistrationId", jsonBody);
        }

        public async Task UnregisterFromNotificationsByRegistrationId(string pnsHandle)
        {
            // Only pnsHandle is sent, as a quoted JSON string literal like the notification IDs
            // above.
            string jsonBody = JsonConvert.SerializeObject(pnsHandle);
            // The result is requested as HttpResponseMessage but not kept, so the caller receives
            // a plain Task.
            await _client.PostSecureAsync<HttpResponseMessage>("/api/Notification/UnregisterFromNotificationsByRegistrationId", jsonBody);
        }

        public async Task<DirectZone> CreateZone(AddZoneRequest zoneToAdd)
        {
            string jsonBody = JsonConvert.SerializeObject(zoneToAdd);
            return await _client.PostSecureAsync<DirectZone>("/api/DirectZones/CreateNewZone", jsonBody);
        }

        public async Task<DirectSite> CreateSite(AddSiteRequest siteToAdd)
        {
            string jsonBody = JsonConvert.SerializeObject(siteToAdd);
            return await _client.PostSecureAsync<DirectSite>("/api/DirectSite/CreateNewSite", jsonBody);
        }

        public async Task<DirectApplianceCommandResponse> ApplySiteOverride(SiteOverrideRequest siteOverrideRequest)
        {
            // This converts the caller's own request object in place. Sending the same request a
            // second time would convert its OverrideDateTo again.
            if (siteOverrideRequest.OverrideDateTo.HasValue)
                siteOverrideRequest.OverrideDateTo = App.GetUtcDateTimeForSiteTimeZone(siteOverrideRequest.OverrideDateTo.Value);

            string jsonBody = JsonConvert.SerializeObject(siteOverrideRequest);
            return await _client.PostSecureAsync<DirectApplianceCommandResponse>("/api/DirectSite/UpdateSiteMode", jsonBody);
        }

        public async Task<DirectApplianceCommandResponse> ApplyZoneOverride(ZoneOverrideRequest zoneOverrideRequest)
        {
            // Same in-place conversion as ApplySiteOverride, applied to the zone request before
            // serializing.
            if (zoneOverrideRequest.OverrideDateTo.HasValue)
                zoneOverrideRequest.OverrideDateTo = App.GetUtcDateTimeForSiteTimeZone(zoneOverrideRequest.OverrideDateTo.Value);

            string jsonBody = JsonConvert.SerializeObject(zoneOverrideRequest);
            return await _client.PostSecureAsync<DirectApplianceCommandResponse>("/api/DirectZones/UpdateZoneMode", jsonBody);
        }

        public async Task<DirectApplianceCommandResponse> UpdateZoneComfortTemperature(UpdateZoneTempRequest zoneTempRequest)
        {
            // Comfort and eco updates take the same UpdateZoneTempRequest type and differ only in
            // the path they post to.
            string jsonBody = JsonConvert.SerializeObject(zoneTempRequest);
            return await _client.PostSecureAsync<DirectApplianceCommandResponse>("/api/DirectZones/UpdateZoneComfortTemperature", jsonBody);
        }

        public async Task<DirectApplianceCommandResponse> UpdateZoneEcoTemperature(UpdateZoneTempRequest zoneTempRequest)
        {
            string jsonBody = JsonConvert.SerializeObject(zoneTempRequest);
            return await _client.PostSecureAsync<DirectApplianceCommandResponse>("/api/DirectZones/UpdateZoneEcoTemperature", jsonBody);
        }

        public async Task<DirectApplianceCommandResponse> UpdateZoneLock(UpdateZoneLockRequest zoneLockRequest)
        {
            string jsonBody = JsonConvert.SerializeObject(zoneLockRequest);
            return await _client.PostSecureAsync<DirectApplianceCommandResponse>("/api/DirectZones/UpdateZoneLock", jsonBody);
        }

        public async Task<DirectZone> GetZone(Guid siteId, Guid zoneId)
        {
            // The zone is fetched with a POST whose JSON body carries SiteId and ZoneId, not with
            // a query string as in GetZonesForSite.
            string parms = JsonConvert.SerializeObject(new DirectZoneParameter
            {
                SiteId = siteId,
                ZoneId = zoneId
            });

            var zone = await _client.PostSecureAsync<DirectZone>("/api/DirectZones/GetZone", parms);

            // Same site-time-zone conversion as GetZonesForSite, for a single zone. A null zone
            // from the client throws here.
            if (zone.DirectZoneSetting != null)
            {
                if (zone.DirectZoneSetting.OverrideDateTo.HasValue)
                    zone.DirectZoneSetting.OverrideDateTo = App.GetDateTimeForSiteTimeZone(zone.DirectZoneSetting.OverrideDateTo.Value);
            }

            return zone;
        }

        public async Task<DirectSchedule> CreateSchedule(AddScheduleRequest addScheduleRequest)
        {
            string parms = JsonConvert.SerializeObject(addScheduleRequest);
            return await _client.PostSecureAsync<DirectSchedule>("/api/DirectSchedule/CreateSchedule", parms);
        }

        public async Task DeleteSchedule(DirectSchedule directSchedule)
        {
            // SiteId is nullable; reading .Value when it is null throws InvalidOperationException
            // before any request is made.
            string parms = JsonConvert.SerializeObject(new DirectScheduleParameter
            {
                DirectScheduleId = directSchedule.Id,
                SiteId = directSchedule.SiteId.Value
            });
            await _client.PostSecureAsyncNoRes("/api/DirectSchedule/DeleteSchedule", parms);
        }

        public async Task UpdateSchedulePeriods(UpdateSchedulePeriodsRequest updateRequest)
        {
            string parms = JsonConvert.SerializeObject(updateRequest);
            await _client.PostSecureAsyncNoRes("/api/DirectSchedule/UpdateSchedulePeriods", parms);
        }

        public async Task UpdateScheduleForZones(UpdateScheduleForZonesRequest updateRequest)
        {
            string parms = JsonConvert.SerializeObject(updateRequest);
            await _client.PostSecureAsyncNoRes("/api/DirectZones/UpdateScheduleForZones", parms);
        }

        public async Task UpdateZoneForAppliances(UpdateZoneForAppliancesRequest updateRequest)
        {
            string parms = JsonConvert.SerializeObject(updateRequest);
            await _client.PostSecureAsyncNoRes("/api/DirectZones/UpdateZoneForAppliances", parms);
        }

        public async Task UpdateSite(DirectSite site)
        {
            // The whole site object is posted, so every serialized property of it is sent.
            string parms = JsonConvert.SerializeObject(site);
            await _client.PostSecureAsyncNoRes("/api/DirectSite/UpdateSite", parms);
        }

        public async Task<int> TransferOwnership(TransferOwnershipRequest request)
        {
            string parms = JsonConvert.SerializeObject(request);
            // Returns the integer the client deserializes from the server's reply.
            return await _client.PostSecureAsync<int>("/api/DirectSite/TransferOwnership", parms);
        }

        public async Task DeleteSite(DirectSite site)
        {
            string parms = JsonConvert.SerializeObject(site);
            await _client.PostSecureAsyncNoRes("/api/DirectSite/DeleteSite", parms);
        }

        public async Task RenameAppliance(DirectApplianceParameter appliance)
        {
            string parms = JsonConvert.SerializeObject(appliance);
            // Posts the full parameter object to the UpdateAppliance endpoint; no fields are set
            // here.
            await _client.PostSecureAsyncNoRes("/api/DirectAppliance/UpdateAppliance", parms);
        }

        public async Task DeleteAppliance(DirectApplianceParameter appliance)
        {
            string parms = JsonConvert.SerializeObject(appliance);
            await _client.PostSecureAsyncNoRes("/api/DirectAppliance/DeleteAppliance", parms);
        }

        public async Task DeleteZone(DirectZone zone)
        {
            string parms = JsonConvert.SerializeObject(zone);
            // The whole zone is serialized as held, with no date conversion in either this method
            // or UpdateZone.
            await _client.PostSecureAsyncNoRes("/api/DirectSite/DeleteZone", parms);
        }

        public async Task UpdateZone(DirectZone zone)
        {
            string parms = JsonConvert.SerializeObject(zone);
            await _client.PostSecureAsyncNoRes("/api/DirectZones/UpdateZone", parms);
        }

        public async Task OverwriteSchedules(OverwriteSchedulesRequest updateRequest)
        {
            string parms = JsonConvert.SerializeObject(updateRequest);
            await _client.PostSecureAsyncNoRes("/api/DirectSchedule/OverwriteSchedules", parms);
        }

        public async Task<int> DeleteAccount()
        {
            // Sends a serialized empty string as the body; the request carries no arguments from
            // this app. The same applies to the two calls below.
            string parms = JsonConvert.SerializeObject(String.Empty);
            return await _client.PostSecureAsync<int>("/api/Identity/DeleteUser", parms);
        }

        public async Task AcceptTermsAndConditions()
        {
            string parms = JsonConvert.SerializeObject(String.Empty);
            // Like DeleteAccount it has no arguments, but it uses the NoRes variant, so nothing
            // comes back.
            await _client.PostSecureAsyncNoRes("/api/Identity/AcceptTermsAndConditions", parms);
        }

        public async Task AddOrUpdateMobileAppUserRecord()
        {
            string parms = JsonConvert.SerializeObject(String.Empty);
            await _client.PostSecureAsyncNoRes("/api/Identity/AddOrUpdateMobileAppUserRecord", parms);
        }
    }
}
