/*
 * Builds a throwaway company for one test: the constructor makes a new temporary folder, writes
 * the fixed company JSON into it as company.json and opens it as CompanyFile. Create asks that
 * open file's application for a service, so every service works on the same in-memory object, and
 * a test can change it before creating one. Open reads the file again from disk, so a test sees
 * only what a service actually saved. Dispose removes the folder and everything written under it.
 */
using System;
using System.IO;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.ClientApplicationServices.Services;

namespace VALNEVIK.Huxley.ClientApplicationServices.Tests
{
    /// <summary>
    /// Plays the accounting program's part for one test: a small company file in a temporary
    /// folder, the application created with that folder, and the services from its registry.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        /// <summary>
        /// The tests depend on these values: header account 1-000 is the one account the accountant
        /// export leaves out, form 1 exports its FormData as AQID and reads back as the bytes 1, 2,
        /// 3, AOEntityId starts at 0, and event 3 is the only journal line marked Is13Period.
        /// </summary>
        private const string CompanyJson = """
            {
              "Company": { "CompanyName": "Test Co", "Address": "1 Main St\nSydney", "ABN": "11 222 333 444", "ABNBranch": "002", "SalesTaxNO": "98-765" },
              "AccountingProperties": { "ConvertDate": "2024-07-01", "StartOfFinancialYear": "2025-07-01", "LastFiscalMonth": 6 },
              "ProductProfile": { "ComplianceRegion": "AU" },
              "Licence": { "SerialNumber": "123456789012" },
              "Settings": { "PurgeDate": "2025-01-01", "AOEntityId": 0 },
              "Preferences": { "UseAccountantLinkCode": false },
              "CustomForms": [ { "Id": 1, "FormName": "Invoice A", "Description": "d", "FormCategory": 1, "FormSubCategory": 2, "CreatedDate": "2025-08-01", "FormData": "AQID" } ],
              "Accounts": [
                { "AccountNumber": "1-000", "AccountName": "Assets", "AccountType": "A1", "IsHeader": "H", "CurrentBalance": 0, "IsBalanceSheetAccount": true },
                { "AccountNumber": "1-100", "AccountName": "Bank", "AccountType": "A1", "IsHeader": "", "CurrentBalance": 100, "IsBalanceSheetAccount": true },
                { "AccountNumber": "2-100", "AccountName": "GST", "AccountType": "A6", "IsHeader": "", "CurrentBalance": 50, "IsBalanceSheetAccount": true },
                { "AccountNumber": "3-100", "AccountName": "Equity", "AccountType": "A11", "IsHeader": "", "CurrentBalance": 30, "IsBalanceSheetAccount": true },
                { "AccountNumber": "3-200", "AccountName": "Other", "AccountType": "A12", "IsHeader": "", "CurrentBalance": 7, "IsBalanceSheetAccount": true },
                { "AccountNumber": "4-100", "AccountName": "Sales", "AccountType": "A9", "IsHeader": "", "CurrentBalance": 80, "IsBalanceSheetAccount": false }
              ],
              "JournalLines": [
                { "DateOccurred": "2025-07-15", "EventId": 1, "EventRecordId": 1, "AccountId": "1-100", "Amount": 110, "IsCredit": "N", "Memo": "Sale", "Is13Period": false },
                { "DateOccurred": "2025-07-15", "EventId": 1, "EventRecordId": 1, "AccountId": "4-100", "Amount": 110, "IsCredit": "Y", "Memo": "Sale", "Is13Period": false },
                { "DateOccurred": "2025-08-01", "EventId": 2, "EventRecordId": 2, "AccountId": "1-100", "Amount": 20, "IsCredit": "Y", "Memo": "Fee", "Is13Period": false },
                { "DateOccurred": "2026-06-30", "EventId": 3, "EventRecordId": 3, "AccountId": "3-100", "Amount": 5, "IsCredit": "N", "Memo": "Adjust", "Is13Period": true }
              ]
            }
            """;

        public Host()
        {
            // Each Host gets its own new folder, so tests never share a company file or the output
            // folders that services write next to it.
            Folder = Directory.CreateTempSubdirectory("huxley").FullName;
            File.WriteAllText(FilePath, CompanyJson);
            CompanyFile = Open();
        }

        public string Folder { get; private set; }

        public string FilePath
        {
            get { return Path.Combine(Folder, "company.json"); }
        }

        public JsonCompanyFile CompanyFile { get; private set; }

        /// <summary>
        /// Opens the company file as it stands on disk.
        /// </summary>
        public JsonCompanyFile Open()
        {
            // Each call builds a new application with the folder and both assemblies. The object
            // it returns is separate from CompanyFile, so changes to CompanyFile that were not
            // saved do not show in it.
            var application = new HuxleyApplication(Folder, typeof(ImportAssistService).Assembly, typeof(HuxleyApplication).Assembly);
            return JsonCompanyFile.Open(FilePath, application);
        }

        public T Create<T>()
        {
            return CompanyFile.Application.CreateService<T>(CompanyFile);
        }

        public void Dispose()
        {
            // The delete is recursive, so it also removes the AOLink and forms folders the tests
            // write, even when an assertion fails inside the using block.
            Directory.Delete(Folder, true);
        }
    }
}
