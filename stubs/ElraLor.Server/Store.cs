// Stand-in for the ElraLor cloud's database: accounts, sites, zones, appliances, schedules and notifications, in memory.
using System.Text.Json;

namespace ElraLor.Server
{
    /// <summary>Ends a request with this HTTP status (403 no access, 410 gone, 504 no heater replied, ...).</summary>
    public class ApiError : Exception
    {
        public int Status { get; }

        public ApiError(int status, string message = null) : base(message)
        {
            Status = status;
        }
    }

    public class Account
    {
        public string Id = Guid.NewGuid().ToString();
        public string Email, FirstName, LastName, Device, Password;
        public bool TermsAccepted, Registered;
    }

    public class Site
    {
        public Guid Id = Guid.NewGuid();
        public string Name, Timezone, TimeZoneName, OwnerId;
        public int? TimeZoneId;
        public double? Latitude, Longitude;
        public List<string> Members = new List<string>();
        public List<string> Invited = new List<string>();
    }

    public class ZoneSetting
    {
        public Guid Id = Guid.NewGuid();
        public short ComfortTemp = 21, EcoTemp = 17, CurrentMode, LockStatus;
        public DateTime? OverrideDateTo, NowUntil;
        public Guid ScheduleId;
    }

    public class Zone
    {
        public Guid Id = Guid.NewGuid();
        public Guid SiteId;
        public string ZoneName, Icon, IconColor;
        public ZoneSetting Setting = new ZoneSetting();
    }

    /// <summary>A simulated appliance from appliances.json; Online says whether it answers commands.</summary>
    public class Appliance
    {
        public string Id { get; set; }
        public string SecurityCode { get; set; }
        public string BLEIdentifier { get; set; }
        public string ProductModelName { get; set; }
        public bool Online { get; set; } = true;
        public string FriendlyName;
        public Guid? ZoneId;
    }

    public record Period(Guid ScheduleId, short DayOfWeek, short StartTime, short Mode);

    public class Schedule
    {
        public Guid Id = Guid.NewGuid();
        public Guid? SiteId;
        public string ScheduleName, ScheduleDescription;
        public bool IsDefault;
        public List<Period> Periods = new List<Period>();
    }

    public class Note
    {
        public string Id = Guid.NewGuid().ToString(), RecipientEmail, SenderId, NType, NSubtype, Title, Content, SenderFirstName, SenderLastName;
        public Guid SiteId;
        public DateTime CreatedOn = DateTime.UtcNow;
        public bool IsRead;
    }

    public class Store
    {
        public readonly List<Account> Accounts = new List<Account>();
        public readonly List<Site> Sites = new List<Site>();
        public readonly List<Zone> Zones = new List<Zone>();
        public readonly List<Appliance> Appliances;
        public readonly List<Schedule> Schedules = new List<Schedule>();
        public readonly List<Note> Notes = new List<Note>();
        public readonly Dictionary<string, (string UserId, string Handle)> Registrations = new Dictionary<string, (string, string)>();
        /// <summary>Push messages waiting for the phone with each handle (the data keys Firebase delivers).</summary>
        public readonly Dictionary<string, List<Dictionary<string, string>>> Pushes = new();
        public readonly List<string> Commands = new List<string>();
        public readonly Schedule Default;

        public Store(string appliancesFile)
        {
            Appliances = JsonSerializer.Deserialize<List<Appliance>>(File.ReadAllText(appliancesFile));
            Default = new Schedule { ScheduleName = "Default24", ScheduleDescription = "Comfort all day", IsDefault = true };
            Default.Periods = Week(Default.Id, (0, 2));
            Schedules.Add(Default);
        }

        /// <summary>One period list for all seven days (0 = Monday) from (start minute, mode) pairs.</summary>
        public static List<Period> Week(Guid scheduleId, params (short Start, short Mode)[] day) =>
            Enumerable.Range(0, 7).SelectMany(d => day.Select(p => new Period(scheduleId, (short)d, p.Start, p.Mode))).ToList();

