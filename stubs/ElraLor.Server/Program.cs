// Stand-in for the ElraLor cloud: the REST API the app calls and the Azure AD B2C sign-in, in memory on this machine.
using ElraLor.Server;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null)
    builder.WebHost.UseUrls(Environment.GetEnvironmentVariable("ELRALOR_SERVER_URL") ?? "http://localhost:5080");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var store = new Store(Environment.GetEnvironmentVariable("ELRALOR_APPLIANCES") ?? Path.Combine(AppContext.BaseDirectory, "appliances.json"));
var signIn = new SignIn(store);
var gate = new SemaphoreSlim(1);

// One request at a time; /api needs a bearer token of a known account; ApiError becomes its status code.
app.Use(async (c, next) =>
{
    await gate.WaitAsync();
    try
    {
        if (c.Request.Path.StartsWithSegments("/api"))
        {
            var me = signIn.Authenticate(c.Request.Headers.Authorization.ToString());
            if (me == null)
            {
                c.Response.StatusCode = 401;
                return;
            }
            c.Items["me"] = me;
        }
        await next();
    }
    catch (ApiError e)
    {
        c.Response.StatusCode = e.Status;
        c.Features.Get<IHttpResponseFeature>().ReasonPhrase = e.Message;
    }
    finally
    {
        gate.Release();
        Console.WriteLine($"{c.Request.Method} {c.Request.Path} {c.Response.StatusCode} {(c.Items["me"] as Account)?.Email}");
    }
});
signIn.Map(app);

Account Me(HttpContext c) => (Account)c.Items["me"];
IResult Answer(object o) => o == null ? Results.Ok() : Results.Json(o);
void Get(string path, Func<Account, HttpContext, object> f) => app.MapGet("/api/" + path, (HttpContext c) => Answer(f(Me(c), c)));
void Post<T>(string path, Func<Account, T, object> f) => app.MapPost("/api/" + path, (HttpContext c, [FromBody] T body) => Answer(f(Me(c), body)));
Zone ZoneOf(Account me, Guid siteId, Guid zoneId) => store.ZoneFor(store.SiteFor(me, siteId), zoneId);
Appliance ApplianceIn(Site site, string id) =>
    store.Appliances.FirstOrDefault(a => a.Id == id?.Trim().ToUpperInvariant() && store.SiteOf(a) == site) ?? throw new ApiError(410, "Appliance not in site");

object UserDto(Account a) => new
{
    a.Id, a.FirstName, a.LastName, EmailAddress = a.Email, IsActive = "true", a.TermsAccepted,
    Group = new { Name = "Consumers", GroupType = new { Name = "Consumer" } }
};

object SiteDto(Site s, Account me)
{
    var appliances = store.Zones.Where(z => z.SiteId == s.Id).SelectMany(store.In).ToList();
    return new
    {
        s.Id, s.Name, s.TimeZoneId, s.Timezone, s.TimeZoneName, s.Latitude, s.Longitude,
        NumberOfZones = store.Zones.Count(z => z.SiteId == s.Id),
        ConnectionState = appliances.Count == 0 ? 2 : appliances.All(a => a.Online) ? 0 : 1,
        RoleName = s.OwnerId == me.Id ? "Primary" : "Secondary",
        IsDefault = store.SitesOf(me).First() == s,
        PrimaryUserEmail = store.Accounts.FirstOrDefault(a => a.Id == s.OwnerId)?.Email
    };
}

object ScheduleDto(Schedule s) => new
{
    s.Id, s.SiteId, SiteName = store.Sites.FirstOrDefault(x => x.Id == s.SiteId)?.Name, s.ScheduleName,
    s.ScheduleDescription, s.IsDefault, DirectSchedulePeriods = s.Periods
};

object ApplianceDto(Appliance a, Zone z) => new
{
    a.Id, ZoneId = z?.Id ?? Guid.Empty, a.FriendlyName, a.SecurityCode, a.BLEIdentifier, a.ProductModelName,
    ZoneName = z?.ZoneName, IsConnected = a.Online
};

