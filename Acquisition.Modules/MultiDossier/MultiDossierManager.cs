/*
 * Loads the signed-in user's dossier list page by page, filtered by a DataFilter that callers can
 * edit, through one shared instance that can be reset.
 */
using Acquisition.Modules.Common;
using Ixriren.Api.CashManager.MultiDossier.Models;
using Ixriren.Api.CashManager.MultiDossier.WebServices;
using Ixriren.Api.Common;
using Ixriren.Api.Common.Models;
using System;
using System.Threading.Tasks;
using Ixriren.Api.CashManager;

namespace Acquisition.Modules.MultiDossier
{
	public class MultiDossierManager : BaseDataListManager<MultiDossiers>
	{
		static MultiDossierManager _instance;
		public static MultiDossierManager Instance
		{
			get
			{
				_instance = _instance ?? new MultiDossierManager();
				return _instance;
			}
		}

		public DataFilter DataFilter { get; private set; }

		/// <summary>
		/// Read once when the instance is built; Reset makes the next Instance read take the
		/// current value.
		/// </summary>
		protected string token = IxrirenApiParameters.UserAccessToken;

		public MultiDossierManager()
		{
			DataFilter = new DataFilter();
		}

		/// <summary>
		/// Reloads with the current DataFilter, so callers edit DataFilter first and then call
		/// this.
		/// </summary>
		public async void Search()
		{
			await LoadAsync(true);
		}

		protected override async Task<ApiDataHolder<IDataList<MultiDossiers>>> LoadData(IPagerInfo page)
		{
			var api = new MultiDossierApi();
			var holder = new ApiDataHolder<IDataList<MultiDossiers>>();
			try
			{
				MDEmailUser emailUser = new MDEmailUser();
				// The email is lowercased before sending; a null UserEmail throws here and comes
				// back as an error holder.
				emailUser.EmailUser = IxrirenApiParameters.UserEmail.ToLower();
				var dataList = await api.FetchDataList(page, emailUser, GetCurrentFilter());
				holder.Data = dataList;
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

		public static void Reset()
		{
			_instance = null;
		}
	}
}
