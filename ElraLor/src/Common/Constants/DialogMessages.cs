/*
 * Builds a catalogue of ready-made DialogMessage objects, one public field for each situation:
 * sign-out, failed adds, renames, deletes and updates, location, camera and Bluetooth prompts,
 * user invites, and delete or overwrite confirmations. Each field initializer copies localized
 * strings from LanguageResources into Title, Detail and the button captions. It then sets an image
 * name, which buttons are visible and, for some dialogs, a coloured bold second button or a rule
 * against closing on a background tap. Nothing here shows a dialog, waits for an answer or decides
 * what a button does. All of that belongs to whatever code reads these fields and hands them to a
 * dialog.
 */
using ElraLor.Model;
using ElraLor.Resx;

namespace ElraLor.Common.Constants
{
    /// <summary>
    /// Has no constructor body and no methods, so constructing it only runs the field initializers
    /// in declaration order, each allocating one DialogMessage. The resource strings are read at
    /// that moment and kept. A later change in what LanguageResources returns is seen only by a
    /// DialogMessages created after the change. The fields are neither static nor readonly, so two
    /// instances hold separate objects, and a field can be reassigned after construction. If
    /// callers alter the objects, the change is seen by every later reader of the same instance.
    /// </summary>
    public class DialogMessages
    {
        /// <summary>
        /// Two-button prompt with the cancel caption on Button1 and the sign-out caption on
        /// Button2. The object ties no action to either button, so code that reads the choice must
        /// treat Button2 as "sign out"; swapping the captions would invert what the user picks. It
        /// uses the same image name as the error notices below.
        /// </summary>
        public DialogMessage SignOut = new DialogMessage
        {
            Title = LanguageResources.SignOutTitle,
            Detail = LanguageResources.SignOutMessage,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.SignOut
        };

        /// <summary>
        /// Leaves ImageSource unset and sets CloseWhenBackgroundIsClicked to false, so a tap
        /// outside the dialog is not meant to dismiss it; the user must pick Not now or Settings.
        /// Button2 is bold and uses a colour string that appears again on the other two
        /// Settings-style buttons and on SiteAccess_Granted. The literal is repeated, not shared,
        /// so a colour change means editing each copy.
        /// </summary>
        public DialogMessage AddSite_EnableLocationServices = new DialogMessage
        {
            Title = LanguageResources.EnableLocationServicesTitle,
            Detail = LanguageResources.EnableLocationServicesDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.NotNow,
            Button2Visible = true,
            Button2Text = LanguageResources.Settings,
            Button2TextColor = "#FF4D3A83",
            Button2IsBold = true,
            CloseWhenBackgroundIsClicked = false
        };

        /// <summary>
        /// Identical to AddSite_EnableLocationServices except for Detail, which reads the
        /// appliance-specific text. The two are separate objects, so a change to the buttons,
        /// colour or background rule must be made in both to keep them alike.
        /// </summary>
        public DialogMessage AddAppliance_EnableLocationServices = new DialogMessage
        {
            Title = LanguageResources.EnableLocationServicesTitle,
            Detail = LanguageResources.EnableLocationServicesDetailAddAppliance,
            Button1Visible = true,
            Button1Text = LanguageResources.NotNow,
            Button2Visible = true,
            Button2Text = LanguageResources.Settings,
            Button2TextColor = "#FF4D3A83",
            Button2IsBold = true,
            CloseWhenBackgroundIsClicked = false
        };

        /// <summary>
        /// Button1 carries the no/try-again caption and Button2 the yes/continue caption, so the
        /// affirmative answer is again Button2. Background dismissal is off, so a tap outside does
        /// not count as either answer.
        /// </summary>
        public DialogMessage AddSite_UnableToGetLocation = new DialogMessage
        {
            Title = LanguageResources.UnableToGetLocationTitle,
            Detail = LanguageResources.UnableToGetLocationDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.NoTryAgainUppercase,
            Button2Visible = true,
            Button2Text = LanguageResources.YesContinueUppercase,
            CloseWhenBackgroundIsClicked = false
        };