object ZoneDto(Zone z)
{
    store.Expire(z);
    var s = z.Setting;
    var schedule = store.ScheduleOf(z);
    return new
    {
        z.Id, z.ZoneName, z.SiteId, z.Icon, z.IconColor,
        DirectAppliances = store.In(z).Select(a => ApplianceDto(a, z)).ToList(),
        DirectZoneSetting = new
        {
            s.Id, s.ComfortTemp, s.EcoTemp, s.CurrentMode, s.OverrideDateTo, ScheduleId = schedule.Id, s.LockStatus,
            DirectSchedule = ScheduleDto(schedule)
        }
    };
}

object NoteDto(Note n, Account me) => new
{
    n.Id, RecipientId = me.Id, n.SenderId, n.SiteId, n.CreatedOn, n.NType, n.NSubtype, n.Title, n.Content,
    n.SenderFirstName, n.SenderLastName, n.IsRead
};

IEnumerable<object> UsersOf(Site s)
{
    if (s.Members.Count == 0 && s.Invited.Count == 0)
        yield break;
    foreach (var a in store.Accounts.Where(a => a.Id == s.OwnerId || s.Members.Contains(a.Id)))
        yield return new { SiteId = s.Id, SiteName = s.Name, UserId = a.Id, a.Email, a.FirstName, a.LastName, RoleName = a.Id == s.OwnerId ? "Primary" : "Secondary", IsPendingInvitation = false };
    foreach (var email in s.Invited)
        yield return new { SiteId = s.Id, SiteName = s.Name, UserId = "", Email = email, FirstName = "", LastName = "", RoleName = "Secondary", IsPendingInvitation = true };
}

Schedule ScheduleIn(Site site, Guid id, bool editable)
{
    var s = store.Schedules.FirstOrDefault(x => x.Id == id && (x.SiteId == site.Id || x.IsDefault)) ?? throw new ApiError(410, "Schedule no longer exists");
    return editable && s.IsDefault ? throw new ApiError(403, "The default schedule cannot be changed") : s;
}

DateTime? Utc(DateTime? t) => t == null ? null : t.Value.Kind == DateTimeKind.Local ? t.Value.ToUniversalTime() : DateTime.SpecifyKind(t.Value, DateTimeKind.Utc);

short Temperature(short t) => t >= 7 && t <= 30 ? t : throw new ApiError(400, "Temperature out of range");

short Mode(short m) => m >= 0 && m <= 9 ? m : throw new ApiError(400, "Unknown mode");

// Identity
Get("Identity/RegisterNewUserReturnHubsAndSites", (me, c) =>
{
    if (!me.Registered)
    {
        me.Registered = true;
        store.Notify(me.Email, null, null, "General", "Welcome", "Welcome to ElraLor", "Add your site, its zones and appliances to control your heating from here.");
    }
    return new { User = UserDto(me), Sites = store.SitesOf(me).Select(s => SiteDto(s, me)).ToList() };
});
Get("Identity/GetUserContext", (me, c) => UserDto(me));
Post<string>("Identity/AcceptTermsAndConditions", (me, _) =>
{
    me.TermsAccepted = true;
    return null;
});
app.MapPost("/api/Identity/AddOrUpdateMobileAppUserRecord", (HttpContext c) =>
{
    var h = c.Request.Headers;
    Me(c).Device = $"{h["app_device_os"]} {h["app_version"]} {h["lang_code"]}";
    return Results.Ok();
});
Post<string>("Identity/DeleteUser", (me, _) =>
{
    foreach (var site in store.SitesOf(me).ToList())
    {
        if (site.OwnerId == me.Id)
            store.DeleteSite(site, me);
        else
            site.Members.Remove(me.Id);
    }
    store.Sites.ForEach(s => s.Invited.Remove(me.Email));
    store.Notes.RemoveAll(n => n.RecipientEmail == me.Email);
    foreach (var r in store.Registrations.Where(r => r.Value.UserId == me.Id).ToList())
        store.Registrations.Remove(r.Key);
    store.Accounts.Remove(me);
    return 0;
});

