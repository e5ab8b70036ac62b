// Stands in for the accounting program (the host): its company file, kept here in one JSON file
// that holds the company details, settings, preferences, custom forms, accounts and journal lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.Export;

namespace VALNEVIK.Huxley.API
{
    public interface ICompanyFile
    {
        HuxleyApplication Application { get; }

        Company Company { get; }

        AccountingProperties AccountingProperties { get; }

        ProductProfile ProductProfile { get; }

        Licence Licence { get; }
    }

    public class Company
    {
        public string CompanyName { get; set; }

        public string Address { get; set; }

        public string ABN { get; set; }

        public string ABNBranch { get; set; }

        public string SalesTaxNO { get; set; }
    }

    public class AccountingProperties
    {
        public DateTime ConvertDate { get; set; }

        public DateTime StartOfFinancialYear { get; set; }

        public int LastFiscalMonth { get; set; }
    }

    public class ProductProfile
    {
        public ComplianceRegion ComplianceRegion { get; set; }
    }

    public class Licence
    {
        public string SerialNumber { get; set; }
    }

    public class JsonCompanyFile : ICompanyFile
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };

        [JsonIgnore]
        public HuxleyApplication Application { get; private set; }

        [JsonIgnore]
        public string FilePath { get; private set; }

        public Company Company { get; set; }

        public AccountingProperties AccountingProperties { get; set; }

        public ProductProfile ProductProfile { get; set; }

        public Licence Licence { get; set; }

        public CompanySettings Settings { get; set; }

        public CompanyPreferences Preferences { get; set; }

        public List<CustomForm> CustomForms { get; set; }

        public List<AccountExportItem> Accounts { get; set; }

        public List<JournalExportItem> JournalLines { get; set; }

        public static JsonCompanyFile Open(string filePath, HuxleyApplication application)
        {
            var companyFile = JsonSerializer.Deserialize<JsonCompanyFile>(File.ReadAllText(filePath), JsonOptions);
            companyFile.FilePath = filePath;
            companyFile.Application = application;
            return companyFile;
        }

        public void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this, JsonOptions));
        }
    }
}