        /// <summary>
        /// A single-button notice: Button2Visible is not set here. Whether a second button shows
        /// therefore rests on DialogMessage's own default, as does every property a field leaves
        /// out, such as the image and the background rule.
        /// </summary>
        public DialogMessage AddSite_CouldNotOpenLocationSettingsPage = new DialogMessage
        {
            Title = LanguageResources.UnableToOpenLocationSettingsTitle,
            Detail = LanguageResources.UnableToOpenLocationSettingsDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            CloseWhenBackgroundIsClicked = false
        };

        /// <summary>
        /// Shares Title and every button setting with ConfirmCancel further down; only Detail
        /// differs, reading the add-site cancel text. No is Button1 and Yes is Button2, so Button2
        /// confirms leaving the flow.
        /// </summary>
        public DialogMessage AddSite_ConfirmCancelAddProcess = new DialogMessage
        {
            Title = LanguageResources.AreYouSureTitle,
            Detail = LanguageResources.AreYouSureCancelAddSiteDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.NoUppercase,
            Button2Visible = true,
            Button2Text = LanguageResources.YesUppercase
        };

        /// <summary>
        /// Button1 is the discard caption and Button2 the save caption. Button2 is bold and takes
        /// the colour string also used by the move-appliance and overwrite-schedule prompts, which
        /// sets saving apart from discarding. No image and no background rule are set.
        /// </summary>
        public DialogMessage Schedule_UnsavedChanges = new DialogMessage
        {
            Title = LanguageResources.UnsavedScheduleChanges,
            Detail = LanguageResources.UnsavedScheduleChangesDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.DiscardChanges,
            Button2Visible = true,
            Button2Text = LanguageResources.SaveChanges,
            Button2TextColor = "#FF72246C",
            Button2IsBold = true
        };

        /// <summary>
        /// Failure notices from here on mostly share one shape: a localized title and detail,
        /// ImageSource set to the same error image name, and only Button1 with the uppercase OK
        /// caption. The image name is a repeated literal, so renaming that asset means updating
        /// every field that names it.
        /// </summary>
        public DialogMessage AddSite_ErrorOccurredAddingSite = new DialogMessage
        {
            Title = LanguageResources.CouldNotAddSite,
            Detail = LanguageResources.SomethingWentWrongAddingSiteDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase

        };