// Sites, users and invitations
Get("DirectSite/GetUserSites", (me, c) => store.SitesOf(me).Select(s => SiteDto(s, me)).ToList());
Post<AddSiteRequest>("DirectSite/CreateNewSite", (me, r) =>
{
    var d = r.SiteDetails;
    if (string.IsNullOrWhiteSpace(d?.Name))
        throw new ApiError(400, "A site needs a name");
    var site = new Site
    {
        Name = d.Name.Trim(), TimeZoneId = d.TimeZoneId, Timezone = d.Timezone, TimeZoneName = d.TimeZoneName,
        Latitude = d.Latitude, Longitude = d.Longitude, OwnerId = me.Id
    };
    store.Sites.Add(site);
    return SiteDto(site, me);
});
Post<SiteBody>("DirectSite/UpdateSite", (me, d) =>
{
    var site = store.SiteFor(me, d.Id, owner: true);
    site.Name = string.IsNullOrWhiteSpace(d.Name) ? site.Name : d.Name.Trim();
    (site.TimeZoneId, site.Timezone, site.TimeZoneName) = (d.TimeZoneId, d.Timezone, d.TimeZoneName);
    (site.Latitude, site.Longitude) = (d.Latitude ?? site.Latitude, d.Longitude ?? site.Longitude);
    return null;
});
Post<SiteBody>("DirectSite/DeleteSite", (me, d) =>
{
    var site = store.SiteFor(me, d.Id);
    if (site.OwnerId == me.Id)
        store.DeleteSite(site, me);
    else
    {
        site.Members.Remove(me.Id);
        var owner = store.Accounts.First(a => a.Id == site.OwnerId);
        store.Notify(owner.Email, me, site, "General", "UserLeftSite", "User left site", $"{me.FirstName} {me.LastName} no longer uses {site.Name}.");
    }
    return null;
});
Post<TransferOwnershipRequest>("DirectSite/TransferOwnership", (me, r) =>
{
    var site = store.SiteFor(me, r.SiteId);
    var to = store.Accounts.FirstOrDefault(a => a.Id == r.ToUserId.ToString() && site.Members.Contains(a.Id));
    if (site.OwnerId != me.Id)
        return 2;
    if (to == null)
        return 3;
    site.Members.Remove(to.Id);
    site.Members.Add(me.Id);
    site.OwnerId = to.Id;
    store.Notify(to.Email, me, site, "General", "OwnershipTransferred", "You own a site", $"{me.FirstName} {me.LastName} made you the owner of {site.Name}.");
    return 1;
});
Get("DirectSite/GetAllUsersForSites", (me, c) => store.SitesOf(me).SelectMany(UsersOf).ToList());
Post<SiteUserBody>("DirectSite/RemoveUserFromSite", (me, u) =>
{
    var site = store.SiteFor(me, u.SiteId);
    var email = u.Email?.Trim().ToLowerInvariant();
    if (string.IsNullOrEmpty(u.UserId) && site.OwnerId == me.Id && site.Invited.Remove(email))
    {
        store.Notes.RemoveAll(n => n.RecipientEmail == email && n.SiteId == site.Id && n.NSubtype == "SiteAccessInvitation");
        return true;
    }
    var user = store.Accounts.FirstOrDefault(a => a.Id == u.UserId);
    if (user == null || (site.OwnerId != me.Id && user != me) || !site.Members.Remove(user.Id))
        return false;
    if (user != me)
        store.Notify(user.Email, me, site, "General", "SiteAccessRemoved", "Site access removed", $"{me.FirstName} {me.LastName} removed your access to {site.Name}.");
    return true;
});
Post<SiteInvitation>("DirectSite/InviteUserToSite", (me, r) =>
{
    var site = store.SiteFor(me, r.SiteId);
    var email = r.EmailAddress?.Trim().ToLowerInvariant();
    var user = store.Find(email);
    if (site.OwnerId != me.Id || email == null || !email.Contains('@'))
        return 0;
    if (email == me.Email)
        return 4;
    if (user != null && site.Members.Contains(user.Id))
        return 3;
    if (site.Invited.Contains(email))
        return 2;
    site.Invited.Add(email);
    store.Notify(email, me, site, "UserInvitation", "SiteAccessInvitation", "Site invitation", $"{me.FirstName} {me.LastName} invited you to use {site.Name}.");
    return 1;
});
Post<InvitationResponse>("DirectSite/AcceptRejectInvitationToSite", (me, r) =>
{
    var site = store.Sites.FirstOrDefault(s => s.Id == r.SiteId);
    if (site == null)
        return 1;
    var invited = site.Invited.Remove(me.Email);
    if (site.OwnerId == me.Id || site.Members.Contains(me.Id))
        return 2;
    if (!invited)
        return 1;
    if (r.InvitationAccepted)
        site.Members.Add(me.Id);
    var owner = store.Accounts.First(a => a.Id == site.OwnerId);
    var answer = r.InvitationAccepted ? "accepted" : "declined";
    store.Notify(owner.Email, me, site, "UserInvitationResponse", "SiteAccessInvitationResponse", $"Invitation {answer}", $"{me.FirstName} {me.LastName} {answer} your invitation to {site.Name}.");
    return 0;
});
Get("Hubs/FetchTimezoneDetails", (me, c) => TimeZones.All.Select(t => new { Id = t.Id.ToString(), t.DisplayName, TimeZone = t.WindowsId }).ToList());

