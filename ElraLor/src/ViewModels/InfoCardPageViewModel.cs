/*
 * Runs a paged card popup. The cards arrive as the "cardsList" navigation parameter, and the view
 * binds to InfoCards and Position. OnNavigatingTo resets the page to the first card and picks the
 * button label and skip visibility. ExecutePositionSelectedCommand recalculates those two values
 * whenever the view reports a new position. Next, Skip and Link all leave the popup through the
 * navigation service; only Link sends an "infoCardLink" value back to the previous page. Next,
 * Skip and Link clear the inherited CanNavigate flag while they run, so extra taps are ignored
 * until their finally block sets it back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ElraLor.Common.Constants;
using ElraLor.Common.Utils;
using ElraLor.Model;
using ElraLor.Resx;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraLor.ViewModels
{
    public class InfoCardPageViewModel : BaseViewModel
    {

        private string _NextText;
        private int _Position;
        private bool _SkipButtonVisible;
        /// <summary>
        /// Created empty in the constructor, so the Count checks in OnNavigatingTo still work when
        /// no "cardsList" parameter is supplied.
        /// </summary>
        private ObservableCollection<InfoCard> _InfoCards;

        public ICommand NextCommand { get; set; }
        public ICommand SkipCommand { get; set; }
        public ICommand LinkCommand { get; set; }
        public ICommand PositionSelectedCommand { get; set; }


        public string NextText
        {
            get
            {
                return _NextText;
            }
            set
            {
                SetProperty(ref _NextText, value);
            }
        }

        public int Position
        {
            get
            {
                return _Position;
            }
            set
            {
                SetProperty(ref _Position, value);
            }
        }

        public bool SkipButtonVisible
        {
            get
            {
                return _SkipButtonVisible;
            }
            set
            {
                SetProperty(ref _SkipButtonVisible, value);
            }
        }

        public ObservableCollection<InfoCard> InfoCards
        {
            get
            {
                return _InfoCards;
            }
            set
            {
                SetProperty(ref _InfoCards, value);
            }
        }

        public InfoCardPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            NextCommand = new Command(ExecuteNextCommand);
            SkipCommand = new Command(ExecuteSkipCommand);
            LinkCommand = new Command(ExecuteLinkCommand);
            PositionSelectedCommand = new Command(ExecutePositionSelectedCommand);

            _InfoCards = new ObservableCollection<InfoCard>();
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            // When the parameter is missing, the existing collection is kept as it is.
            if (parameters.ContainsKey("cardsList"))
            {
                var cards = parameters.GetValue<List<InfoCard>>("cardsList");
                InfoCards = new ObservableCollection<InfoCard>(cards);
            }



            // The carousel always restarts at the first card, even if the page is shown again with
            // the same cards.
            Position = 0;

            // With three cards the skip button shows and the label reads Next. With one card, or
            // with none, the skip button is hidden and the label reads Done.
            SkipButtonVisible = (InfoCards.Count > 1);

            NextText = InfoCards.Count > 1 ? LanguageResources.NextUppercase : LanguageResources.DoneUppercase;

        }

        #region #COMMANDS#

        private void ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {   

                    // With three cards, positions 0 and 1 move forward and position 2 closes the
                    // popup. With no cards the limit is -1, so the first tap closes the popup.
                    if (Position < _InfoCards.Count-1)
                    {
                        Position = Position + 1;
                    }                       
                    else
                        this.CloseCardPopup();

                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteNextCommand", typeof(InfoCardPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteSkipCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // CloseCardPopup is async void and is not awaited, so the finally block
                    // restores CanNavigate as soon as the back navigation starts.
                    this.CloseCardPopup();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteSkipCommand", typeof(InfoCardPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteLinkCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The command parameter is turned into a string and sent back to the previous
                    // page. A null or empty parameter does nothing.
                    var navigationPath = obj?.ToString();

                    if (!string.IsNullOrEmpty(navigationPath))
                    {
                        var param = new NavigationParameters();
                        param.Add("infoCardLink", navigationPath);
                        await NavigationService.GoBackAsync(param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteLinkCommand", typeof(InfoCardPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void CloseCardPopup()
        {
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// This runs whenever the view reports a new position, and it does not check CanNavigate.
        /// With four cards, position 3 gives Done with skip hidden, and position 2 gives Next with
        /// skip shown.
        /// </summary>
        private void ExecutePositionSelectedCommand(object obj)
        {
            try
            {
                this.NextText = (this.Position < InfoCards.Count -1) ? LanguageResources.NextUppercase : LanguageResources.DoneUppercase;
                this.SkipButtonVisible = (this.Position < InfoCards.Count-1);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ExecutePositionSelectedCommand", typeof(InfoCardPageViewModel).ToString());
            }
        }
        #endregion
    }

}