        /// <summary>
        /// Same shape as the add-site failure but with the rename title and detail. Add and rename
        /// failures are separate objects, so each can show its own Detail without changing the
        /// other.
        /// </summary>
        public DialogMessage AddSite_ErrorOccurredRenamingSite = new DialogMessage
        {
            Title = LanguageResources.CouldNotRenameSite,
            Detail = LanguageResources.SomethingWentWrongRenamingSiteDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Shown for a failed schedule add. It has the single-OK shape, so the dialog offers no
        /// retry button; any retry has to come from the screen that shows it.
        /// </summary>
        public DialogMessage AddSchedule_ErrorOccurredAddingSchedule = new DialogMessage
        {
            Title = LanguageResources.CouldNotAddSchedule,
            Detail = LanguageResources.SomethingWentWrongAddingScheduleDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase

        };

        /// <summary>
        /// Carries only the text for a period whose start time is already taken. No comparison of
        /// times happens here, so the rule for what counts as a duplicate lives in the code that
        /// picks this message.
        /// </summary>
        public DialogMessage AddSchedulePeriod_StartTimeAlreadyExists = new DialogMessage
        {
            Title = LanguageResources.StartTimeAlreadyExists,
            Detail = LanguageResources.StartTimeAlreadyExistsDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Single-OK error notice for an attempt to edit the first period's start time. Like the
        /// notice above, it holds wording only and enforces nothing itself.
        /// </summary>
        public DialogMessage EditSchedulePeriod_CannotEditStartTimeOfFirstPeriod = new DialogMessage
        {
            Title = LanguageResources.CannotEditStartTimeOfFirstPeriod,
            Detail = LanguageResources.CannotEditStartTimeOfFirstPeriodDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Generic cancel confirmation: No on Button1, Yes on Button2. It has no image and no
        /// Button2 colour, unlike the delete confirmations, so it is styled by DialogMessage's
        /// defaults.
        /// </summary>
        public DialogMessage ConfirmCancel = new DialogMessage
        {
            Title = LanguageResources.AreYouSureTitle,
            Detail = LanguageResources.AreYouSureYouWantToCancel,
            Button1Visible = true,
            Button1Text = LanguageResources.NoUppercase,
            Button2Visible = true,
            Button2Text = LanguageResources.YesUppercase
        };

        /// <summary>
        /// Button2's caption confirms the deletion, and its colour string matches the one on the
        /// site, account, appliance and zone delete confirmations, so destructive choices look
        /// alike. Unlike those four, it sets no ImageSource.
        /// </summary>
        public DialogMessage ConfirmDeleteSchedule = new DialogMessage
        {
            Title = LanguageResources.DeleteSchedule,
            Detail = LanguageResources.AreYouSureYouWantToDeleteTheSchedule,
            Button1Visible = true,
            Button1Text = LanguageResources.NoUppercase,
            Button2Visible = true,
            Button2Text = LanguageResources.YesDeleteUppercase,
            Button2TextColor="#FFE4385C",
            Button2IsBold=true
        };

        /// <summary>
        /// Error notice for an add attempt with no ID, using the shared error image and a single OK
        /// button.
        /// </summary>
        public DialogMessage Add_NoID = new DialogMessage
        {
            Title = LanguageResources.NoID,
            Detail = LanguageResources.NoIDDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// The pin counterpart of Add_NoID, identical in shape and differing only in the two
        /// resources it reads.
        /// </summary>
        public DialogMessage Add_NoPin = new DialogMessage
        {
            Title = LanguageResources.NoPin,
            Detail = LanguageResources.NoPinDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// The four name-already-exists notices (site, schedule, appliance, zone) differ only in
        /// the resource pairs they read. A change to the button or image of one should be repeated
        /// in the others to keep them consistent.
        /// </summary>
        public DialogMessage SiteNameAlreadyExists = new DialogMessage
        {
            Title = LanguageResources.SiteNameAlreadyExistsTitle,
            Detail = LanguageResources.SiteNameAlreadyExistsDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Duplicate-name notice for schedules. It holds text only; the uniqueness test is made by
        /// whoever chooses this message.
        /// </summary>
        public DialogMessage ScheduleNameAlreadyExists = new DialogMessage
        {
            Title = LanguageResources.ScheduleNameAlreadyExistsTitle,
            Detail = LanguageResources.ScheduleNameAlreadyExistsDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Duplicate-name notice for appliances, same single-OK error shape as the site and
        /// schedule versions.
        /// </summary>
        public DialogMessage ApplianceNameAlreadyExists = new DialogMessage
        {
            Title = LanguageResources.ApplianceNameAlreadyExistsTitle,
            Detail = LanguageResources.ApplianceNameAlreadyExistsDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Duplicate-name notice for zones, named with the AddZone_ prefix, though its fields match
        /// the three unprefixed duplicate-name notices.
        /// </summary>
        public DialogMessage AddZone_ZoneNameAlreadyExists = new DialogMessage
        {
            Title = LanguageResources.ZoneNameAlreadyExistsTitle,
            Detail = LanguageResources.ZoneNameAlreadyExistsDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure notice for adding a zone. Its detail comes from CouldNotAddZoneDetail rather
        /// than one of the SomethingWentWrong resources.
        /// </summary>
        public DialogMessage AddZone_ErrorOccurredAddingZone = new DialogMessage
        {
            Title = LanguageResources.CouldNotAddZone,
            Detail = LanguageResources.CouldNotAddZoneDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure notice for renaming a zone, paired with AddZone_ErrorOccurredAddingZone and
        /// built the same way.
        /// </summary>
        public DialogMessage AddZone_ErrorOccurredRenamingZone = new DialogMessage
        {
            Title = LanguageResources.CouldNotRenameZone,
            Detail = LanguageResources.CouldNotRenameZoneDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Single-OK failure notice for an ownership transfer. There is no confirmation variant
        /// here, so any prompt before the transfer comes from elsewhere.
        /// </summary>
        public DialogMessage ErrorOccurredTransferringOwnership = new DialogMessage
        {
            Title = LanguageResources.CouldNotTransferOwnership,
            Detail = LanguageResources.SomethingWentWrongTransferringOwnershipDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Generic failure notice for inviting a user. The three more specific invite notices below
        /// cover the known refusal cases, each with its own text.
        /// </summary>
        public DialogMessage AddUser_ErrorOccurred = new DialogMessage
        {
            Title = LanguageResources.CouldNotInviteUser,
            Detail = LanguageResources.SomethingWentWrongInvitingUser,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Invite refusal shown when the current user already has access; same shape as the generic
        /// invite failure.
        /// </summary>
        public DialogMessage AddUser_YouAlreadyHaveAccess = new DialogMessage
        {
            Title = LanguageResources.YouAlreadyHaveAccess,
            Detail = LanguageResources.YouAlreadyHaveAccessDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Invite refusal for an invite that is still pending, again single-OK with the error
        /// image.
        /// </summary>
        public DialogMessage AddUser_InviteAlreadyPending = new DialogMessage
        {
            Title = LanguageResources.InviteAlreadyPending,
            Detail = LanguageResources.InviteAlreadyPendingDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Invite refusal for when the invited user already has access, as opposed to the current
        /// user in AddUser_YouAlreadyHaveAccess.
        /// </summary>
        public DialogMessage AddUser_UserAlreadyHasAccess = new DialogMessage
        {
            Title = LanguageResources.UserAlreadyHasAccess,
            Detail = LanguageResources.UserAlreadyHasAccessDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Unlike the other delete confirmations, this one uses the mixed-case Cancel and Delete
        /// captions, shows the error image, and sets no Button2 colour or bold. Button2 is
        /// therefore drawn with DialogMessage's default styling even though it confirms a deletion.
        /// </summary>
        public DialogMessage DeleteUser = new DialogMessage
        {
            Title = LanguageResources.Delete,
            Detail = LanguageResources.DeleteUserConfirmation,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible=true,
            Button2Text= LanguageResources.Delete
        };

        /// <summary>
        /// Failure notice for answering an invite, whether the answer was accept or decline; the
        /// object does not tell them apart.
        /// </summary>
        public DialogMessage CouldNotSendInviteResponse = new DialogMessage
        {
            Title = LanguageResources.CouldNotSendInviteResponse,
            Detail = LanguageResources.SomethingWentWrongSendingInviteResponse,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Shown when the invite being answered is gone. It is separate from
        /// CouldNotSendInviteResponse so the user sees a specific reason rather than a generic
        /// failure.
        /// </summary>
        public DialogMessage InviteNoLongerExists = new DialogMessage
        {
            Title = LanguageResources.InviteNoLongerExists,
            Detail = LanguageResources.InviteNoLongerExistsDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure notice for deleting notifications, reusing the standard single-OK error shape.
        /// </summary>
        public DialogMessage CouldNotDeleteNotifications = new DialogMessage
        {
            Title = LanguageResources.CouldNotDeleteNotifications,
            Detail = LanguageResources.SomethingWentWrongDeletingNotifications,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// The schedule delete, copy and update failures are three objects with the same shape and
        /// different resource pairs, so each operation can report its own wording.
        /// </summary>
        public DialogMessage CouldNotDeleteSchedule = new DialogMessage
        {
            Title = LanguageResources.CouldNotDeleteSchedule,
            Detail = LanguageResources.SomethingWentWrongDeletingSchedule,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure notice for copying a schedule, the counterpart of
        /// OverwriteSchedule_Confirmation, which asks before the copy.
        /// </summary>
        public DialogMessage CouldNotCopySchedule = new DialogMessage
        {
            Title = LanguageResources.CouldNotCopySchedule,
            Detail = LanguageResources.SomethingWentWrongCopyingSchedule,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure notice for updating a schedule, same shape as the delete and copy failures.
        /// </summary>
        public DialogMessage CouldNotUpdateSchedule = new DialogMessage
        {
            Title = LanguageResources.CouldNotUpdateSchedule,
            Detail = LanguageResources.SomethingWentWrongUpdatingSchedule,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Error notice for an appliance ID that was rejected. The title reads the shared InvalidID
        /// resource, while the detail is appliance-specific.
        /// </summary>
        public DialogMessage AddAppliance_InvaidApplianceID = new DialogMessage
        {
            Title = LanguageResources.InvalidID,
            Detail = LanguageResources.InvalidApplianceIDDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Breaks from the error shape: a different image name and a single button whose caption
        /// points to the appliance list instead of OK. What pressing it does is decided by the
        /// caller, since only the caption is set here.
        /// </summary>
        public DialogMessage AddAppliance_ApplianceAreadyInDifferentZone = new DialogMessage
        {
            Title = LanguageResources.ApplianceAlreadyAdded,
            Detail = LanguageResources.ApplianceAlreadyAddedDifferentZoneDetail,
            ImageSource = "gr_whatzone",
            Button1Visible = true,
            Button1Text = LanguageResources.CheckApplianceListUppercase
        };

        /// <summary>
        /// Same title as the different-zone case, but with another image and a button caption
        /// offering to add another appliance. Code showing either dialog must map Button1 to the
        /// action its caption promises.
        /// </summary>
        public DialogMessage AddAppliance_ApplianceAreadyToDifferentSite = new DialogMessage
        {
            Title = LanguageResources.ApplianceAlreadyAdded,
            Detail = LanguageResources.ApplianceAlreadyAddedDifferentSiteDetail,
            ImageSource = "gr_pop_hub",
            Button1Visible = true,
            Button1Text = LanguageResources.AddAnotherApplianceUppercase
        };

        /// <summary>
        /// Standard failure notice for adding an appliance, used when no more specific appliance
        /// message applies.
        /// </summary>
        public DialogMessage AddAppliance_ErrorOccurredAddingAppliance = new DialogMessage
        {
            Title = LanguageResources.CouldNotAddAppliance,
            Detail = LanguageResources.CouldNotAddApplianceDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure notice for renaming an appliance. It has no AddAppliance_ prefix, though it is
        /// built like the add failure above.
        /// </summary>
        public DialogMessage ErrorOccurredRenamingAppliance = new DialogMessage
        {
            Title = LanguageResources.CouldNotRenameAppliance,
            Detail = LanguageResources.SomethingWentWrongRenamingApplianceDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase

        };

        /// <summary>
        /// Mirrors the location-services prompts (Not now / Settings, same colour and bold) but
        /// leaves CloseWhenBackgroundIsClicked unset. Background taps therefore follow
        /// DialogMessage's default instead of being blocked as they are for location.
        /// </summary>
        public DialogMessage PleaseEnableCameraPermissions = new DialogMessage
        {
            Title = LanguageResources.PermissionsRequiredTitle,
            Detail = LanguageResources.CameraPermissionsRequiredDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.NotNow,
            Button2Visible = true,
            Button2Text = LanguageResources.Settings,
            Button2TextColor = "#FF4D3A83",
            Button2IsBold = true
        };

        /// <summary>
        /// The Bluetooth error dialogs share this title and the hub-error image name. ErrorBLE
        /// offers OK, while the timeout and start-scan versions put a try-again caption on their
        /// only button.
        /// </summary>
        public DialogMessage ErrorBLE = new DialogMessage()
        {
            Title = LanguageResources.CantConnectToApplianceBLETitle,
            Detail = LanguageResources.CantConnectToApplianceBLEDetail,
            ImageSource = "gr_pop_hub_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
        };

        /// <summary>
        /// Scan-timeout variant. Its single button reads try again, so the code showing it has to
        /// start a new attempt when Button1 is chosen if the caption is to hold true.
        /// </summary>
        public DialogMessage ErrorBLETimeout = new DialogMessage()
        {
            Title = LanguageResources.CantConnectToApplianceBLETitle,
            Detail = LanguageResources.CantConnectToApplianceBLEScanTimeout,
            ImageSource = "gr_pop_hub_error",
            Button1Visible = true,
            Button1Text = LanguageResources.TryAgainUppercase,
        };

        /// <summary>
        /// Start-scan failure variant, the same as the timeout case except for Detail; both end
        /// with a trailing comma after the last property, which C# allows.
        /// </summary>
        public DialogMessage ErrorBLEStartScanError = new DialogMessage()
        {
            Title = LanguageResources.CantConnectToApplianceBLETitle,
            Detail = LanguageResources.CantConnectToApplianceBLEStartScanError,
            ImageSource = "gr_pop_hub_error",
            Button1Visible = true,
            Button1Text = LanguageResources.TryAgainUppercase,
        };

        /// <summary>
        /// Has no image and one button whose caption asks the user to turn Bluetooth on. Turning it
        /// on is left to the caller, because the object carries no action.
        /// </summary>
        public DialogMessage BLEPleaseEnableBluetooth = new DialogMessage()
        {
            Title = LanguageResources.TurnOnYourBluetoothTitle,
            Detail = LanguageResources.TurnOnYourBluetoothDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.TurnBluetoothOnUppercase,
        };

        /// <summary>
        /// The only Bluetooth error that sets CloseWhenBackgroundIsClicked to false, so its OK
        /// button is the intended way out.
        /// </summary>
        public DialogMessage BLECantConnectToAppliance = new DialogMessage()
        {
            Title = LanguageResources.CantConnectToApplianceBLETitle,
            Detail = LanguageResources.CantConnectToApplianceDetail,
            ImageSource = "gr_pop_hub_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            CloseWhenBackgroundIsClicked = false
        };

        /// <summary>
        /// DeleteSite_Confirmation and DeleteSite_Confirmation_Secondary are the same except for
        /// Detail, so the two can be shown at different points with different wording. Button2 is
        /// the destructive choice, bold and in the shared delete colour.
        /// </summary>
        public DialogMessage DeleteSite_Confirmation = new DialogMessage
        {
            Title = LanguageResources.DeleteSiteTitle,
            Detail = LanguageResources.DeleteSiteDetail,
            ImageSource = "gr_adv",
            Button1Visible = true,
            Button1Text = LanguageResources.CancelUppercase,
            Button2Visible = true,
            Button2Text = LanguageResources.YesDeleteUppercase,
            Button2TextColor = "#FFE4385C",
            Button2IsBold = true
        };

        /// <summary>
        /// Secondary site-delete prompt; every field except Detail matches DeleteSite_Confirmation,
        /// so edits to one should normally be copied to the other.
        /// </summary>
        public DialogMessage DeleteSite_Confirmation_Secondary = new DialogMessage
        {
            Title = LanguageResources.DeleteSiteTitle,
            Detail = LanguageResources.DeleteSiteDetailSecondary,
            ImageSource = "gr_adv",
            Button1Visible = true,
            Button1Text = LanguageResources.CancelUppercase,
            Button2Visible = true,
            Button2Text = LanguageResources.YesDeleteUppercase,
            Button2TextColor = "#FFE4385C",
            Button2IsBold = true
        };

        /// <summary>
        /// Account deletion uses the same layout as the site and appliance delete prompts: cancel
        /// on Button1, a bold delete confirmation on Button2.
        /// </summary>
        public DialogMessage DeleteAccount_Confirmation = new DialogMessage
        {
            Title = LanguageResources.DeleteAccount,
            Detail = LanguageResources.DeleteAccountConfirmation,
            ImageSource = "gr_adv",
            Button1Visible = true,
            Button1Text = LanguageResources.CancelUppercase,
            Button2Visible = true,
            Button2Text = LanguageResources.YesDeleteUppercase,
            Button2TextColor = "#FFE4385C",
            Button2IsBold = true
        };

        /// <summary>
        /// Single-appliance delete confirmation, built like DeleteSite_Confirmation but with the
        /// appliance title and detail.
        /// </summary>
        public DialogMessage DeleteAppliance_Confirmation = new DialogMessage
        {
            Title = LanguageResources.DeleteApplianceTitle,
            Detail = LanguageResources.DeleteApplianceDetail,
            ImageSource = "gr_adv",
            Button1Visible = true,
            Button1Text = LanguageResources.CancelUppercase,
            Button2Visible = true,
            Button2Text = LanguageResources.YesDeleteUppercase,
            Button2TextColor = "#FFE4385C",
            Button2IsBold = true
        };

        /// <summary>
        /// Here Button1 deletes the appliances and Button2 moves them to another zone, so neither
        /// button is a plain cancel, and code reading the choice must not treat Button1 as "do
        /// nothing". The title appends a literal question mark to a resource value, so a value such
        /// as "Move appliances" becomes "Move appliances?"; the mark itself is not localized.
        /// </summary>
        public DialogMessage DeleteAppliances_Confirmation = new DialogMessage
        {
            Title = LanguageResources.MoveAppliances + "?",
            Detail = LanguageResources.DeletingAppliancesDetail,
            ImageSource = "gr_adv",
            Button1Visible = true,
            Button1Text = LanguageResources.DeleteTheAppliances,
            Button2Visible = true,
            Button2Text = LanguageResources.MoveToAnotherZone,
            Button2TextColor = "#FF72246C",
            Button2IsBold = true
        };

        /// <summary>
        /// Asks before a schedule is copied over others. Button1 cancels and Button2 continues,
        /// bold and in the same colour as the move and save choices.
        /// </summary>
        public DialogMessage OverwriteSchedule_Confirmation = new DialogMessage
        {
            Title = LanguageResources.AreYouSureTitle,
            Detail = LanguageResources.ConfirmCopyScheduleToSchedules,
            ImageSource = "gr_adv",
            Button1Visible = true,
            Button1Text = LanguageResources.NoCancelUppercase,
            Button2Visible = true,
            Button2Text = LanguageResources.YesContinueUppercase,
            Button2TextColor = "#FF72246C",
            Button2IsBold = true
        };

        /// <summary>
        /// Single-appliance form of DeleteAppliances_Confirmation: the same button order, with
        /// delete on Button1 and move on Button2, and the same appended question mark.
        /// </summary>
        public DialogMessage DeleteAppliancesSingle_Confirmation = new DialogMessage
        {
            Title = LanguageResources.MoveAppliance + "?",
            Detail = LanguageResources.DeletingAppliancesSingleDetail,
            ImageSource = "gr_adv",
            Button1Visible = true,
            Button1Text = LanguageResources.DeleteTheAppliance,
            Button2Visible = true,
            Button2Text = LanguageResources.MoveToAnotherZone,
            Button2TextColor = "#FF72246C",
            Button2IsBold = true
        };

        /// <summary>
        /// Button2 reuses the DeleteZone resource that also fills Title, so the title and confirm
        /// caption always read the same; Button1 uses the mixed-case Cancel.
        /// </summary>
        public DialogMessage DeleteZone_Confirmation = new DialogMessage
        {
            Title = LanguageResources.DeleteZone,
            Detail = LanguageResources.DeleteZoneDetail,
            ImageSource = "gr_adv",
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.DeleteZone,
            Button2TextColor = "#FFE4385C",
            Button2IsBold = true
        };

        /// <summary>
        /// Failure notice for a site delete, shown with the standard error image and OK.
        /// </summary>
        public DialogMessage DeleteSite_Error = new DialogMessage
        {
            Title = LanguageResources.CouldNotDeleteSite,
            Detail = LanguageResources.DeleteSiteError,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure notice for an account delete, same single-OK shape.
        /// </summary>
        public DialogMessage DeleteAccount_Error = new DialogMessage
        {
            Title = LanguageResources.CouldNotDeleteAccount,
            Detail = LanguageResources.CouldNotDeleteAccountDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Zone delete failure. DeleteZoneButAppliancesMoved_Error below shares this title but
        /// reads a different Detail, so the user can tell the two outcomes apart.
        /// </summary>
        public DialogMessage DeleteZone_Error = new DialogMessage
        {
            Title = LanguageResources.CouldNotDeleteZone,
            Detail = LanguageResources.DeleteZoneError,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure notice for removing a user, the error counterpart of the DeleteUser
        /// confirmation.
        /// </summary>
        public DialogMessage DeleteUser_Error = new DialogMessage
        {
            Title = LanguageResources.CouldNotDeleteUser,
            Detail = LanguageResources.SomethingWentWrongDeletingUser,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Shares its title with DeleteZone_Error, while Detail reads
        /// AppliancesRemovedButZoneNotDeleted. Choosing between the two has to happen in the code
        /// that knows which steps succeeded.
        /// </summary>
        public DialogMessage DeleteZoneButAppliancesMoved_Error = new DialogMessage
        {
            Title = LanguageResources.CouldNotDeleteZone,
            Detail = LanguageResources.AppliancesRemovedButZoneNotDeleted,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure notice for an appliance delete, same shape as the other delete errors.
        /// </summary>
        public DialogMessage DeleteAppliance_Error = new DialogMessage
        {
            Title = LanguageResources.CouldNotDeleteAppliance,
            Detail = LanguageResources.SomethingWentWrongDeletingAppliance,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure notice for a temperature change, single OK with the error image.
        /// </summary>
        public DialogMessage ChangeTemperatureError = new DialogMessage
        {
            Title = LanguageResources.CouldNotUpdateTemperature,
            Detail = LanguageResources.SomethingWentWrongUpdatingTemperature,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Zone-schedule failures come in two objects: this one for one zone and
        /// ChangeScheduleForZonesError for several, each with its own title and detail.
        /// </summary>
        public DialogMessage ChangeZoneScheduleError = new DialogMessage
        {
            Title = LanguageResources.CouldNotChangeZoneSchedule,
            Detail = LanguageResources.SomethingWentWrongApplyingSchedule,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Several-zone form of the schedule change failure; only the resources differ from
        /// ChangeZoneScheduleError.
        /// </summary>
        public DialogMessage ChangeScheduleForZonesError = new DialogMessage
        {
            Title = LanguageResources.CouldNotChangeZonesSchedule,
            Detail = LanguageResources.SomethingWentWrongUpdatingScheduleForZones,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Appliance-zone failures likewise come as a single form here and a plural form below,
        /// with separate wording.
        /// </summary>
        public DialogMessage ChangeApplianceZoneError = new DialogMessage
        {
            Title = LanguageResources.CouldNotChangeApplianceZone,
            Detail = LanguageResources.SomethingWentWrongUpdatingZoneForAppliance,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Plural form of the appliance zone change failure, built the same as
        /// ChangeApplianceZoneError.
        /// </summary>
        public DialogMessage ChangeZoneForAppliancesError = new DialogMessage
        {
            Title = LanguageResources.CouldNotChangeAppliancesZone,
            Detail = LanguageResources.SomethingWentWrongUpdatingZoneForAppliances,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Text for an override end date that is not in the future. The date check itself is not
        /// made here; this object only carries the message.
        /// </summary>
        public DialogMessage OverrideEndDateShouldBeInTheFuture = new DialogMessage
        {
            Title = LanguageResources.InvalidUntilDateTitle,
            Detail = LanguageResources.InvalidUntilDateDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure notice for applying override changes, single OK with the error image.
        /// </summary>
        public DialogMessage ErrorApplyingOverride = new DialogMessage
        {
            Title = LanguageResources.CouldNotApplyOverrideChanges,
            Detail = LanguageResources.CouldNotApplyOverrideChangesDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure notice for a login attempt. It offers only OK, so there is no retry from the
        /// dialog.
        /// </summary>
        public DialogMessage ErrorLoggingIn = new DialogMessage
        {
            Title = LanguageResources.CouldNotLogIn,
            Detail = LanguageResources.CouldNotLoginDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// The multi- and single-notification delete confirmations share buttons: Cancel on Button1
        /// and Yes on Button2. Button2 is not coloured or bold here, unlike the other delete
        /// prompts.
        /// </summary>
        public DialogMessage DeleteNotification_Multi_Confirmation = new DialogMessage
        {
            Title = LanguageResources.DeleteNotifications,
            Detail = LanguageResources.DeleteMultiNotifications,
            ImageSource = "adv",
            Button1Visible = true,
            Button1Text = LanguageResources.CancelUppercase,
            Button2Visible = true,
            Button2Text = LanguageResources.YesUppercase
        };

        /// <summary>
        /// Single-notification form of the delete confirmation; only Title and Detail differ from
        /// the multi form.
        /// </summary>
        public DialogMessage DeleteNotification_Single_Confirmation = new DialogMessage
        {
            Title = LanguageResources.DeleteNotification,
            Detail = LanguageResources.DeleteSingleNotification,
            ImageSource = "adv",
            Button1Visible = true,
            Button1Text = LanguageResources.CancelUppercase,
            Button2Visible = true,
            Button2Text = LanguageResources.YesUppercase
        };

        /// <summary>
        /// Button1 is a plain OK acknowledgement and Button2 offers going to the sites screen, bold
        /// and in the Settings-button colour. Navigation happens only if the caller acts on
        /// Button2.
        /// </summary>
        public DialogMessage SiteAccess_Granted = new DialogMessage
        {
            Title = LanguageResources.SiteAccess,
            Detail = LanguageResources.SiteAccessGranted,
            ImageSource = "adv",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            Button2Visible = true,
            Button2Text = LanguageResources.GoToSites,
            Button2TextColor = "#FF4D3A83",
            Button2IsBold = true
        };

        /// <summary>
        /// Shown when a notification delete is requested with nothing selected. It holds text only;
        /// the empty-selection check belongs to the code that chooses this message.
        /// </summary>
        public DialogMessage Notifications_NothingSelectedToDelete = new DialogMessage
        {
            Title = LanguageResources.NoNotificationsSelected,
            Detail = LanguageResources.NoNotificationsSelectedDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

    }
}
