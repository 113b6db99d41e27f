/*
 * Each property returns a new list of InfoCard items for one setup or settings step, pairing an
 * image resource name with a localized title and text. Every read builds new objects, so changing
 * a card in a returned list does not affect the next read.
 */
using System.Collections.Generic;
using ElraLor.Model;
using ElraLor.Resx;

namespace ElraLor.Common.Constants
{
    /// <summary>
    /// Help cards shown by InfoCardPage. Each list is built on every read, so the texts follow
    /// the current language. CardLinkAddress is a relative navigation path opened by the page
    /// beneath.
    /// </summary>
    public static class InfoCardLists
    {
        /// <summary>
        /// Three cards. Only the last one has a link, with both its text and its address set,
        /// leading to PrivacyAndTermsPage.
        /// </summary>
        public static List<InfoCard> IntroCards => new List<InfoCard>
        {
            new InfoCard { ImageSource = "gr_success_hub", CardTitle = LanguageResources.AddZoneOrProduct, CardText = LanguageResources.WhatDoYouWantToAddToYourSite },
            new InfoCard { ImageSource = "gr_no_preset", CardTitle = LanguageResources.Schedules, CardText = LanguageResources.SchedulesPageSubtext },
            new InfoCard { ImageSource = "brisaro_logo_hub", CardTitle = LanguageResources.PrivacyTerms, CardText = LanguageResources.ByUsingElraLorYouAgreeToTheBrisaro, CardLinkText = LanguageResources.ViewFullTerms, CardLinkAddress = "PrivacyAndTermsPage" }
        };

        /// <summary>
        /// A single card explaining how to name a site.
        /// </summary>
        public static List<InfoCard> AddSiteInfoCards => new List<InfoCard>
        {
            new InfoCard { ImageSource = "gr_location", CardTitle = LanguageResources.SiteInformation, CardText = LanguageResources.NameYourSiteInstructions }
        };

        /// <summary>
        /// A single card explaining how to name a zone.
        /// </summary>
        public static List<InfoCard> AddZoneInfoCards => new List<InfoCard>
        {
            new InfoCard { ImageSource = "gr_whatzone", CardTitle = LanguageResources.CreateZoneTitle, CardText = LanguageResources.NameYourZoneInstructions }
        };

        /// <summary>
        /// Two cards: one helps the user find the appliance's code, and one explains how to scan
        /// it.
        /// </summary>
        public static List<InfoCard> AddZoneApplianceInfoCards => new List<InfoCard>
        {
            new InfoCard { ImageSource = "gr_hub_discovery", CardTitle = LanguageResources.HelpMeFindTheCode, CardText = LanguageResources.AddApplianceQRHelp },
            new InfoCard { ImageSource = "gr_pop_hub", CardTitle = LanguageResources.AddAppliance, CardText = LanguageResources.AddApplianceQRInstructions }
        };

        /// <summary>
        /// The same card as the second one in EditApplianceNetworkInfoCards.
        /// </summary>
        public static List<InfoCard> HelpAdvancedLanInfoCards => new List<InfoCard>
        {
            new InfoCard { ImageSource = "gr_adv", CardTitle = LanguageResources.AdvancedSettings, CardText = LanguageResources.LeaveTheFieldsBlankForDefaultValues }
        };

        /// <summary>
        /// The Wi-Fi card comes first, followed by the advanced-settings card that
        /// HelpAdvancedLanInfoCards shows on its own.
        /// </summary>
        public static List<InfoCard> EditApplianceNetworkInfoCards => new List<InfoCard>
        {
            new InfoCard { ImageSource = "ic_wifi_m", CardTitle = LanguageResources.WiFiSetup, CardText = LanguageResources.IfYourNetworkIsNotListedEnterItManually },
            new InfoCard { ImageSource = "gr_adv", CardTitle = LanguageResources.AdvancedSettings, CardText = LanguageResources.LeaveTheFieldsBlankForDefaultValues }
        };
    }
}