// Zones and commands to their appliances
Get("DirectZones/GetZonesAndAppliancesForSiteId", (me, c) =>
{
    var site = store.SiteFor(me, Guid.TryParse(c.Request.Query["SiteId"], out var id) ? id : Guid.Empty);
    return store.Zones.Where(z => z.SiteId == site.Id).Select(ZoneDto).ToList();
});
Post<ZoneParameter>("DirectZones/GetZone", (me, r) => ZoneDto(ZoneOf(me, r.SiteId, r.ZoneId)));
Post<AddZoneRequest>("DirectZones/CreateNewZone", (me, r) =>
{
    var d = r.ZoneDetails;
    var site = store.SiteFor(me, d?.SiteId ?? Guid.Empty);
    if (string.IsNullOrWhiteSpace(d.ZoneName))
        throw new ApiError(400, "A zone needs a name");
    var zone = new Zone
    {
        SiteId = site.Id, ZoneName = d.ZoneName.Trim(), Icon = d.Icon?.Length > 3 ? d.Icon : "ic_bed",
        IconColor = string.IsNullOrEmpty(d.IconColor) ? "#FFE03676" : d.IconColor
    };
    zone.Setting.ScheduleId = store.Default.Id;
    store.Zones.Add(zone);
    return ZoneDto(zone);
});
Post<ZoneBody>("DirectZones/UpdateZone", (me, d) =>
{
    var zone = ZoneOf(me, d.SiteId, d.Id);
    zone.ZoneName = string.IsNullOrWhiteSpace(d.ZoneName) ? zone.ZoneName : d.ZoneName.Trim();
    zone.Icon = d.Icon?.Length > 3 ? d.Icon : zone.Icon;
    zone.IconColor = string.IsNullOrEmpty(d.IconColor) ? zone.IconColor : d.IconColor;
    return null;
});
Post<ZoneBody>("DirectSite/DeleteZone", (me, d) =>
{
    store.DeleteZone(ZoneOf(me, d.SiteId, d.Id));
    return null;
});
foreach (var (kind, set) in new (string, Action<ZoneSetting, short>)[] { ("Comfort", (s, t) => s.ComfortTemp = t), ("Eco", (s, t) => s.EcoTemp = t) })
{
    Post<ZoneTemperature>($"DirectZones/UpdateZone{kind}Temperature", (me, r) =>
    {
        var zone = ZoneOf(me, r.SiteId, r.ZoneId);
        set(zone.Setting, Temperature(r.NewTemperature));
        return store.Command(store.SiteFor(me, r.SiteId), new[] { zone }, $"{kind.ToLowerInvariant()} {r.NewTemperature}");
    });
}
Post<ZoneLock>("DirectZones/UpdateZoneLock", (me, r) =>
{
    var zone = ZoneOf(me, r.SiteId, r.ZoneId);
    zone.Setting.LockStatus = r.LockStatus == 1 ? (short)1 : (short)0;
    return store.Command(store.SiteFor(me, r.SiteId), new[] { zone }, $"lock {zone.Setting.LockStatus}");
});
Post<ModeRequest>("DirectSite/UpdateSiteMode", (me, r) =>
{
    var site = store.SiteFor(me, r.SiteId);
    var zones = store.Zones.Where(z => z.SiteId == site.Id).ToList();
    zones.ForEach(z => store.SetMode(site, z, Mode(r.Mode), Utc(r.OverrideDateTo)));
    return store.Command(site, zones, $"mode {r.Mode} until {Utc(r.OverrideDateTo):O}");
});
Post<ModeRequest>("DirectZones/UpdateZoneMode", (me, r) =>
{
    var site = store.SiteFor(me, r.SiteId);
    var zone = store.ZoneFor(site, r.ZoneId);
    store.SetMode(site, zone, Mode(r.Mode), Utc(r.OverrideDateTo));
    return store.Command(site, new[] { zone }, $"mode {r.Mode} until {Utc(r.OverrideDateTo):O}");
});
Post<MoveAppliances>("DirectZones/UpdateZoneForAppliances", (me, r) =>
{
    var site = store.SiteFor(me, r.SiteId);
    var zone = store.ZoneFor(site, r.NewZoneId);
    foreach (var id in r.ApplianceIds ?? new List<string>())
        ApplianceIn(site, id).ZoneId = zone.Id;
    return null;
});
Post<ZoneSchedule>("DirectZones/UpdateScheduleForZones", (me, r) =>
{
    var site = store.SiteFor(me, r.SiteId);
    var schedule = ScheduleIn(site, r.NewScheduleId, false);
    foreach (var id in r.ZoneIds ?? new List<Guid>())
        store.ZoneFor(site, id).Setting.ScheduleId = schedule.Id;
    return null;
});

