/*
 * Describes one appliance with its zone, name, security code, BLE identifier, model and connection
 * flag. Only IsSelected goes through SetProperty, and FriendlyName is [Required].
 */
using System;
using System.ComponentModel.DataAnnotations;
using ElraLor.Common.Utils;
using ElraLor.Common.Validation;
using Newtonsoft.Json;

namespace ElraLor.Model
{
    public class DirectAppliance : ValidatableBase
    {
        public string Id { get; set; }

        /// <summary>
        /// Read and written through NullToDefaultConverter&lt;Guid&gt; instead of the default Guid
        /// handling in Newtonsoft.Json.
        /// </summary>
        [JsonConverter(typeof(NullToDefaultConverter<Guid>))]
        public Guid ZoneId { get; set; }

        private bool _IsSelected;

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { SetProperty(ref _IsSelected, value); }
        }

        [Required]
        public string FriendlyName { get; set; }
        public string SecurityCode { get; set; }
        public string BLEIdentifier { get; set; }
        public string ProductModelName { get; set; }
        public string ZoneName { get; set; }
        public bool IsConnected { get; set; }
    }
}
