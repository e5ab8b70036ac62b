/*
 * Checks the send-to-accountant service. An export writes Extract.inf, an accounts-and-journal
 * file and, with the BAS option, BASLINK.TXT into an AOLink folder beside the company file. The
 * expected texts show how the region, the range start and the 13th-period flag change that output.
 * Other tests check financial dates against the purge date and the one-time creation of
 * AOEntityId, re-reading saved state through Host.Open.
 */
using System;
using System.IO;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Helpers;
using VALNEVIK.Huxley.ApplicationServices.BASLink;
using Xunit;

namespace VALNEVIK.Huxley.ClientApplicationServices.Tests
{
    public class SendToAccountantTests
    {
        private const ImportExportService.SendToAccountantAction Export = ImportExportService.SendToAccountantAction.Export;
        private const ImportExportService.SendToAccountantOption Both = ImportExportService.SendToAccountantOption.Both;

        private static string Lines(params string[] lines)
        {
            // Joins expected lines with the platform's line break, so multi-line checks match the
            // written files line for line.
            return string.Join(Environment.NewLine, lines);
        }

        [Fact]
        public void SendToAccountant_writes_extract_inf_the_accountant_office_file_and_the_bas_link()
        {
            using (var host = new Host())
            {
                // Year 2026 with the file's July start gives the range 1 July 2025 to 30 June
                // 2026.
                host.Create<ISendToAccountantService>().SendToAccountant(Export, Both, 2026, 0, 11, false, 0, new BASLinkOptions(), 1, true, "company.json");

                var folder = Path.Combine(host.Folder, "AOLink");
                var extract = File.ReadAllText(Path.Combine(folder, "Extract.inf"));
                Assert.Contains("ExtractCount=2", extract);
                Assert.Contains(Lines("[Extract001]", "ExtractFile=MYOBAO.TXT"), extract);
                Assert.Contains(Lines("[BASLINK001]", "ExtractFile=BASLINK.TXT"), extract);
                Assert.Contains(Lines("RangeStart=20250701", "RangeEnd=20260630"), extract);
                Assert.Contains("RegistrationNumber=1234 5678 9012", extract);
                // The expected file omits header account 1-000. It replaces the address line break
                // with a space and removes the spaces from the ABN. The balances of 2-100 and
                // 3-100 are negated, 3-200 keeps its sign, and 4-100, which is not a balance-sheet
                // account, has no balance. Credits are negative, and each event ends with a blank
                // line. Event 3 is absent because the 13th-period flag is false.
                Assert.Equal(
                    Lines(
                        "[VALNEVIK2000.05]",
                        "Test Co\t1 Main St Sydney \t11222333444\t002\t01/07/2025\t30/06/2026",
                        "[ACCOUNTS]",
                        "1-100\t\tBank\t100.00",
                        "2-100\t\tGST\t-50.00",
                        "3-100\t\tEquity\t-30.00",
                        "3-200\t\tOther\t7.00",
                        "4-100\t\tSales\t",
                        "[JOURNAL]",
                        "15/07/2025\t1\t1-100\t110.00\tSale ",
                        "15/07/2025\t1\t4-100\t-110.00\tSale ",
                        string.Empty,
                        "01/08/2025\t2\t1-100\t-20.00\tFee ",
                        string.Empty,
                        string.Empty),
                    File.ReadAllText(Path.Combine(folder, "MYOBAO.TXT")));
                Assert.StartsWith("Invoice A", File.ReadAllText(Path.Combine(folder, "BASLINK.TXT")));
            }
        }

