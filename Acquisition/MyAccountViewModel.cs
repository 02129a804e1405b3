/*
 * Edits the signed-in user's account. It starts from AccountManager's cached account and keeps a
 * country picker index in step with the account's country code. The picker shows the sorted
 * country names from FixedDataManager, with a blank entry at index 0. Setting CountryIndex writes
 * the matching country key back into the account. Loading or saving replaces the account with the
 * server's copy and then resyncs the index.
 */
using Acquisition.Helpers;
using Acquisition.Modules.Account;
using Acr.UserDialogs;
using Ixriren.Api.CashManager.Account.Models;
using Ixriren.Api.Common;
using Ixriren.Api.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Acquisition
{
    public class MyAccountViewModel : BaseViewModel
    {
        #region "Attributes"

        CashManagerAccount _item;
        /// <summary>
        /// Index into Countries; 0 is the blank entry, meaning no country.
        /// </summary>
        int _countryIndex = 0;
        public CashManagerAccount Item
        {
            get
            {
                return _item;
            }
            set
            {
                SetProperty(ref _item, value);
            }
        }

        public ICommand SaveCommand { get; set; }
        public List<string> Countries { get; set; }

        public int CountryIndex
        {
            get
            {
                return _countryIndex;
            }

            set
            {
                SetProperty(ref _countryIndex, value);

                if (Item != null)
                {
                    // Maps the selected display name back to its key. The blank entry matches no
                    // country, so the default pair's null key becomes "". Nothing is written back
                    // while Item is null.
                    var name = Countries[value];
                    var country = FixedDataManager.Countries.FirstOrDefault(d => d.Value == name);

                    Item.Country = country.Key ?? "";
                }
            }
        }

        #endregion

        #region "Constructor"

        public MyAccountViewModel()
        {
            Countries = FixedDataManager.Countries.Select(d => d.Value).OrderBy(d => d).ToList();
            // The blank entry is inserted after sorting, so it always sits at index 0.
            Countries.Insert(0, "");

            Item = AccountManager.Instance.Account;

            SetBindableValues();

            SaveCommand = new Command(async () => await Save());

        }

        /// <summary>
        /// Looks up the code in upper case. An unknown code yields a null name, IndexOf returns -1,
        /// and the index falls back to 0. Through the CountryIndex setter, that also rewrites
        /// Item.Country to "". A null country leaves the index unchanged.
        /// </summary>
        void SetBindableValues()
        {
            if (Item != null)
            {
                if (Item.Country != null)
                {
                    var country = FixedDataManager.Countries.FirstOrDefault(d => d.Key == Item.Country.ToUpper());
                    var index = Countries.IndexOf(country.Value);

                    CountryIndex = index < 0 ? 0 : index;
                }
            }
        }

        /// <summary>
        /// Success needs both no transport error and the server's success flag. On success, the
        /// server's returned account replaces Item and the picker is resynced.
        /// </summary>
        async Task Save()
        {
            UserDialogs.Instance.ShowLoading(Resources.Resources.Loading);

            //Prevent from saiving a null value 
            Item.OtherIdent = Item.OtherIdent ?? "";

            var apiData = await AccountManager.Instance.SaveCashManagerAccount(Item);

            if (!apiData.HaveError && apiData.Data.success)
            {
                UserDialogs.Instance.HideLoading();

                // The new Item does not go through the CountryIndex setter, so SetBindableValues
                // must run next to realign the picker.
                Item = apiData.Data.Data;

                SetBindableValues();

                UserDialogs.Instance.Toast(Resources.Resources.MyAccountPageSaved);
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(Resources.Resources.MyAccountPageErrorSaving);
            }
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Called separately from the constructor, which only uses the cached account. On failure,
        /// Item keeps its current value and an alert is shown.
        /// </summary>
        public async void LoadAccount()
        {
            UserDialogs.Instance.ShowLoading(Resources.Resources.Loading);

            var apiData = await AccountManager.Instance.LoadCashManagerAccount();

            // As when saving, the server's success flag must be true as well.
            if (!apiData.HaveError && apiData.Data.success)
            {
                UserDialogs.Instance.HideLoading();

                Item = apiData.Data.Data;

                SetBindableValues();
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(Resources.Resources.MyAccountPageErrorLoad);
            }
        }

        #endregion

    }
}
