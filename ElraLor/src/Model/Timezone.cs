/*
 * Time zone entry with an id, a display name and a zone string.
 */
using System;

namespace ElraLor.Model
{
    public class Timezone
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string TimeZone { get; set; }
    }
}