        [Fact]
        public void SendToAccountant_follows_the_region_the_range_start_and_the_13th_period()
        {
            using (var host = new Host())
            {
                // The region is changed in memory only, and the service reads it from the same
                // object.
                host.CompanyFile.ProductProfile.ComplianceRegion = ComplianceRegion.NZ;

                // With range start 1, the range begins 01/08/2025, so the July sale drops out. The
                // 13th-period flag true brings in event 3, dated 30/06/2026.
                host.Create<ISendToAccountantService>().SendToAccountant(Export, ImportExportService.SendToAccountantOption.Backup, 2026, 1, 11, true, 0, null, 0, false, "company.json");

                var folder = Path.Combine(host.Folder, "AOLink");
                var ao = File.ReadAllText(Path.Combine(folder, "MYOBAO.TXT"));
                // For NZ, the header carries the sales tax number without its dash, followed by
                // the ABN.
                Assert.Contains("Test Co\t1 Main St Sydney \t98765\t11222333444\t01/08/2025\t30/06/2026", ao);
                Assert.Contains(Lines("1-100\t\tBank\t", "2-100\t\tGST\t"), ao);
                Assert.Contains(Lines("[JOURNAL]", "01/08/2025\t2\t1-100\t-20.00\tFee ", string.Empty, "30/06/2026\t3\t3-100\t5.00\tAdjust "), ao);
                Assert.DoesNotContain("[BASLINK001]", File.ReadAllText(Path.Combine(folder, "Extract.inf")));
            }
        }

        [Fact]
        public void SendToAccountant_rewrites_extract_inf_without_the_bas_link_when_bas_validation_fails()
        {
            using (var host = new Host())
            {
                var service = host.Create<ISendToAccountantService>();

                // These arguments make the BAS step fail after Extract.inf was written. The file
                // must be rewritten with one extract only.
                Assert.Throws<HuxleyValidationException>(() => service.SendToAccountant(Export, Both, 2026, 0, 2, false, 0, null, 99, true, "company.json"));

                var extract = File.ReadAllText(Path.Combine(host.Folder, "AOLink", "Extract.inf"));
                Assert.Contains("ExtractCount=1", extract);
                Assert.Contains("[Extract001]", extract);
                Assert.DoesNotContain("[BASLINK001]", extract);
            }
        }

        [Fact]
        public void CheckFinancialDateValidation_refuses_dates_before_the_purge_date()
        {
            using (var host = new Host())
            {
                var service = host.Create<ISendToAccountantService>();

                Assert.False(service.CheckFinancialDateValidation(new DateTime(2024, 12, 31)));
                Assert.True(service.CheckFinancialDateValidation(new DateTime(2025, 3, 1)));
            }
        }

        [Fact]
        public void CheckAndGenerateAoEntityId_generates_and_stores_an_id_once()
        {
            using (var host = new Host())
            {
                Assert.True(host.Create<ISendToAccountantService>().CheckAndGenerateAoEntityId());

                var id = host.Open().Settings.AOEntityId;
                // The stored id counts seconds after 1 January 1990 and must fall within the last
                // minute.
                Assert.InRange(new DateTime(1990, 1, 1).AddSeconds(id), DateTime.Now.AddMinutes(-1), DateTime.Now);
                Assert.True(host.Create<ISendToAccountantService>().CheckAndGenerateAoEntityId());
                Assert.Equal(id, host.Open().Settings.AOEntityId);
            }
        }

        [Fact]
        public void Date_and_entity_id_checks_without_purge_date_date_or_serial_number()
        {
            using (var host = new Host())
            {
                host.CompanyFile.Settings.PurgeDate = null;
                host.CompanyFile.Licence.SerialNumber = null;
                var service = host.Create<ISendToAccountantService>();

                // Without a purge date, 30 June 2024, the day before ConvertDate, is refused, and
                // a null date passes.
                Assert.False(service.CheckFinancialDateValidation(new DateTime(2024, 6, 30)));
                Assert.True(service.CheckFinancialDateValidation(new DateTime(2024, 12, 31)));
                Assert.True(service.CheckFinancialDateValidation(null));
                // Without a serial number, the call returns false and the file keeps AOEntityId 0.
                Assert.False(service.CheckAndGenerateAoEntityId());
                Assert.Equal(0, host.Open().Settings.AOEntityId);
            }
        }
    }
}