        public Account Find(string email) => Accounts.FirstOrDefault(a => string.Equals(a.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        public IEnumerable<Site> SitesOf(Account me) => Sites.Where(s => s.OwnerId == me.Id || s.Members.Contains(me.Id));

        /// <summary>The site if the user may use it: 410 when it no longer exists, 403 when the user has no (owner's) access.</summary>
        public Site SiteFor(Account me, Guid id, bool owner = false)
        {
            var site = Sites.FirstOrDefault(s => s.Id == id) ?? throw new ApiError(410, "Site no longer exists");
            if (site.OwnerId != me.Id && (owner || !site.Members.Contains(me.Id)))
                throw new ApiError(403, "No access to site");
            return site;
        }

        public Zone ZoneFor(Site site, Guid id) =>
            Zones.FirstOrDefault(z => z.Id == id && z.SiteId == site.Id) ?? throw new ApiError(410, "Zone no longer exists");

        public IEnumerable<Appliance> In(Zone zone) => Appliances.Where(a => a.ZoneId == zone.Id);

        public Site SiteOf(Appliance a) => Sites.FirstOrDefault(s => s.Id == Zones.FirstOrDefault(z => z.Id == a.ZoneId)?.SiteId);

        public void Notify(string email, Account sender, Site site, string type, string subtype, string title, string content)
        {
            Notes.Add(new Note
            {
                RecipientEmail = email.ToLowerInvariant(), SenderId = sender?.Id, SenderFirstName = sender?.FirstName ?? "",
                SenderLastName = sender?.LastName ?? "", SiteId = site?.Id ?? Guid.Empty, NType = type, NSubtype = subtype,
                Title = title, Content = content
            });
            var to = Find(email);
            foreach (var r in Registrations.Values.Where(r => to != null && r.UserId == to.Id))
                (Pushes.TryGetValue(r.Handle, out var queue) ? queue : Pushes[r.Handle] = new()).Add(new() { ["title"] = title, ["body"] = content, ["type"] = type, ["subtype"] = subtype });
        }

        /// <summary>Sends a command to the appliances of the zones; 504 when none of them replies.</summary>
        public object Command(Site site, IEnumerable<Zone> zones, string command)
        {
            var targets = zones.SelectMany(In).ToList();
            foreach (var a in targets)
            {
                Commands.Add($"{DateTime.UtcNow:O} {a.Id} {command} {(a.Online ? "ok" : "no reply")}");
                Console.WriteLine("command " + Commands[^1]);
            }
            if (targets.Count > 0 && targets.All(a => !a.Online))
                throw new ApiError(504, "Appliance did not reply");
            return new
            {
                SiteId = site.Id, DatabaseUpdated = true,
                DirectApplianceCommandResults = targets.Select(a => new { ApplianceId = a.Id, Result = a.Online ? "Success" : "NoReply", IsException = !a.Online })
            };
        }

        /// <summary>Sets a zone's mode: Timed modes (3, 6, 9) last until the given UTC time, Now modes (1, 4, 7) until the schedule's next change.</summary>
        public void SetMode(Site site, Zone zone, short mode, DateTime? until)
        {
            var s = zone.Setting;
            s.CurrentMode = mode;
            s.OverrideDateTo = mode == 3 || mode == 6 || mode == 9 ? until : null;
            s.NowUntil = mode == 1 || mode == 4 || mode == 7 ? NextChange(site, ScheduleOf(zone)) : null;
        }

        /// <summary>An override whose end has passed falls back to following the schedule.</summary>
        public void Expire(Zone zone)
        {
            var s = zone.Setting;
            if ((s.OverrideDateTo ?? s.NowUntil) < DateTime.UtcNow)
            {
                s.CurrentMode = 0;
                s.OverrideDateTo = s.NowUntil = null;
            }
        }

        public Schedule ScheduleOf(Zone zone) => Schedules.FirstOrDefault(s => s.Id == zone.Setting.ScheduleId) ?? Default;

        static DateTime? NextChange(Site site, Schedule schedule)
        {
            try
            {
                var tz = TimeZoneInfo.FindSystemTimeZoneById(site.TimeZoneName ?? "UTC");
                var local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, tz);
                int day = ((int)local.DayOfWeek + 6) % 7, now = day * 1440 + (int)local.TimeOfDay.TotalMinutes;
                var starts = schedule.Periods.Select(p => p.DayOfWeek * 1440 + p.StartTime).OrderBy(x => x).ToList();
                if (starts.Count == 0)
                    return null;
                var next = starts.FirstOrDefault(x => x > now, starts[0] + 7 * 1440);
                return TimeZoneInfo.ConvertTimeToUtc(local.Date.AddMinutes(next - day * 1440), tz);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Deletes a site with its zones and schedules; its appliances become free and its users are told.</summary>
        public void DeleteSite(Site site, Account by)
        {
            foreach (var zone in Zones.Where(z => z.SiteId == site.Id).ToList())
                DeleteZone(zone);
            Schedules.RemoveAll(s => s.SiteId == site.Id);
            Notes.RemoveAll(n => n.SiteId == site.Id && n.NSubtype == "SiteAccessInvitation");
            foreach (var member in Accounts.Where(a => site.Members.Contains(a.Id)))
                Notify(member.Email, by, site, "General", "SiteDeleted", "Site deleted", $"{site.Name} has been deleted by its owner.");
            Sites.Remove(site);
        }

        public void DeleteZone(Zone zone)
        {
            foreach (var a in In(zone).ToList())
                a.ZoneId = null;
            Zones.Remove(zone);
        }
    }
}
