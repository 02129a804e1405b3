/*
 * Backs the editing screen for one document, shown as an invoice or a credit note. Load fetches
 * the full document by id, syncs the currency picker, records a JSON snapshot and builds the page
 * thumbnails; Navigation must be set before Load, Zoom or SelectSupplier run. Save sends a trimmed
 * deep copy, takes the server's reply as the new Item and re-takes the snapshot.
 * ConfirmSaveDiscardChanges compares the current JSON with that snapshot to decide whether to
 * offer a save. After a successful save, the returned document replaces the old instance in the
 * list screen's day groups and in the manager's data, when these were passed in.
 */
using Acquisition.Helpers;
using Acquisition.Modules.Documents;
using Acquisition.Pages.Helpers;
using Acquisition.Views;
using Acr.UserDialogs;
using Ixriren.Api.CashManager.Documents.Models;
using Ixriren.Common.Singleton;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Acquisition
{
    public class InvoiceViewModel : BaseViewModel
    {
        
        private Document _item;
        public Document Item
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
        public INavigation Navigation { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand ZoomImageCommand { get; set; }
        public ICommand AddVatCommand { get; set; }
        public ICommand SelectSupplierCommand { get; set; }
        /// <summary>
        /// One entry per page, in page-number order; Id holds the page number, which Zoom uses to
        /// build the full-size URL.
        /// </summary>
        public ObservableCollection<ImageData> Images { get; set; }

        /// <summary>
        /// Currency codes sorted alphabetically, with a blank entry at index 0 so that a document
        /// without a currency still maps to a valid picker index.
        /// </summary>
        public List<string> Currencies { get; set; }

        /// <summary>
        /// JSON of Item as last loaded or saved. While it is still empty, any Item compares as
        /// changed.
        /// </summary>
        private string _refLoadedData = "";
        /// <summary>
        /// Day groups of the list screen, or null when there is none; only UpdateDocOnListScreen
        /// uses it.
        /// </summary>
        private ObservableRangeCollection<Grouping<DateTime, Document>> DocumentsList;
        
        public class ImageData
        {
            public int Id { get; set; }
            public string Url { get; set; }
        }

        public class Currency
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// The instance the list screen holds. Load and Save replace Item with new objects, so this
        /// reference is kept to find and swap the old entry.
        /// </summary>
        private Document RefDoc;
        private DocumentsManager DocMgr;

        private int _currencyIndex;
        public int CurrencyIndex
        {
            get
            {
                return _currencyIndex;
            }

            set
            {
                SetProperty(ref _currencyIndex, value);
                // Also writes the chosen code back to the document; index 0 is the blank entry, and
                // -1 (a code not in the list) leaves the document's code as it is.
                if (value >= 0)
                    Item.CurrencyCode = Currencies[value];
            }
        }

        public InvoiceViewModel(Document item = null, DocumentsManager mgr = null, ObservableRangeCollection<Grouping<DateTime, Document>> documentsList = null) 
        {
            DocMgr = mgr;
            DocumentsList = documentsList;
            RefDoc = item;
            // A null item, or one that is not an invoice, gets the credit note title.
            Title = (item != null && item.IsInvoice) ? Resources.Resources.Invoice : Resources.Resources.CreditNote;

            Item = item;

            // The command parameter is ignored; saving is allowed only while Item.IsModifiable.
            SaveCommand = new Command<object>(async (p) => await Save(), (arg) => Item.IsModifiable);
            // The parameter must be an ImageData, taken from the tapped thumbnail.
            ZoomImageCommand = new Command<object>(async (p) => await Zoom((ImageData) p));
            AddVatCommand = new Command(AddVat);
            SelectSupplierCommand = new Command(async () => await SelectSupplier());

            Images = new ObservableCollection<ImageData>();

            Currencies = FixedDataManager.Currencies
                            .Select(d => d.Key)
                            .OrderBy(d => d)
                            .ToList();

            // Every real code shifts up by one position because of this blank first entry.
            Currencies.Insert(0, "");
        }

        /// <summary>
        /// A code such as "eur" is uppercased and found, and the CurrencyIndex setter writes "EUR"
        /// back into Item. A code not in the list gives -1 and is left as it is. A null code gives
        /// 0, which writes the blank entry "" into CurrencyCode.
        /// </summary>
        private void SetBindableValues()
        {
            CurrencyIndex = Item.CurrencyCode != null? Currencies.IndexOf(Item.CurrencyCode.ToUpper()) : 0;
        }

        /// <summary>
        /// The handler writes both the supplier id and the supplier object into Item. The flag is
        /// set before pushing the page, so ConfirmSaveDiscardChanges does not prompt while the user
        /// is away picking a supplier.
        /// </summary>
        private async Task SelectSupplier()
        {
            var page = new SuppliersPage();

            ((SuppliersViewModel)page.BindingContext).OnSupplierSelected += (object sender, Ixriren.Api.CashManager.Suppliers.Models.Supplier e) =>
              {
                  Item.SupplierId = e.Id;
                  Item.Supplier = e;
                  // The Item reference itself is unchanged, so bindings are told explicitly that
                  // its contents changed.
                  OnPropertyChanged("Item");
              };

            IsLeavingForSelection = true;
            await Navigation.PushAsync(page, true);
        }

        private void AddVat()
        {
            // Appends an empty VAT line. This alone makes the JSON differ from the snapshot.
            Item.Vats.Add(new Vat());
            OnPropertyChanged("Item");
        }

        private async Task Zoom(ImageData p)
        {
            // Opens the full-size "web" image rather than the thumbnail.
            await Navigation.PushAsync(new ZoomImagePage(new ZoomImageViewModel(getImageUrl(p.Id, false))));
        }

        /// <summary>
        /// Does nothing for a new document (null, or Id of zero or less). In that case Images stays
        /// empty and the snapshot stays empty.
        /// </summary>
        public async void Load()
        {
            if (Item != null && Item.Id > 0)
            {
                UserDialogs.Instance.ShowLoading(Resources.Resources.Loading);
                var doc = await new DocumentsManager().GetDocument(Item.Id);
                
                if (!doc.HaveError)
                {
                    UserDialogs.Instance.HideLoading();
                    Item = doc.Data;
                    // The snapshot is taken after SetBindableValues, which writes CurrencyCode
                    // back into Item.
                    SetBindableValues();
                    PreparedLoadedData();
                    SetImages();
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Alert(Resources.Resources.InvoicePageUnableToLoad);
                    // Nothing was loaded to edit, so leaving must not ask to save.
                    PreparedLoadedData();
                    await Navigation.PopAsync(true);
                }  
            }
        }

        /// <summary>
        /// Rebuilds the collection from scratch; when Pages is null the collection is left empty.
        /// </summary>
        private void SetImages()
        {
            Images.Clear();

            if (Item.Pages == null) return;

            foreach (var p in Item.Pages.OrderBy(d => d.Number))
            {
                Images.Add(new ImageData() { Id = p.Number, Url = getImageUrl(p.Number) });
            }
        }

        /// <summary>
        /// Builds the URL from the API base, Item.Guid, Item.Doc and the page number, and carries
        /// the session token as a query parameter. For example, page 2 as a thumbnail ends in
        /// "/2/Doc1-thumb.jpg?atkn=" followed by the token.
        /// </summary>
        private string getImageUrl(int number, bool thumb = true)
        {
            return ApplicationParameters.BaseCashManagerApiUrl + "/doc/" + Item.Guid + "/" + Item.Doc + "/" + number + "/Doc1-" + (thumb ? "thumb" : "web") + ".jpg?atkn=" + Settings.AuthToken; 
        }

        private async Task Save()
        {
            UserDialogs.Instance.ShowLoading(Resources.Resources.InvoicePageSavingDoc);

            // Round-trips through JSON to get a deep copy, so the trimming below does not change
            // what is on screen.
            var docToSave = JsonConvert.DeserializeObject<Document>(JsonConvert.SerializeObject(Item));
            docToSave.Coordinates = new List<Coordinate>();
            docToSave.Pages = null;
            // Only SupplierId carries the chosen supplier to the server; the nested object, the
            // pages and the coordinates are left out of the payload.
            docToSave.Supplier = null;
            docToSave.UpdateDueAmounts();

            var result = await new DocumentsManager().SaveDocument(docToSave);
            IsBusy = true;
            
            // On failure Item keeps the user's edits and the snapshot is not renewed, so leaving
            // the screen still offers to save.
            if (result.HaveError)
            {
                UserDialogs.Instance.Alert(Resources.Resources.InvoicePageErrorSaving);
                IsBusy = false;
                UserDialogs.Instance.HideLoading();
            }
            else
            {
                // The server's reply becomes the edited document. The currency is resynced before
                // the snapshot is taken, so no unsaved change remains.
                Item = result.Data;
                SetBindableValues();
                PreparedLoadedData();
                
                IsBusy = false;
                UserDialogs.Instance.Toast(Resources.Resources.InvoicePageSaved);
                UserDialogs.Instance.HideLoading();

                UpdateDocOnListScreen();  
            }
        }

        /// <summary>
        /// The day group is found by RefDoc's import date with the time dropped; an afternoon
        /// import maps to midnight of the same day. RefDoc is replaced at its index in that group
        /// and in DocMgr.Data, then RefDoc becomes Item, so a second save finds the new instance.
        /// </summary>
        private void UpdateDocOnListScreen()
        {
            if (DocumentsList == null) return;

            var key = new DateTime(RefDoc.ImportDate.Year, RefDoc.ImportDate.Month, RefDoc.ImportDate.Day);
            var group = DocumentsList.FirstOrDefault(d => d.Key == key);
            
            if (group.Contains(RefDoc))
            {
                var ind = group.IndexOf(RefDoc);
                group.Remove(RefDoc);
                group.Insert(ind, Item);

                if (DocMgr != null)
                    if(DocMgr.Data.Contains(RefDoc))
                    {
                        ind = DocMgr.Data.IndexOf(RefDoc);
                        DocMgr.Data.Remove(RefDoc);
                        DocMgr.Data.Insert(ind, Item);
                    }

                RefDoc = Item;
                // The group is told to refresh so the list shows the saved values.
                group.InvokeChanged();
            }
        }

        private void PreparedLoadedData()
        {
            _refLoadedData=JsonConvert.SerializeObject(Item);
        }

        public bool IsLeavingForSelection { get; set; }

        /// <summary>
        /// Prompts only when the user is not away selecting a supplier, the document is modifiable,
        /// and its JSON text differs from the snapshot. Yes saves; Cancel leaves the edits unsaved.
        /// </summary>
        public async void ConfirmSaveDiscardChanges()
        {
            var current = JsonConvert.SerializeObject(Item);

            if (!IsLeavingForSelection && Item.IsModifiable && current != _refLoadedData)
            {
                var confirm = await UserDialogs.Instance.ConfirmAsync(String.Format(Resources.Resources.ConfirmSaveOrDiscard, Item.Name), null, Resources.Resources.Yes, Resources.Resources.Cancel);
                if (confirm)
                {
                    await Save();
                }
            }
        }
    }
}
