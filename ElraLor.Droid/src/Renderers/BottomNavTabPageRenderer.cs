using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Support.Design.BottomNavigation;
using Android.Support.Design.Widget;
using Android.Views;
using ElraLor.Common.Utils;
using ElraLor.Controls;
using ElraLor.Droid;
using ElraLor.Droid.Renderers;
using ElraLor.Droid.Renderers.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(BottomTabbedPage), typeof(BottomNavTabPageRenderer))]

namespace ElraLor.Droid.Renderers
{
    /// <summary>
    /// Finds the BottomNavigationView inside the tabbed page. It shows an unread badge on one tab,
    /// picks label visibility from the font scale, and pops the first tab to its root on reselect.
    /// </summary>
    public class BottomNavTabPageRenderer : TabbedPageRenderer
    {
        private BottomNavigationView bNav;
        private bool _isShiftModeSet;
        private bool _disposed;

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);
            try
            {
                if (e.NewElement != null)
                {
                         List<View> childViews = GetAllChildViews(ViewGroup);
                         // SingleOrDefault throws if more than one BottomNavigationView is found,
                         // and the exception is logged. If none is found, bNav keeps its previous
                         // value.
                         if (childViews.SingleOrDefault(x => x is BottomNavigationView) is BottomNavigationView bottomNavigationView)
                         {
                             bNav = bottomNavigationView;
                         }
                }

                // Removing before adding keeps the handler from being attached twice to the same
                // view.
                if (e.OldElement != null && bNav != null)
                {
                    bNav.NavigationItemReselected -= BottomNavigation_NavigationItemReselected;
                }

                if (e.NewElement != null && bNav != null)
                {
                    bNav.NavigationItemReselected += BottomNavigation_NavigationItemReselected;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnElementChanged", "BottomTabRenderer", "");
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (_disposed)
                {
                    return;
                }

                // The handler is detached only on an explicit dispose, not from a finalizer.
                if (disposing && bNav != null)
                {
                    bNav.NavigationItemReselected -= BottomNavigation_NavigationItemReselected;
                }

                _disposed = true;
                base.Dispose(disposing);
            }
            catch
            {
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // make sure this is always on the UI thread
            Device.BeginInvokeOnMainThread(() =>
            {
                // The property check runs inside the posted action, so every other property change
                // still queues an empty main-thread call.
                if (e.PropertyName == BottomTabbedPage.HasUnreadNotificationsProperty.PropertyName)
                {
                    try
                    {
                        if (Element != null)
                        {
                            BottomTabbedPage tabbedPage = (BottomTabbedPage)Element;

                            if (tabbedPage != null)
                            {
                                if (bNav != null)
                                {
                                    // TabIndexForNotificationIcon must be a valid menu index. An
                                    // out-of-range value throws, and the exception is logged.
                                    IMenuItem itemView = bNav.Menu.GetItem(tabbedPage.TabIndexForNotificationIcon);
                                    // The icon must come from a layer-list resource, because the
                                    // cast to LayerDrawable below fails for any other drawable
                                    // type.
                                    itemView.SetIcon(ResourceManagerEx.IdFromTitle("notificationLayer",
                                        ResourceManager.DrawableClass));
                            
                                    Drawable icon = itemView.Icon;

                                    LayerDrawable layerDrawable = (LayerDrawable)icon;
                                    BadgeDrawable badge;
                                    Drawable drawable = layerDrawable.FindDrawableByLayerId(Resource.Id.ic_badge);
                                    // An existing BadgeDrawable in the ic_badge layer is reused,
                                    // so repeated updates don't create a new badge each time.
                                    if (drawable != null && drawable is BadgeDrawable badgeDrawable)
                                    {
                                        badge = badgeDrawable;
                                    }
                                    else
                                    {
                                        badge = new BadgeDrawable(MainActivity.Instance);
                                    }

                                    badge.SetVisible(tabbedPage.HasUnreadNotifications);

                                    // Mutate keeps the layer change from spreading to other
                                    // drawables loaded from the same resource.
                                    layerDrawable.Mutate();

                                    layerDrawable.SetDrawableByLayerId(Resource.Id.ic_badge, badge);
                                    itemView.SetIcon(layerDrawable);

                                    Invalidate();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, "SetBadgeOnAndroidBottomBar", "BottomTabRenderer", "");
                    }
                }
            });
        }


        public BottomNavTabPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            try
            {
                var fontScale = global::Android.Content.Res.Resources.System.Configuration.FontScale;
                // At a font scale of 1.1 or below, every tab shows its label. Above it, for
                // example at 1.15, only the selected tab's label is shown, so longer text still
                // fits.
                if (fontScale <= 1.1)
                {
                    // root ViewGroup of TabbedPage
                    List<View> childViews = GetAllChildViews(ViewGroup);
                    if (childViews.SingleOrDefault(x => x is BottomNavigationView) is BottomNavigationView bottomNavigationView)
                    {
                        bottomNavigationView.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilityLabeled;
                    }
                }
                else
                {
                    // root ViewGroup of TabbedPage
                    List<View> childViews = GetAllChildViews(ViewGroup);
                    if (childViews.SingleOrDefault(x => x is BottomNavigationView) is BottomNavigationView bottomNavigationView)
                    {
                        bottomNavigationView.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilitySelected;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Error setting ShiftMode: {0}", ex));
            }
        }

        private void BottomNavigation_NavigationItemReselected(object sender,
            BottomNavigationView.NavigationItemReselectedEventArgs e)
        {
            try
            {
                IMenuItem item = e.Item;


                // Only the item with ItemId 0 reacts to reselection.
                if (item.ItemId == 0)

                {
                    if (Element?.CurrentPage is NavigationPage)
                    {
                        // The pop happens only when pages are stacked above the root, for example
                        // a stack of 3 pops back to 1.
                        if (Element?.CurrentPage?.Navigation?.NavigationStack?.Count > 1)
                        {
                            Element.CurrentPage.Navigation.PopToRootAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "BottomNavigation_NavigationItemReselected", "BottomTabRenderer", "");
            }
        }

        /// <summary>
        /// Recursively flattens the tree under the given view, and the starting ViewGroup itself is
        /// not included. A non-group view returns a list holding just that view.
        /// </summary>
        private List<View> GetAllChildViews(View view)
        {
            if (!(view is ViewGroup vGroup))
                return new List<View> {view};

            var result = new List<View>();
            for (var i = 0; i < vGroup.ChildCount; i++)
            {
                var child = vGroup.GetChildAt(i);

                var childAndDescendants = new List<View> {child};
                childAndDescendants.AddRange(GetAllChildViews(child));

                result.AddRange(childAndDescendants);
            }

            // Leaf children are added twice, once directly and once from the recursion. For a
            // group with leaves A and B, the list is A,A,B,B and becomes A,B after Distinct.
            return result.Distinct().ToList();
        }
    }
}