// Appliances
Post<ApplianceParameter>("DirectAppliance/VerifyApplianceIdAndCode", (me, r) =>
{
    var site = store.SiteFor(me, r.SiteId);
    var a = store.Appliances.FirstOrDefault(x => x.Id == r.Id?.Trim().ToUpperInvariant() && x.SecurityCode == r.SecurityCode?.Trim());
    if (a == null)
        return new { ResultCode = 0, DirectAppliance = (object)null };
    var where = store.SiteOf(a);
    var code = where == null ? 1 : where == site ? 2 : store.SitesOf(me).Contains(where) ? 3 : 4;
    return new { ResultCode = code, DirectAppliance = ApplianceDto(a, null) };
});
Post<AddApplianceRequest>("DirectAppliance/AddAppliance", (me, r) =>
{
    var site = store.SiteFor(me, r.SiteId);
    var zone = store.ZoneFor(site, r.ZoneId);
    var a = store.Appliances.FirstOrDefault(x => x.Id == r.Id?.Trim().ToUpperInvariant() && x.SecurityCode == r.SecurityCode?.Trim());
    var where = a == null ? null : store.SiteOf(a);
    if (a == null || (where != null && where != site && (store.SitesOf(me).Contains(where) || !r.TakeOwnershipFromCurrentPrimaryUser)))
        return new { ResultCode = 0, DirectAppliance = (object)null };
    if (where != null && where != site)
    {
        var owner = store.Accounts.First(x => x.Id == where.OwnerId);
        store.Notify(owner.Email, me, where, "General", "ApplianceOwnershipTaken", "Appliance removed", $"{a.FriendlyName} ({a.Id}) was taken over by {me.FirstName} {me.LastName}.");
    }
    a.ZoneId = zone.Id;
    a.FriendlyName = string.IsNullOrWhiteSpace(r.ApplianceFriendlyName) ? a.Id : r.ApplianceFriendlyName.Trim();
    return new { ResultCode = 1, DirectAppliance = ApplianceDto(a, zone) };
});
Post<ApplianceParameter>("DirectAppliance/UpdateAppliance", (me, r) =>
{
    var a = ApplianceIn(store.SiteFor(me, r.SiteId), r.Id);
    a.FriendlyName = string.IsNullOrWhiteSpace(r.DirectAppliance?.FriendlyName) ? a.FriendlyName : r.DirectAppliance.FriendlyName.Trim();
    return null;
});
Post<ApplianceParameter>("DirectAppliance/DeleteAppliance", (me, r) =>
{
    var a = ApplianceIn(store.SiteFor(me, r.SiteId), r.Id);
    (a.ZoneId, a.FriendlyName) = (null, null);
    return null;
});

