/*
 * Lists, filters, polls and edits documents of one type through the document web API, and tracks
 * file uploads. DocumentsManager builds its list query from SearchText and DateFilterIdx and
 * reloads when either changes. After each load it polls any document whose DocStatus is 0 or 1 and
 * swaps it in place once it reaches 2 or more. The purchases and sales subclasses fix docType and
 * keep one resettable instance each, which starts on the current-month filter. UploadsManager
 * keeps in-flight uploads in a list and reports each start, success or failure through events.
 */
using Acquisition.Modules.Common;
using Ixriren.Api.CashManager.Documents.Models;
using Ixriren.Api.CashManager.Documents.WebServices;
using Ixriren.Api.Common;
using Ixriren.Api.Common.Models;
using Ixriren.Api.Common.WebService;
using FluentDateTime;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Acquisition.Modules.Documents
{
	public class DocumentsManager : BaseDataListManager<Document>
	{
		private Timer RefreshTimer;

		protected string docType = DocumentApi.TypePurchases;

		public DocumentsManager() 
		{
			// Re-arms polling after every list load, so newly loaded documents with status 0 or 1
			// start being refreshed.
			OnLoaded += (sender, e) =>
			{
				SetRefreshTimer();
			};
		}

		public string DocumentType { get { return docType; } }

		public string SearchText { get; private set; }

		public int DateFilterIdx { get; set; } //0:None 1:MonthsCurrent 2:MonthsPrevious 3:YearCurrent 4:yearPrevious

		/// <summary>
		/// An index outside 0 to 4, or the current index, returns without a reload; because this is
		/// async void, callers cannot await the reload.
		/// </summary>
		public async void FilterImportDate(int idx)
		{
			if (idx < 0 || idx > 4)
				return;

			if (idx == DateFilterIdx)
				return;

			DateFilterIdx = idx;
			await LoadAsync(true);
		}

		/// <summary>
		/// Returns false without reloading only on an exact match, so null and "" count as
		/// different; whitespace-only text still reloads but adds no filter.
		/// </summary>
		public async Task<bool> Search(string search)
		{
			if (SearchText == search)
				return false;

			SearchText = search;
			await LoadAsync(true);
			return true;
		}

		// Filter
		private string getFilter()
		{
			// Example: SearchText "acme" with DateFilterIdx 1 in March 2024 gives
			// filter=[{"Key":"searchText","Value":"acme"},{"Key":"docDate","Value":"import,01/03/2024,31/03/2024"}],
			// since Json.NET writes each KeyValuePair as a Key/Value object; with neither set,
			// null is returned.
			string filter = null;
			// Filters
			List<object> filterList = new List<object>();
			if (!string.IsNullOrWhiteSpace(SearchText) || DateFilterIdx > 0)
			{
				if (!string.IsNullOrWhiteSpace(SearchText))
					filterList.Add(new KeyValuePair<string, string>("searchText", SearchText));

				if (DateFilterIdx > 0)
					filterList.Add(new KeyValuePair<string, string>("docDate", GetDateImportFilter()));

				if (filterList.Any())
					filter = "filter=" + JsonConvert.SerializeObject(filterList);
			}
			return filter;
		}

		/// <summary>
		/// Builds "import,start,end" in dd/MM/yyyy, with slashes whatever the culture; for idx 2 in
		/// March 2024 it gives "import,01/02/2024,29/02/2024". Other indexes leave only "import,".
		/// </summary>
		private string GetDateImportFilter()
		{
			string filter = "import,";
			switch(DateFilterIdx)
			{
				case 1:
					filter += DateTime.Now.FirstDayOfMonth().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "," + DateTime.Now.LastDayOfMonth().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
					break;
				case 2:
					filter += DateTime.Now.PreviousMonth().FirstDayOfMonth().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "," + DateTime.Now.PreviousMonth().LastDayOfMonth().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
					break;
				// For idx 3 in 2024 this gives "import,01/01/2024,31/12/2024"; idx 4 gives the
				// same span for 2023.
				case 3:
					filter += DateTime.Now.FirstDayOfYear().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "," + DateTime.Now.LastDayOfYear().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
					break;
				case 4:
					filter += DateTime.Now.PreviousYear().FirstDayOfYear().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "," + DateTime.Now.PreviousYear().LastDayOfYear().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
					break;
			}
			return filter;
		}

		// LoadData
		protected override async Task<ApiDataHolder<IDataList<Document>>> LoadData(IPagerInfo page)
		{
			// A new API object per call picks up the current docType; the filter argument is null
			// when no search or date filter is set.
			var api = new DocumentApi(docType);
			var holder = new ApiDataHolder<IDataList<Document>>();
			try
			{
				var dataList = await api.FetchDataList(page, null, getFilter());
				holder.Data = dataList;
			}
			catch (Exception ex)
			{
				holder.Ex = ex;
				holder.HaveError = true;
			}

			return holder;
		}

		public async Task<ApiDataHolder<Document>> UploadDocument(byte[] file, string filename, string type, string category)
		{
			// The API is chosen by the caller's type argument, not by docType, so any manager
			// instance can upload.
			var api = new DocumentPurchaseBoxApi(type);
			var holder = new ApiDataHolder<Document>();
			try
			{
				var document = await api.Upload("file", filename, file, category);
				holder.Data = document;
			}
			catch (Exception ex)
			{
				holder.Ex = ex;
				holder.HaveError = true;
			}

			return holder;
		}

		private void SetRefreshTimer()
		{
			// Cancelling first keeps a reload and a tick from leaving two timers running; an empty
			// or unloaded list then ends polling.
			if (RefreshTimer != null) RefreshTimer.Cancel();

			if (Data == null || Data.Count == 0)
				return;

			// Start timer for refresh
			if (Data.Where(d => d.DocStatus >= 0 && d.DocStatus < 2).Any())
				RefreshTimer = new Timer(new TimerCallback(HandleTimerCallback), this, 5000, 5000);
		}

		private async void HandleTimerCallback(object state)
		{
			// Stopped before any await so ticks cannot overlap; re-arming happens only through
			// SetRefreshTimer at the end, or through the OnLoaded handler when a load is running
			// and this tick returns early.
			RefreshTimer.Cancel();

			if (IsLoading)
				return;

			// Snapshot into an array, because the loop below removes and inserts items in Data.
			var items = Data.Where(d => d.DocStatus >= 0 && d.DocStatus < 2).ToArray();
			foreach (var doc in items)
			{
				// Fetched one at a time; an error or a status still below 2 leaves the item
				// unchanged until the next tick.
				var holder = await GetDocument(doc.Id);
				// A status of 2 or above (no longer polled) replaces the item.
				if (!holder.HaveError && holder.Data != null && holder.Data.DocStatus >= 2)
				{
					var newDoc = holder.Data;
					// Replaced at the same index so list order and position-based views stay
					// stable; a document no longer in the list (reloaded meanwhile) is skipped.
					int index = Data.IndexOf(doc);
					if (index < 0)
						continue;
					Data.Remove(doc);
					Data.Insert(index, newDoc);

					InvokeOnDataRefreshed(doc, newDoc);
				}
			}
			// Re-arms only while some document is still at status 0 or 1; once all reach 2 or
			// more, polling stops.
			SetRefreshTimer();
		}

		public async Task<ApiDataHolder<Document>> GetDocument(int id)
		{
			var api = new DocumentApi(docType);
			var holder = new ApiDataHolder<Document>();
			try
			{
				var doc = await api.Fetch(id);
				holder.Data = doc;
			}
			catch (Exception ex)
			{
				holder.Ex = ex;
				holder.HaveError = true;
			}
			return holder;
		}

		/// <summary>
		/// Both overloads PUT to the document's Id using the current docType; this one sends the
		/// DocumentUpdater.
		/// </summary>
		public async Task<ApiDataHolder<Document>> SaveDocument(DocumentUpdater document)
		{
			var api = new DocumentApi(docType);
			var holder = new ApiDataHolder<Document>();
			try
			{
				var doc = await api.Put(document.Id, document);
				holder.Data = doc;
			}
			catch (Exception ex)
			{
				holder.Ex = ex;
				holder.HaveError = true;
			}
			return holder;
		}

		public async Task<ApiDataHolder<Document>> SaveDocument(Document document)
		{
			var api = new DocumentApi(docType);
			var holder = new ApiDataHolder<Document>();
			try
			{
				var doc = await api.Put(document.Id, document);
				holder.Data = doc;
			}
			catch (Exception ex)
			{
				holder.Ex = ex;
				holder.HaveError = true;
			}
			return holder;
		}

		/// <summary>
		/// HaveError reflects thrown exceptions only; a false result from the API comes back with
		/// HaveError false.
		/// </summary>
		public async Task<ApiDataHolder<bool>> Delete(Document document)
		{
			var api = new DocumentApi(docType);
			var holder = new ApiDataHolder<bool>();
			try
			{
				holder.Data = await api.Delete(document.Id);
			}
			catch (Exception ex)
			{
				holder.Ex = ex;
				holder.HaveError = true;
			}
			return holder;
		}

		public async Task<ApiDataHolder<string>> Transmit(Document document)
		{
			var api = new DocumentPurchaseTransmitApi();
			var holder = new ApiDataHolder<string>();
			try
			{
				var ids = new List<int> { document.Id };
				holder.Data = await api.PostTransmit(ids);
			}
			catch (Exception ex)
			{
				holder.Ex = ex;
				holder.HaveError = true;
			}
			return holder;
		}

	}

	public class PurchasesDocumentManager : DocumentsManager
	{
		static PurchasesDocumentManager _instance;
		public static PurchasesDocumentManager Instance
		{
			get
			{
				// DateFilterIdx is set by the initializer rather than by FilterImportDate, so
				// creating the instance starts no load; after Reset, the next read builds a fresh
				// instance with index 1 and no search text.
				_instance = _instance ?? new PurchasesDocumentManager { DateFilterIdx = 1 };
				return _instance;
			}
		}

		public static void Reset()
		{
			_instance = null;
		}

		public PurchasesDocumentManager() : base() { docType = DocumentApi.TypePurchases; }
	}

	public class SalesDocumentManager : DocumentsManager
	{
		static SalesDocumentManager _instance;
		public static SalesDocumentManager Instance
		{
			get
			{
				_instance = _instance ?? new SalesDocumentManager { DateFilterIdx = 1 };
				return _instance;
			}
		}

		public SalesDocumentManager() : base() { docType = DocumentApi.TypeSales; }

		public static void Reset()
		{
			_instance = null;
		}

	}

	// helper to send a file to server. just call AddNewFile() : it will add the file to server AND to list in background
	// you can subscribe to events across the app to intercept the new file add and the end of the uploading.
	public class UploadsManager
	{
		static UploadsManager _instance;

		/// <summary>
		/// Holds only uploads in progress; each file is added before its upload starts and removed
		/// when it ends, whatever the outcome.
		/// </summary>
		public List<Models.UploadFile> Data { get; private set; }

		public event EventHandler<Models.UploadFile> DidAddNewFile;
		public event EventHandler<Models.UploadFile> DidFailedFileUpload;
		public event EventHandler<Models.UploadFile> DidCompletedFileUpload;

		public static UploadsManager Instance
		{
			get
			{
				_instance = _instance ?? new UploadsManager();
				return _instance;
			}
		}

		public UploadsManager()
		{
			Data = new List<Models.UploadFile>();
		}

		/// <summary>
		/// Because this is async void, callers cannot await it and learn the outcome only through
		/// the events.
		/// </summary>
		public async void AddNewFile(Models.UploadFile file)
		{
			// defines
			file.IsUploading = true;
			// Added before DidAddNewFile fires, so subscribers already find the file in Data.
			Data.Add(file);

			// trigger event
			DidAddNewFile?.Invoke(this, file);

			// add file to server
			var manager = new DocumentsManager();
			// A new DocumentsManager is used only for this call; a null Filename is sent as
			// "image.jpg".
			var holder = await manager.UploadDocument(file.Bytes, file.Filename ?? "image.jpg", file.Type, file.Category);
			if (!holder.HaveError)
			{
				// completed - trigger event
				file.HasError = false;
				// Raises the file's own DidUploadCompleted before the file leaves Data and before
				// DidCompletedFileUpload fires.
				file.SetFileCompleted();
				Data.Remove(file);
				DidCompletedFileUpload?.Invoke(this, file);
			}
			else
			{
				Data.Remove(file);

				// failed - trigger event
				file.HasError = true;
				DidFailedFileUpload?.Invoke(this, file);
			}
		}

	}
}
