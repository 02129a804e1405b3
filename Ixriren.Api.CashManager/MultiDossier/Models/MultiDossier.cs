/*
 * Describes a dossier the user can access, plus a wrapper for a user email. ToString returns Name,
 * so string conversion shows the dossier name.
 */
using Newtonsoft.Json;
using System;

namespace Ixriren.Api.CashManager.MultiDossier.Models
{
   public class MultiDossiers
   {
      [JsonProperty("id")]
      public int Id { get; set; }
      [JsonProperty("ewsIdent")]
      public string EwsIdent { get; set; }
      [JsonProperty("creationDate")]
      public DateTime? CreationDate { get; set; }
      [JsonProperty("portail")]
      public string Portail { get; set; }
      [JsonProperty("name")]
      public string Name { get; set; }
      [JsonProperty("gdprAccept")]
      public DateTime? GdprAccept { get; set; }
      [JsonProperty("mailToBoxAccept")]
      public DateTime? mailToBoxAccept { get; set; }
      [JsonProperty("accessDate")]
      public DateTime?  AccessDate { get; set; }
      [JsonProperty("code")]
      public string Code { get; set; }

      public override string ToString()
      {
         return Name;
      }

      /// <summary>
      /// Joins the name and the identifier, so "Alpha" and "X1" give "Alpha - X1"; a null part
      /// becomes empty.
      /// </summary>
      [JsonIgnore]
      public string NameEwsIdent
      {
         get
         {
            return this.Name + " - " + this.EwsIdent;
         }
      }
   }

   public class MDEmailUser
   {
      /// <summary>
      /// Has no JsonProperty attribute, so Json.NET uses the property name EmailUser as it stands.
      /// </summary>
      public string EmailUser { get; set; }
   }
}