// Schedules
Get("DirectSite/GetAllSchedulesForSites", (me, c) =>
    store.Schedules.Where(s => s.IsDefault || store.SitesOf(me).Any(x => x.Id == s.SiteId)).Select(ScheduleDto).ToList());
Post<AddScheduleRequest>("DirectSchedule/CreateSchedule", (me, r) =>
{
    var site = store.SiteFor(me, r.SiteId);
    if (string.IsNullOrWhiteSpace(r.ScheduleName))
        throw new ApiError(400, "A schedule needs a name");
    var schedule = new Schedule { SiteId = site.Id, ScheduleName = r.ScheduleName.Trim(), ScheduleDescription = r.ScheduleDescription };
    schedule.Periods = r.CopyScheduleFromId != Guid.Empty
        ? ScheduleIn(site, r.CopyScheduleFromId, false).Periods.Select(p => p with { ScheduleId = schedule.Id }).ToList()
        : Store.Week(schedule.Id, (0, 1), (420, 2), (1320, 1));
    store.Schedules.Add(schedule);
    return ScheduleDto(schedule);
});
Post<ScheduleParameter>("DirectSchedule/DeleteSchedule", (me, r) =>
{
    var site = store.SiteFor(me, r.SiteId);
    var schedule = ScheduleIn(site, r.DirectScheduleId, true);
    foreach (var z in store.Zones.Where(z => z.Setting.ScheduleId == schedule.Id))
        z.Setting.ScheduleId = store.Default.Id;
    store.Schedules.Remove(schedule);
    return null;
});
Post<SchedulePeriods>("DirectSchedule/UpdateSchedulePeriods", (me, r) =>
{
    var schedule = ScheduleIn(store.SiteFor(me, r.SiteId), r.ScheduleId, true);
    var periods = (r.Periods ?? new List<Period>()).Select(p => p with { ScheduleId = schedule.Id }).ToList();
    var days = periods.GroupBy(p => p.DayOfWeek).ToList();
    if (periods.Any(p => p.DayOfWeek < 0 || p.DayOfWeek > 6 || p.StartTime < 0 || p.StartTime > 1439 || p.Mode < 0 || p.Mode > 3)
        || days.Count != 7 || days.Any(d => d.Count() > 8 || !d.Any(p => p.StartTime == 0) || d.Select(p => p.StartTime).Distinct().Count() != d.Count()))
        throw new ApiError(400, "Invalid schedule periods");
    schedule.Periods = periods.OrderBy(p => p.DayOfWeek).ThenBy(p => p.StartTime).ToList();
    return null;
});
Post<OverwriteSchedulesRequest>("DirectSchedule/OverwriteSchedules", (me, r) =>
{
    var site = store.SiteFor(me, r.SiteId);
    var source = ScheduleIn(site, r.ScheduleId, false);
    foreach (var id in r.ScheduleIdsToOverwrite ?? new List<Guid>())
    {
        var target = ScheduleIn(site, id, true);
        target.Periods = source.Periods.Select(p => p with { ScheduleId = target.Id }).ToList();
        foreach (var z in store.Zones.Where(z => z.Setting.ScheduleId == target.Id))
            z.Setting.ScheduleId = source.Id;
    }
    return null;
});

