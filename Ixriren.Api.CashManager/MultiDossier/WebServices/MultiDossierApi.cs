/*
 * Multidossier client whose path embeds a fresh random GUID, so every instance uses a different
 * Uri.
 */
using System;
using Ixriren.Api.CashManager.MultiDossier.Models;
using Ixriren.Api.Common.Models;

namespace Ixriren.Api.CashManager.MultiDossier.WebServices
{
   public class MultiDossierApi : AbstractWebServiceApi<MultiDossiers>
   {
      public MultiDossierApi()
      {
         var guid = Guid.NewGuid().ToString();
         Uri = "api/service/" + guid + "/multidossier";
      }
   }
}
