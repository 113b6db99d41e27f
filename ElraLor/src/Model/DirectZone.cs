/*
 * Describes a zone in a site with its appliances, settings, icon, icon color and selection flag.
 * NumberOfAppliances and HasAppliances are derived from DirectAppliances, which starts as an empty
 * list, so they read 0 and false until appliances are added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ElraLor.Common.Constants;
using ElraLor.Common.Validation;

namespace ElraLor.Model
{
    public class DirectZone : ValidatableBase
    {
        public Guid Id { get; set; }

        [Required]
        public string ZoneName { get; set; }
        public string ZoneSubText { get; set; }
        public Guid SiteId { get; set; }

        private string _IconColor;
        private bool _IsSelected;
        private List<DirectAppliance> _DirectAppliances = new List<DirectAppliance>();
        /// <summary>
        /// Constants.ZoneIconList must be non-empty, because First throws on an empty sequence;
        /// here and in the Icon getter it supplies the default icon.
        /// </summary>
        private string _Icon = Constants.ZoneIconList.First();

        public List<DirectAppliance> DirectAppliances
        {
            get
            {
                return _DirectAppliances;
            }
            // After storing the list, also raises changes for NumberOfAppliances and
            // HasAppliances, which have no setters and are computed from it.
            set
            {
                SetProperty(ref _DirectAppliances, value);
                RaisePropertyChanged("NumberOfAppliances");
                RaisePropertyChanged("HasAppliances");
            }
        }

        public DirectZoneSetting DirectZoneSetting { get; set; }

        public string Icon
        {
            // A null or empty value set here still reads back as the first icon in the list.
            get { return string.IsNullOrEmpty(_Icon) ? Constants.ZoneIconList.First() : _Icon; }
            set { SetProperty(ref _Icon, value); }
        }

        public string IconColor
        {
            // Set directly rather than through SetProperty; a null or empty value reads as the
            // fixed default color string.
            get { return string.IsNullOrEmpty(_IconColor) ? "#FFE03676" : _IconColor; }
            set { _IconColor = value; }
        }

        public int NumberOfAppliances
        {
            get
            {
                return DirectAppliances != null ? DirectAppliances.Count : 0;
            }
        }

        public bool HasAppliances
        {
            get
            {
                return DirectAppliances != null && DirectAppliances.Count > 0;
            }
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { SetProperty(ref _IsSelected, value); }
        }
    }

}