// Notifications and push registrations
Get("Notification/GetNotifications", (me, c) =>
    store.Notes.Where(n => n.RecipientEmail == me.Email).OrderByDescending(n => n.CreatedOn).Select(n => NoteDto(n, me)).ToList());
Get("Notification/GetUnreadInAppNotificationCount", (me, c) => store.Notes.Count(n => n.RecipientEmail == me.Email && !n.IsRead));
Post<string>("Notification/MarkNotificationAsRead", (me, id) =>
{
    store.Notes.Where(n => n.Id == id && n.RecipientEmail == me.Email).ToList().ForEach(n => n.IsRead = true);
    return null;
});
Post<string>("Notification/DeleteInAppNotification", (me, id) =>
{
    store.Notes.RemoveAll(n => n.Id == id && n.RecipientEmail == me.Email);
    return null;
});
Post<List<string>>("Notification/DeleteInAppNotifications", (me, ids) =>
{
    store.Notes.RemoveAll(n => ids != null && ids.Contains(n.Id) && n.RecipientEmail == me.Email);
    return null;
});
Post<RegisterNotificationRequest>("Notification/RegisterForNotificationsAndGetRegistrationId", (me, r) =>
{
    var id = r.RegistrationId;
    if (string.IsNullOrEmpty(id) || !store.Registrations.TryGetValue(id, out var old) || old.UserId != me.Id)
        id = Guid.NewGuid().ToString("N");
    foreach (var other in store.Registrations.Where(x => x.Value.Handle == r.PnsHandle && x.Key != id).ToList())
        store.Registrations.Remove(other.Key);
    store.Registrations[id] = (me.Id, r.PnsHandle);
    return id;
});
Post<string>("Notification/UnregisterFromNotificationsByRegistrationId", (me, id) =>
{
    if (id != null && store.Registrations.TryGetValue(id, out var r) && r.UserId == me.Id)
        store.Registrations.Remove(id);
    return null;
});

// Stand-in for Firebase's delivery to a phone: it fetches the messages sent to its handle (the phone's "push").
app.MapGet("/push/{handle}", (string handle) => Results.Json(store.Pushes.Remove(handle, out var queue) ? queue : new()));

app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"ElraLor stand-in cloud on {string.Join(", ", app.Urls)}, {store.Appliances.Count} appliances"));
app.Run();

