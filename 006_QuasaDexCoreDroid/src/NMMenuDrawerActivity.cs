/*
 * Adds a DrawerLayout menu drawer with an ActionBarDrawerToggle on top of the navigation activity.
 * The drawer is set up after the base supporting views, because the toggle needs the toolbar they
 * create. Drawer events are forwarded to the toggle and also gate view model requests: opening the
 * drawer turns on delaying, and closing it flushes the queued requests. Changes in the navigation
 * stack animate the toggle icon between burger and arrow by driving OnDrawerSlide from a 300 ms
 * value animator. The indicator flag, the custom up-indicator id and the last stack count are kept
 * in the saved instance state.
 */
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Support.V4.Widget;
using Android.Support.V4.View;
using Android.Support.V7.App;
using QuasaDex.Core.Core;
using System;
using Resource = QuasaDex.Core.Droid.Resource;
using Android.Views.Animations;
using Java.Lang;

namespace QuasaDex.Core.Droid
{
    public abstract class NMMenuDrawerActivity<TViewModel> : NMNavigationActivity<TViewModel>, View.IOnClickListener
        where TViewModel : NMViewModel
    {
        private const string MenuDrawerIndicatorEnabledSavedStateKey = "MenuDrawerIndicatorEnabledSavedStateKey";
        private const string CustomHomeAsUpIndicatorResourceIdSavedStateKey = "CustomHomeAsUpIndicatorSavedStateKey";
        private const string PreviousNavigationStackCountSavedStateKey = "PreviousNavigationStackCountSavedStateKey";

        enum MenuDrawerToggleState
        {
            BurgerMenu,
            UpArrow
        }

        private DrawerLayout _menuDrawer;
        private Android.Support.V7.App.ActionBarDrawerToggle _menuDrawerActionBarToggle;
        /// <summary>
        /// Starts true so the burger icon shows until the navigation stack grows.
        /// </summary>
        private bool _menuDrawerIndicatorEnabled = true;
        /// <summary>
        /// Zero means no custom icon, and UpdateHomeAsUpIndicator falls back to the bundled back
        /// arrow.
        /// </summary>
        private int _customHomeAsUpIndicatorResourceId;
        /// <summary>
        /// Holds the stack count seen at the last change, so OnNavigationStackChanged can detect
        /// crossings of the one-entry boundary.
        /// </summary>
        private int _previousNavigationStackCount;

        protected abstract int MenuDrawerResourceId { get; }
        protected abstract int OpenMenuDrawerAccessibilityDescriptionResourceId { get; }
        protected abstract int CloseMenuDrawerAccessibilityDescriptionResourceId { get; }

        protected ActionBarDrawerToggle MenuDrawerActionBarToggle
        {
            get { return this._menuDrawerActionBarToggle; }
        }

        protected bool MenuDrawerIndicatorEnabled
        {
            get { return this._menuDrawerIndicatorEnabled; }
            set
            {
                this._menuDrawerIndicatorEnabled = value;
                // The toggle is null until InitializeMenuDrawer runs during the first OnStart. A
                // value set earlier is only stored here and applied at the end of
                // InitializeMenuDrawer.
                if (this._menuDrawerActionBarToggle != null)
                {
                    this._menuDrawerActionBarToggle.DrawerIndicatorEnabled = this._menuDrawerIndicatorEnabled;
                }
            }
        }

        protected int CustomHomeAsUpIndicatorResourceId
        {
            get { return this._customHomeAsUpIndicatorResourceId; }
            set
            {
                this._customHomeAsUpIndicatorResourceId = value;
                // As with the indicator flag, an id set before the toggle exists is picked up when
                // InitializeMenuDrawer calls UpdateHomeAsUpIndicator.
                if (this._menuDrawerActionBarToggle != null)
                {
                    this.UpdateHomeAsUpIndicator();
                }
            }
        }

        protected override void InitializeSupportingViews()
        {
            // Base initialization must run first, because it creates the Toolbar that the toggle
            // constructor below needs.
            base.InitializeSupportingViews();
            this.InitializeMenuDrawer();
        }

        private void InitializeMenuDrawer()
        {
            this._menuDrawer = this.FindViewById<DrawerLayout>(this.MenuDrawerResourceId);
            this._menuDrawerActionBarToggle = new ActionBarDrawerToggle(this, this._menuDrawer, this.Toolbar, this.OpenMenuDrawerAccessibilityDescriptionResourceId, this.CloseMenuDrawerAccessibilityDescriptionResourceId);
            // The toggle sends toolbar navigation clicks to this listener while its drawer
            // indicator is disabled, which routes the up arrow to OnClick.
            this._menuDrawerActionBarToggle.ToolbarNavigationClickListener = this;
            this.UpdateHomeAsUpIndicator();

            this._menuDrawer.DrawerClosed += this.OnDrawerClosed;
            this._menuDrawer.DrawerOpened += this.OnDrawerOpened;
            this._menuDrawer.DrawerSlide += this.OnDrawerSlide;
            this._menuDrawer.DrawerStateChanged += this.OnDrawerStateChanged;

            this._menuDrawerActionBarToggle.DrawerIndicatorEnabled = this.MenuDrawerIndicatorEnabled;
        }

        private void UpdateHomeAsUpIndicator()
        {
            if (this._customHomeAsUpIndicatorResourceId == 0)
            {
                this._menuDrawerActionBarToggle.SetHomeAsUpIndicator(Resource.Drawable.ic_arrow_back_white_24dp);
                return;
            }

            this._menuDrawerActionBarToggle.SetHomeAsUpIndicator(this._customHomeAsUpIndicatorResourceId);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            // Android calls OnRestoreInstanceState after OnStart, so the toggle already exists and
            // these setters apply to it immediately.
            this.MenuDrawerIndicatorEnabled = savedInstanceState.GetBoolean(MenuDrawerIndicatorEnabledSavedStateKey);
            this.CustomHomeAsUpIndicatorResourceId = savedInstanceState.GetInt(CustomHomeAsUpIndicatorResourceIdSavedStateKey);
            this._previousNavigationStackCount = savedInstanceState.GetInt(PreviousNavigationStackCountSavedStateKey);
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            // SyncState after restore lines the toggle icon up with whether the drawer is
            // currently open.
            this._menuDrawerActionBarToggle.SyncState();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutBoolean(MenuDrawerIndicatorEnabledSavedStateKey, this._menuDrawerIndicatorEnabled);
            outState.PutInt(CustomHomeAsUpIndicatorResourceIdSavedStateKey, this._customHomeAsUpIndicatorResourceId);
            outState.PutInt(PreviousNavigationStackCountSavedStateKey, this._previousNavigationStackCount);
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            this._menuDrawerActionBarToggle.OnConfigurationChanged(newConfig);
        }

        protected bool IsMenuDrawerOpen
        {
            // The null check lets this be asked before the drawer has been looked up, in which
            // case it answers false.
            get { return this._menuDrawer != null && this._menuDrawer.IsDrawerOpen(GravityCompat.Start); }
        }

        protected void CloseMenuDrawer()
        {
            if (this.IsMenuDrawerOpen)
            {
                this._menuDrawer.CloseDrawers();
            }
        }

        protected virtual void OnMenuDrawerOpened()
        {
        }

        protected virtual void OnMenuDrawerClosed()
        {
        }

        private void OnDrawerClosed(object sender, DrawerLayout.DrawerClosedEventArgs e)
        {
            this._menuDrawerActionBarToggle.OnDrawerClosed(e.DrawerView);
            // Requests queued while the drawer was open are shown only once it has closed, so
            // fragment changes happen after the drawer animation.
            this.ExecutePendingViewModelRequests();
            this.OnMenuDrawerClosed();
        }

        private void OnDrawerOpened(object sender, DrawerLayout.DrawerOpenedEventArgs e)
        {
            this._menuDrawerActionBarToggle.OnDrawerOpened(e.DrawerView);
            // Requests made while the drawer is open, such as one from a menu tap, are queued
            // until OnDrawerClosed flushes them.
            this.ShouldDelayIncomingViewModelRequests = true;
            this.OnMenuDrawerOpened();
        }

        private void OnDrawerSlide(object sender, DrawerLayout.DrawerSlideEventArgs e)
        {
            this._menuDrawerActionBarToggle.OnDrawerSlide(e.DrawerView, e.SlideOffset);
        }

        private void OnDrawerStateChanged(object sender, DrawerLayout.DrawerStateChangedEventArgs e)
        {
            this._menuDrawerActionBarToggle.OnDrawerStateChanged(e.NewState);
        }

        public void OnClick(View v)
        {
            // This is registered only as the toolbar navigation listener, so every click here is
            // treated as the up button.
            this.OnToolbarUpButtonPressed();
        }

        protected override void OnNavigationStackChanged(object sender, EventArgs e)
        {
            // Back to burger only when the stack shrank from more than one entry to one or none,
            // e.g. 3 to 1; a shrink from 3 to 2 keeps the arrow. To the arrow when it grows from
            // one or none to two or more, e.g. 1 to 3.
            if ((this.NavigationStackCount <= 1 && this._previousNavigationStackCount > this.NavigationStackCount) &&
                this._previousNavigationStackCount > 1)
            {
                this.AnimateDrawerIndicatorToState(MenuDrawerToggleState.BurgerMenu);
            }
            else if (this.NavigationStackCount >= 2 && this._previousNavigationStackCount < 2)
            {
                this.AnimateDrawerIndicatorToState(MenuDrawerToggleState.UpArrow);
            }

            // Updated after the comparison so that the next change is measured against this one.
            this._previousNavigationStackCount = this.NavigationStackCount;
        }

        private void AnimateDrawerIndicatorToState(MenuDrawerToggleState state)
        {
            ValueAnimator valueAnimator;
            if (state == MenuDrawerToggleState.BurgerMenu)
            {
                // The toggle draws the burger at slide offset 0 and the arrow at 1, so 1 to 0
                // morphs the arrow back into the burger.
                valueAnimator = ValueAnimator.OfFloat(new float[] { 1, 0 });
                // The indicator is re-enabled when the animation starts so the morph is visible.
                // It is set to the inverse of CanPopNavigationStack, so it stays off if the stack
                // can still be popped.
                valueAnimator.AnimationStart += (sender, e) => this.MenuDrawerIndicatorEnabled = !this.CanPopNavigationStack;
            }
            else
            {
                valueAnimator = ValueAnimator.OfFloat(new float[] { 0, 1 });
                // When growing, the indicator is switched only at the end, after the arrow shape
                // is fully drawn.
                valueAnimator.AnimationEnd += (sender, e) => this.MenuDrawerIndicatorEnabled = !this.CanPopNavigationStack;
            }

            valueAnimator.Update += (sender, e) =>
            {
                // The animator boxes its current value as a Java Float, which is unwrapped with
                // FloatValue.
                var value = e.Animation.AnimatedValue as Java.Lang.Float;
                this._menuDrawerActionBarToggle.OnDrawerSlide(this._menuDrawer, value.FloatValue());
            };

            valueAnimator.SetInterpolator(new DecelerateInterpolator());
            // Duration in milliseconds.
            valueAnimator.SetDuration(300);
            valueAnimator.Start();
        }
    }
}
