/*
 * Plain data classes that Newtonsoft.Json maps to and from the account parameters JSON. Each
 * property carries a JsonProperty attribute that fixes its exact key, so the key strings are the
 * wire contract, not the C# names. Renaming a property is safe; editing an attribute string
 * changes which key is read or written. The class has no logic. When a key is absent, Newtonsoft
 * leaves the member at its .NET default: false for bool, 0 for int, 0.0 for double and null for
 * string.
 */
using Newtonsoft.Json;

namespace Ixriren.Api.CashManager.Account.Models
{
    public class AccountParameter
    {
        /// <summary>
        /// Every key here is set explicitly, so serializer naming policies do not change the keys
        /// this class produces.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("fermeture")]
        public bool Fermeture { get; set; }

        [JsonProperty("autoCreateSupplier")]
        public bool AutoCreateSupplier { get; set; }

        [JsonProperty("autoCreateClient")]
        public bool AutoCreateClient { get; set; }

        [JsonProperty("doublonCheck")]
        public bool DoublonCheck { get; set; }

        /// <summary>
        /// Devise is free text. No currency code is checked here.
        /// </summary>
        [JsonProperty("devise")]
        public string Devise { get; set; }

        /// <summary>
        /// CalculDevise is a plain int. What each number means is not defined in this class, so any
        /// enum mapping lives with the callers.
        /// </summary>
        [JsonProperty("calculDevise")]
        public int CalculDevise { get; set; }

        /// <summary>
        /// ConversionRate is a double, so integer and decimal JSON numbers both bind. If the key is
        /// absent it stays 0.0, and callers that multiply by it get zero rather than an error.
        /// </summary>
        [JsonProperty("conversionRate")]
        public double ConversionRate { get; set; }

        [JsonProperty("langue")]
        public string Langue { get; set; }

        [JsonProperty("paysLocalisation")]
        public string PaysLocalisation { get; set; }

        /// <summary>
        /// The three format strings are passed through as text. Nothing here applies or validates
        /// them.
        /// </summary>
        [JsonProperty("formatMontant")]
        public string FormatMontant { get; set; }

        [JsonProperty("formatDate")]
        public string FormatDate { get; set; }

        [JsonProperty("formatLibelle")]
        public string FormatLibelle { get; set; }

        [JsonProperty("nom")]
        public string Nom { get; set; }

        [JsonProperty("google")]
        public int Google { get; set; }

        [JsonProperty("facebook")]
        public int Facebook { get; set; }

        [JsonProperty("twitter")]
        public int Twitter { get; set; }

        [JsonProperty("linkedIn")]
        public int LinkedIn { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("telephone")]
        public string Telephone { get; set; }

        [JsonProperty("siteWeb")]
        public string SiteWeb { get; set; }

        [JsonProperty("numSiren")]
        public string NumSiren { get; set; }

        [JsonProperty("numSiret")]
        public string NumSiret { get; set; }

        [JsonProperty("numTva")]
        public string NumTva { get; set; }

        [JsonProperty("codePostal")]
        public string CodePostal { get; set; }

        [JsonProperty("ville")]
        public string Ville { get; set; }

        [JsonProperty("pays")]
        public string Pays { get; set; }

        [JsonProperty("fax")]
        public string Fax { get; set; }

        [JsonProperty("adresse")]
        public string Adresse { get; set; }

        [JsonProperty("otherIdent")]
        public string OtherIdent { get; set; }

        /// <summary>
        /// The Tva settings mix flags (TvaTrsf, TvaPeriodOpen, TvaEnable) and ints (TvaPeriod,
        /// TvaLimit). An absent flag reads as false and an absent int reads as 0, so a missing key
        /// looks the same as an explicit off or zero.
        /// </summary>
        [JsonProperty("tvaTrsf")]
        public bool TvaTrsf { get; set; }

        [JsonProperty("tvaPeriodOpen")]
        public bool TvaPeriodOpen { get; set; }

        [JsonProperty("tvaPeriod")]
        public int TvaPeriod { get; set; }

        [JsonProperty("tvaLimit")]
        public int TvaLimit { get; set; }

        [JsonProperty("tvaEnable")]
        public bool TvaEnable { get; set; }

        [JsonProperty("doSplit")]
        public bool DoSplit { get; set; }

        [JsonProperty("split")]
        public int Split { get; set; }

        [JsonProperty("supplierTypeRegelement")]
        public int SupplierTypeRegelement { get; set; }

        [JsonProperty("clientTypeRegelement")]
        public int ClientTypeRegelement { get; set; }

        /// <summary>
        /// A CompanyId also appears on UserAccount. Nothing in these models checks that the two
        /// match.
        /// </summary>
        [JsonProperty("companyId")]
        public int CompanyId { get; set; }

        /// <summary>
        /// From here most keys switch to snake_case. Newtonsoft's default name matching would not
        /// link "code_naf" to CodeNaf, so these attributes are required for the values to bind.
        /// </summary>
        [JsonProperty("code_naf")]
        public string CodeNaf { get; set; }

        [JsonProperty("cashregister_journal")]
        public string CashregisterJournal { get; set; }

        [JsonProperty("cashregister_account_number")]
        public string CashregisterAccountNumber { get; set; }

        [JsonProperty("cashregister_image_required")]
        public bool CashregisterImageRequired { get; set; }

        [JsonProperty("cashregister_mode_reglement")]
        public string CashregisterModeReglement { get; set; }

        [JsonProperty("cashregister_settings_locked")]
        public bool CashregisterSettingsLocked { get; set; }

        [JsonProperty("cashregister_types_locked")]
        public bool CashregisterTypesLocked { get; set; }

        /// <summary>
        /// CashregisterDevise is kept separate from Devise. The two may differ, and no code here
        /// reconciles them.
        /// </summary>
        [JsonProperty("cashregister_devise")]
        public string CashregisterDevise { get; set; }

        [JsonProperty("freight_manager")]
        public int FreightManager { get; set; }

        /// <summary>
        /// MobileCategory uses a camelCase key that matches the key on CashManagerAccount.
        /// </summary>
        [JsonProperty("mobileCategory")]
        public bool MobileCategory { get; set; }

        /// <summary>
        /// Categories is a single string, not a list. Any structure inside it has to be parsed by
        /// the caller.
        /// </summary>
        [JsonProperty("categories")]
        public string Categories { get; set; }
    }
}
