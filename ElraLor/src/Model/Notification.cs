/*
 * Notification record read from JSON, with read and selected flags that raise PropertyChanged so
 * bound views update. The computed properties derive display values from the raw fields: a sender
 * initial, whether the item counts as a system message, which text to show, a local long date and
 * a NotificationType chosen from NType and NSubtype. Only IsRead and IsSelected notify; the
 * computed values raise no events.
 */
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ElraLor.Model
{
    public class Notification : INotifyPropertyChanged
    {
        private bool _IsRead;
        private bool _IsSelected;

        public string Id { get; set; }
        public string RecipientId { get; set; }
        public string SenderId { get; set; }
        [JsonConverter(typeof(NullToDefaultConverter<Guid>))]
        public Guid SiteId { get; set; }
        public DateTime CreatedOn { get; set; }
        public string NType { get; set; }
        public string NSubtype { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string SenderFirstName { get; set; }
        public string SenderLastName { get; set; }
        public bool IsRead
        {
            get => _IsRead;
            set
            {
                _IsRead = value;
                NotifyPropertyChanged();
            }
        }
        public string NotificationDateToDisplay
        {
            get
            {
                var datetimeValue = CreatedOn;
                // ToLocalTime treats an Unspecified kind as UTC, and it applies the device time
                // zone, not the site's. The long date is formatted by the current culture.
                datetimeValue = datetimeValue.ToLocalTime();
                return datetimeValue.ToLongDateString();
            }
        }
        public bool IsSelected
        {
            get => _IsSelected;
            set
            {
                _IsSelected = value;
                NotifyPropertyChanged();
            }
        }

        public string Initial
        {
            get
            {
                // Upper-cased first letter of the sender's first name, or "?" when that name is
                // null or empty.
                if (!string.IsNullOrEmpty(SenderFirstName))
                {
                    return SenderFirstName.Substring(0, 1).ToUpper();

                }
                else
                {
                    return "?";
                }
            }
        }

        /// <summary>
        /// Invitations and invitation responses count as system only when no sender first name is
        /// set. Every other type, including a null NType, is system.
        /// </summary>
        public bool IsSystem
        {
            get
            {
                switch (NType)
                {
                    case "UserInvitation":
                        {
                            return string.IsNullOrEmpty(SenderFirstName);
                        }
                    case "UserInvitationResponse":
                        {
                            return string.IsNullOrEmpty(SenderFirstName);
                        }
                    default:
                        {
                            return true;
                        }
                }
            }
        }

        public string ListDisplayedText
        {
            get
            {
                // ForgetMe notifications show their title. All others, including a null subtype,
                // show the content.
                switch (NSubtype)
                {
                    case "ForgetMe":
                        {
                            return Title;
                        }
                    default:
                        {
                            return Content;
                        }
                }
            }
        }

        public NotificationType NotificationType
        {
            get
            {
                // A UserInvitation is a site invitation only for subtype SiteAccessInvitation and
                // otherwise a hub invitation. Unknown types are General.
                switch (NType)
                {
                    case "UserInvitation":
                        {
                            if (NSubtype == "SiteAccessInvitation")
                            {
                                return NotificationType.SiteInvitation;
                            }
                            return NotificationType.HubInvitation;
                        }
                    case "UserInvitationResponse":
                        {
                            return NotificationType.UserInvitationResponse;
                        }
                    default:
                        {
                            return NotificationType.General;
                        }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling setter's property name, so each setter raises its
        /// own name.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