record SiteBody(Guid Id, string Name, int? TimeZoneId, string Timezone, string TimeZoneName, double? Latitude, double? Longitude);
record AddSiteRequest(SiteBody SiteDetails);
record TransferOwnershipRequest(Guid SiteId, Guid ToUserId);
record SiteUserBody(Guid SiteId, string UserId, string Email);
record SiteInvitation(Guid SiteId, string EmailAddress);
record InvitationResponse(Guid SiteId, string SecondaryUserId, bool InvitationAccepted);
record ZoneParameter(Guid SiteId, Guid ZoneId);
record ZoneBody(Guid Id, Guid SiteId, string ZoneName, string Icon, string IconColor);
record AddZoneRequest(ZoneBody ZoneDetails);
record ZoneTemperature(Guid SiteId, Guid ZoneId, short NewTemperature);
record ZoneLock(Guid SiteId, Guid ZoneId, short LockStatus);
record ModeRequest(Guid SiteId, Guid ZoneId, short Mode, DateTime? OverrideDateTo);
record MoveAppliances(Guid SiteId, List<string> ApplianceIds, Guid NewZoneId);
record ZoneSchedule(Guid SiteId, List<Guid> ZoneIds, Guid NewScheduleId);
record ApplianceBody(string Id, string FriendlyName);
record ApplianceParameter(string Id, Guid SiteId, string SecurityCode, ApplianceBody DirectAppliance);
record AddApplianceRequest(string Id, string SecurityCode, Guid SiteId, Guid ZoneId, string ApplianceFriendlyName, bool TakeOwnershipFromCurrentPrimaryUser);
record AddScheduleRequest(Guid CopyScheduleFromId, Guid SiteId, string ScheduleName, string ScheduleDescription);
record ScheduleParameter(Guid DirectScheduleId, Guid SiteId);
record SchedulePeriods(Guid SiteId, Guid ScheduleId, List<Period> Periods);
record OverwriteSchedulesRequest(Guid SiteId, List<Guid> ScheduleIdsToOverwrite, Guid ScheduleId);
record RegisterNotificationRequest(string RegistrationId, string PnsHandle);

static class TimeZones
{
    public static readonly (int Id, string WindowsId, string DisplayName)[] All =
    {
        (1, "Dateline Standard Time", "(UTC-12:00) International Date Line West"),
        (2, "Hawaiian Standard Time", "(UTC-10:00) Hawaii"),
        (3, "Alaskan Standard Time", "(UTC-09:00) Alaska"),
        (4, "Pacific Standard Time", "(UTC-08:00) Pacific Time (US & Canada)"),
        (10, "Mountain Standard Time", "(UTC-07:00) Mountain Time (US & Canada)"),
        (20, "Central Standard Time", "(UTC-06:00) Central Time (US & Canada)"),
        (35, "Eastern Standard Time", "(UTC-05:00) Eastern Time (US & Canada)"),
        (40, "Atlantic Standard Time", "(UTC-04:00) Atlantic Time (Canada)"),
        (44, "E. South America Standard Time", "(UTC-03:00) Brasilia"),
        (46, "Azores Standard Time", "(UTC-01:00) Azores"),
        (47, "UTC", "(UTC) Coordinated Universal Time"),
        (48, "GMT Standard Time", "(UTC+00:00) Dublin, Edinburgh, Lisbon, London"),
        (49, "Greenwich Standard Time", "(UTC+00:00) Monrovia, Reykjavik"),
        (50, "W. Europe Standard Time", "(UTC+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna"),
        (52, "Romance Standard Time", "(UTC+01:00) Brussels, Copenhagen, Madrid, Paris"),
        (55, "GTB Standard Time", "(UTC+02:00) Athens, Bucharest"),
        (59, "FLE Standard Time", "(UTC+02:00) Helsinki, Kyiv, Riga, Sofia, Tallinn, Vilnius"),
        (62, "Russian Standard Time", "(UTC+03:00) Moscow, St. Petersburg"),
        (65, "Arabian Standard Time", "(UTC+04:00) Abu Dhabi, Muscat"),
        (70, "India Standard Time", "(UTC+05:30) Chennai, Kolkata, Mumbai, New Delhi"),
        (80, "China Standard Time", "(UTC+08:00) Beijing, Chongqing, Hong Kong, Urumqi"),
        (83, "Tokyo Standard Time", "(UTC+09:00) Osaka, Sapporo, Tokyo"),
        (85, "AUS Eastern Standard Time", "(UTC+10:00) Canberra, Melbourne, Sydney"),
        (90, "New Zealand Standard Time", "(UTC+12:00) Auckland, Wellington")
    };
}
