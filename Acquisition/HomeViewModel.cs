/*
 * Builds the dashboard's charts. The constructor starts Load, which awaits five summaries from the
 * dashboard manager one after another. Entries turns each successful result into a Microcharts
 * chart, and SubTotal also turns each of the two due summaries into period totals. A failed
 * summary leaves its chart unset while the others still load, and a single toast reports any
 * failure at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Acquisition.Modules.Dashboard;
using Acr.UserDialogs;
using Ixriren.Api.CashManager.Dashboard.Models;
using Microcharts;
using SkiaSharp;

namespace Acquisition
{
    /// <summary>
    /// Dashboard: the company file's name, documents by status, payments due by period and the
    /// monthly turnovers, as charts.
    /// </summary>
    public class HomeViewModel : BaseViewModel
    {
        /// <summary>
        /// Amounts due within 30, between 30 and 60, and between 60 and 90 days.
        /// </summary>
        public class DueSubTotal
        {
            public float Total30 { get; set; }
            public float Total60 { get; set; }
            public float Total90 { get; set; }
        }

        Chart _summaryPie;
        Chart _supplierDues;
        Chart _clientDues;
        Chart _monthlyPurchases;
        Chart _monthlySales;
        DueSubTotal _supplierDueSubTotal = new DueSubTotal();
        DueSubTotal _clientDueSubTotal = new DueSubTotal();

        public string DossierName { get; set; }
        public Chart SummaryPie { get { return _summaryPie; } set { SetProperty(ref _summaryPie, value); } }
        public Chart SupplierDues { get { return _supplierDues; } set { SetProperty(ref _supplierDues, value); } }
        public Chart ClientDues { get { return _clientDues; } set { SetProperty(ref _clientDues, value); } }
        public Chart MonthlyPurchases { get { return _monthlyPurchases; } set { SetProperty(ref _monthlyPurchases, value); } }
        public Chart MonthlySales { get { return _monthlySales; } set { SetProperty(ref _monthlySales, value); } }
        public DueSubTotal SupplierDueSubTotal { get { return _supplierDueSubTotal; } set { SetProperty(ref _supplierDueSubTotal, value); } }
        public DueSubTotal ClientDueSubTotal { get { return _clientDueSubTotal; } set { SetProperty(ref _clientDueSubTotal, value); } }

        public HomeViewModel()
        {
            Title = Resources.Resources.Dashboard;
            DossierName = Settings.Dossier;
            // Load is async void and not awaited, so the constructor returns at once. The chart
            // properties fill in later and raise change notifications through SetProperty.
            Load();
        }

        async void Load()
        {
            var mgr = DashboardSummaryManager.Instance;

            var summary = await mgr.LoadDocumentSummary();
            if (!summary.HaveError)
                SummaryPie = new DonutChart { Entries = Entries(summary.Data), HoleRadius = 0.5f };

            var supplierDues = await mgr.LoadSupplierDuesSummary();
            if (!supplierDues.HaveError)
            {
                SupplierDues = new BarChart { Entries = Entries(supplierDues.Data) };
                SupplierDueSubTotal = SubTotal(supplierDues.Data);
            }

            var clientDues = await mgr.LoadClientDuesSummary();
            if (!clientDues.HaveError)
            {
                ClientDues = new BarChart { Entries = Entries(clientDues.Data) };
                ClientDueSubTotal = SubTotal(clientDues.Data);
            }

            var purchases = await mgr.LoadPurchasesTurnoverSummary();
            if (!purchases.HaveError)
                MonthlyPurchases = new LineChart { Entries = Entries(purchases.Data), LineMode = LineMode.Straight };

            var sales = await mgr.LoadSalesTurnoverSummary();
            if (!sales.HaveError)
                MonthlySales = new LineChart { Entries = Entries(sales.Data), LineMode = LineMode.Straight };

            // This is checked after all five calls, so several failures still give one toast.
            if (summary.HaveError || supplierDues.HaveError || clientDues.HaveError || purchases.HaveError || sales.HaveError)
                UserDialogs.Instance.Toast(Resources.Resources.LoadingError);
        }

        static List<ChartEntry> Entries(List<KeyValueData> data)
        {
            // Null data gives an empty list. A missing value counts as 0, both for the entry and
            // for its label. The label is formatted N0, so 1234.4 shows as a grouped whole number,
            // 1,234 in an English culture. An empty HexColor falls back to a fixed default color.
            return (data ?? new List<KeyValueData>()).Select(d => new ChartEntry(d.Value ?? 0)
            {
                Label = d.Name,
                ValueLabel = (d.Value ?? 0).ToString("N0"),
                Color = string.IsNullOrEmpty(d.HexColor) ? SKColor.Parse("#3063F5") : SKColor.Parse(d.HexColor)
            }).ToList();
        }

        /// <summary>
        /// The dues come keyed "30", "60" and "90" by period.
        /// </summary>
        static DueSubTotal SubTotal(List<KeyValueData> dues)
        {
            // Keys are compared exactly, so an entry keyed "120" counts in no total. Several
            // entries with the same key add up: two "30" entries of 100 and 50 give Total30 = 150.
            // Null dues give all three totals as 0.
            float Sum(string key) => (dues ?? new List<KeyValueData>()).Where(d => d.Key == key).Sum(d => d.Value ?? 0);
            return new DueSubTotal { Total30 = Sum("30"), Total60 = Sum("60"), Total90 = Sum("90") };
        }
    }
}
