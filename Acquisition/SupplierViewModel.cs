/*
 * Edits one supplier on a copy made by a JSON round trip, so the list's object is left unchanged
 * until a save succeeds. Save validates the copy and sends it through the suppliers manager. It
 * then swaps the saved result into the manager's list in place of the original, or puts it first
 * when the supplier is new, and pops the page.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Acquisition.Modules.Suppliers;
using Acr.UserDialogs;
using Ixriren.Api.CashManager.Suppliers.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Acquisition
{
    /// <summary>
    /// One supplier's fields, edited on a copy; Save validates, saves new or existing, puts the
    /// result in the list and goes back.
    /// </summary>
    public class SupplierViewModel : BaseViewModel
    {
        readonly Supplier _original;

        public Supplier Item { get; set; }
        public INavigation Navigation { get; set; }
        public ICommand SaveCommand { get; }

        public SupplierViewModel(Supplier supplier)
        {
            _original = supplier;
            Item = supplier != null ? JsonConvert.DeserializeObject<Supplier>(JsonConvert.SerializeObject(supplier)) : new Supplier();
            Title = supplier != null ? supplier.Name : Resources.Resources.Supplier;
            SaveCommand = new Command(async () => await Save());
        }

        async Task Save()
        {
            var invalid = Item.Validate();
            if (invalid.Count > 0)
            {
                UserDialogs.Instance.Alert(string.Format(Resources.Resources.SupplierPageInvalid, string.Join(", ", invalid)));
                return;
            }

            UserDialogs.Instance.ShowLoading(Resources.Resources.Loading);
            var mgr = SuppliersManager.Instance;
            var result = await mgr.Save(Item);
            UserDialogs.Instance.HideLoading();

            if (result.HaveError || result.Data == null)
            {
                UserDialogs.Instance.Alert(Resources.Resources.SupplierPageErrorSaving);
                return;
            }

            // IndexOf looks for the original object in the manager's list. If it is no longer
            // there, the result is inserted at the top as for a new supplier.
            var index = _original != null ? mgr.Data.IndexOf(_original) : -1;
            if (index >= 0)
                mgr.Data[index] = result.Data;
            else
                mgr.Data.Insert(0, result.Data);

            // Navigation must be set by the page before Save runs.
            await Navigation.PopAsync();
        }
    }
}
