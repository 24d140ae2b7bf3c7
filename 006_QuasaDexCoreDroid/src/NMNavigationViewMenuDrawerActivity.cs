/*
 * Adds a NavigationView menu to the menu drawer activity. The view is looked up after the drawer
 * setup, and the initially selected item is checked. Selecting an item checks it and remembers its
 * id if allowed, can hide the current fragment, asks the subclass to show the item's view model,
 * and closes the drawer. The remembered id is saved and restored with the instance state.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.Design.Widget;
using QuasaDex.Core.Core;

namespace QuasaDex.Core.Droid
{
    public abstract class NMNavigationViewMenuDrawerActivity<TViewModel> : NMMenuDrawerActivity<TViewModel>
        where TViewModel : NMViewModel
    {
        private const string SelectedMenuItemSavedStateKey = "SelectedMenuItemSavedStateKey";

        private NavigationView _navigationView;
        /// <summary>
        /// Set only by user selections; the initially checked item is not stored here.
        /// </summary>
        private int _selectedMenuItemId;

        protected abstract int NavigationViewResourceId { get; }
        protected abstract int InitiallySelectedMenuItemResourceId { get; }

        protected abstract void ShowViewModelForMenuItem(IMenuItem menuItem);

        protected override void InitializeSupportingViews()
        {
            base.InitializeSupportingViews();
            this.InitializeNavigationView();
        }

        private void InitializeNavigationView()
        {
            this._navigationView = this.FindViewById<NavigationView>(this.NavigationViewResourceId);
            this._navigationView.NavigationItemSelected += this.OnNavigationItemSelected;
            // Checking an item only marks it in the menu and does not raise
            // NavigationItemSelected, so no view model is shown here.
            this.SetMenuItemChecked(this.InitiallySelectedMenuItemResourceId);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            this._selectedMenuItemId = savedInstanceState.GetInt(SelectedMenuItemSavedStateKey);
            // Runs after the drawer's own restore in the base class and re-checks the remembered
            // item.
            this.SetMenuItemChecked(this._selectedMenuItemId);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutInt(SelectedMenuItemSavedStateKey, this._selectedMenuItemId);
        }

        private void OnNavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs args)
        {
            if (this.ShouldHighlightSelectedMenuItem(args.MenuItem))
            {
                args.MenuItem.SetChecked(true);
                this._selectedMenuItemId = args.MenuItem.ItemId;
            }

            if (this.ShouldHideCurrentFragmentBeforeShowingViewModelForMenuItem(args.MenuItem))
            {
                // Hidden before ShowViewModelForMenuItem, so the current fragment is gone before
                // the new request arrives.
                this.NavigationStack.HideAndDetachCurrentFragment(true);
            }

            this.ShowViewModelForMenuItem(args.MenuItem);
            // The drawer is still open when the view model is requested, so that request is queued
            // and shown once OnDrawerClosed flushes it.
            this.CloseMenuDrawer();
        }

        protected virtual bool ShouldHighlightSelectedMenuItem(IMenuItem menuItem)
        {
            return true;
        }

        protected virtual bool ShouldHideCurrentFragmentBeforeShowingViewModelForMenuItem(IMenuItem menuItem)
        {
            return false;
        }

        private void SetMenuItemChecked(int menuItemResourceId)
        {
            var menuItem = this._navigationView.Menu.FindItem(menuItemResourceId);
            // An id that is missing from the menu is ignored.
            if (menuItem != null)
            {
                menuItem.SetChecked(true);
            }
        }
    }
}
