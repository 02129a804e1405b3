/*
 * Lists, saves and deletes suppliers through the supplier web API, using one shared instance that
 * can be reset. List loads send DataFilter's URL parameters, so callers edit DataFilter and then
 * call Search to reload. Each operation reports a failure as HaveError and Ex in an ApiDataHolder
 * instead of throwing.
 */
using Acquisition.Modules.Common;
using Ixriren.Api.CashManager.MultiDossier.WebServices;
using Ixriren.Api.CashManager.Suppliers.Models;
using Ixriren.Api.CashManager.Suppliers.WebServices;
using Ixriren.Api.Common;
using Ixriren.Api.Common.Models;
using Ixriren.Api.Common.WebService;
using System;
using System.Threading.Tasks;

namespace Acquisition.Modules.Suppliers
{
	public class SuppliersManager : BaseDataListManager<Supplier>
	{
		static SuppliersManager _instance;
		public static SuppliersManager Instance
		{
			get 
			{
				_instance = _instance ?? new SuppliersManager();
				return _instance;
			}
		}

		public DataFilter DataFilter { get; private set; }

		public SuppliersManager()
		{
			DataFilter = new DataFilter();
		}

		public async void Search()
		{
			await LoadAsync(true);
		}

		protected override async Task<ApiDataHolder<IDataList<Supplier>>> LoadData(IPagerInfo page)
		{
			var api = new SupplierApi();
			var holder = new ApiDataHolder<IDataList<Supplier>>();
			try
			{
				var dataList = await api.FetchDataList(page, null, GetCurrentFilter());
				holder.Data = dataList;
			}
			catch (Exception ex)
			{
				holder.Ex = ex;
				holder.HaveError = true;
			}

			return holder;
		}

		public async Task<ApiDataHolder<Supplier>> Save(Supplier supplier)
		{
			var api = new SupplierApi();
			var holder = new ApiDataHolder<Supplier>();
			try
			{
				// An Id above 0 is updated at that id; an Id of 0 or below goes through the Put
				// overload that takes no id.
				if (supplier.Id > 0)
				{
					var item = await api.Put(supplier.Id, supplier);
					holder.Data = item;
				}
				else
				{
					var item = await api.Put(supplier);
					holder.Data = item;
				}

			}
			catch (Exception ex)
			{
				holder.Ex = ex;
				holder.HaveError = true;
			}

			return holder;
		}

		public async Task<ApiDataHolder<bool>> Delete(Supplier supplier)
		{
			var api = new SupplierApi();
			var holder = new ApiDataHolder<bool>();
			try
			{
				var encapsulatedData = await api.DeleteWithReturn(supplier.Id);
				// Only the response's success flag is kept; a false flag comes back with HaveError
				// false.
				holder.Data = encapsulatedData.success;
			}
			catch (Exception ex)
			{
				holder.Ex = ex;
				holder.HaveError = true;
			}

			return holder;
		}

		private string GetCurrentFilter()
		{
			return DataFilter.AsUrlParams;
		}

		/// <summary>
		/// The next Instance read builds a new manager with a newly constructed DataFilter.
		/// </summary>
		public static void Reset()
		{
			_instance = null;
		}
	}
}
