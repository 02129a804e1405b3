/*
 * Fetches five dashboard summaries from the web API and caches the last successful result of each
 * in a property on one shared instance. Each Load method creates its own DashboardApi, awaits one
 * fetch, then writes the returned Data both to its cache property and to the returned
 * ApiDataHolder. A failure is caught and returned as HaveError plus Ex, and that cache property
 * keeps its earlier value, so callers should check the holder rather than the property. The
 * methods share no state besides these properties and can be called in any order.
 */
using Ixriren.Api.CashManager.Dashboard.Models;
using Ixriren.Api.CashManager.Dashboard.WebServices;
using Ixriren.Api.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Acquisition.Modules.Dashboard
{
	public class DashboardSummaryManager
	{
		static DashboardSummaryManager _instance;
		/// <summary>
		/// Built on first read and kept for the life of the process; there is no Reset here, so
		/// cached summaries persist across callers.
		/// </summary>
		public static DashboardSummaryManager Instance
		{
			get
			{
				_instance = _instance ?? new DashboardSummaryManager();
				return _instance;
			}
		}

		public List<KeyValueData> DocumentSummaryData { get; private set; }

		public List<KeyValueData> SupplierDueSummaryData { get; private set; }

		public List<KeyValueData> ClientDueSummaryData { get; private set; }

		public List<KeyValueData> PurchasesTurnoverData { get; private set; }

		public List<KeyValueData> SalesTurnoverData { get; private set; }

		public async Task<ApiDataHolder<List<KeyValueData>>> LoadDocumentSummary()
		{
			var api = new DashboardApi();
			var holder = new ApiDataHolder<List<KeyValueData>>();
			try
			{
				// null is passed as the only argument here, while the dues and turnover calls
				// choose their series with a literal such as "supplier" or "sales".
				var state = await api.FetchDocumentSummary(null);
				DocumentSummaryData = state.Data;
				holder.Data = state.Data;
			}
			catch (Exception ex)
			{
				holder.Ex = ex;
				holder.HaveError = true;
			}
			return holder;
		}

		public async Task<ApiDataHolder<List<KeyValueData>>> LoadSupplierDuesSummary()
		{
			var api = new DashboardApi();
			var holder = new ApiDataHolder<List<KeyValueData>>();
			try
			{
				var state = await api.FetchDuesSummary("supplier");
				SupplierDueSummaryData = state.Data;
				holder.Data = state.Data;
			}
			catch (Exception ex)
			{
				holder.Ex = ex;
				holder.HaveError = true;
			}
			return holder;
		}

		public async Task<ApiDataHolder<List<KeyValueData>>> LoadClientDuesSummary()
		{
			var api = new DashboardApi();
			var holder = new ApiDataHolder<List<KeyValueData>>();
			try
			{
				var state = await api.FetchDuesSummary("customer");
				ClientDueSummaryData = state.Data;
				holder.Data = state.Data;
			}
			catch (Exception ex)
			{
				holder.Ex = ex;
				holder.HaveError = true;
			}
			return holder;
		}

		public async Task<ApiDataHolder<List<KeyValueData>>> LoadPurchasesTurnoverSummary()
		{
			var api = new DashboardApi();
			var holder = new ApiDataHolder<List<KeyValueData>>();
			try
			{
				var state = await api.FetchTurnoverSummary("purchases");
				PurchasesTurnoverData = state.Data;
				holder.Data = state.Data;
			}
			catch (Exception ex)
			{
				holder.Ex = ex;
				holder.HaveError = true;
			}
			return holder;
		}

		public async Task<ApiDataHolder<List<KeyValueData>>> LoadSalesTurnoverSummary()
		{
			var api = new DashboardApi();
			var holder = new ApiDataHolder<List<KeyValueData>>();
			try
			{
				var state = await api.FetchTurnoverSummary("sales");
				SalesTurnoverData = state.Data;
				holder.Data = state.Data;
			}
			catch (Exception ex)
			{
				holder.Ex = ex;
				holder.HaveError = true;
			}
			return holder;
		}

	}
}
