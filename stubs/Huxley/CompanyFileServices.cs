// Stands in for the accounting program (the host): the company-file services that the client
// services create through the application, working on the data of the JSON company file. The BAS
// link service is a plain stand-in, as the BAS report is the host's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Helpers;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.Export;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Entities
{
    public interface ICustomFormService
    {
        ICustomForm GetItemById(int id);

        ICustomForm GetNewItem();

        void InsertItem(ICustomForm item, out IEnumerable<IValidationResult> validationResults);

        void UpdateItem(ICustomForm item, out IEnumerable<IValidationResult> validationResults);
    }

    [RegisterProfiledType(typeof(ICustomFormService))]
    public class CustomFormService : Service, ICustomFormService
    {
        public CustomFormService(ICompanyFile companyFile)
            : base(companyFile)
        {
        }

        public ICustomForm GetItemById(int id)
        {
            var form = Data.CustomForms.FirstOrDefault(f => f.Id == id);
            if (form == null)
            {
                throw new HuxleyServiceException(ExceptionCodes.GeneralError, string.Format("No custom form has the id {0}", id));
            }
            return CustomForm.Copy(form);
        }

        public ICustomForm GetNewItem()
        {
            return new CustomForm();
        }

        /// <summary>
        /// A valid form gets the next free id and is saved; an invalid one is not stored.
        /// </summary>
        public void InsertItem(ICustomForm item, out IEnumerable<IValidationResult> validationResults)
        {
            validationResults = Validate(item);
            if (!validationResults.Any(r => r.IsError))
            {
                item.Id = Data.CustomForms.Select(f => f.Id).DefaultIfEmpty().Max() + 1;
                Data.CustomForms.Add(CustomForm.Copy(item));
                Data.Save();
            }
        }

        public void UpdateItem(ICustomForm item, out IEnumerable<IValidationResult> validationResults)
        {
            validationResults = Validate(item);
            if (!validationResults.Any(r => r.IsError))
            {
                Data.CustomForms[Data.CustomForms.FindIndex(f => f.Id == item.Id)] = CustomForm.Copy(item);
                Data.Save();
            }
        }

        private static IEnumerable<IValidationResult> Validate(ICustomForm item)
        {
            return string.IsNullOrWhiteSpace(item.FormName)
                ? new IValidationResult[] { new ValidationResult(true, "A custom form needs a name.") }
                : new IValidationResult[0];
        }
    }
}

namespace VALNEVIK.Huxley.Presentation.API
{
    public interface IPresentationService
    {
        IEnumerable<CustomFormSummary> GetCustomFormSummary();
    }

    [RegisterProfiledType(typeof(IPresentationService))]
    public class PresentationService : Service, IPresentationService
    {
        public PresentationService(ICompanyFile companyFile)
            : base(companyFile)
        {
        }

        public IEnumerable<CustomFormSummary> GetCustomFormSummary()
        {
            return Data.CustomForms.Select(f => new CustomFormSummary
            {
                Id = f.Id,
                FormName = f.FormName,
                FormCategory = f.FormCategory,
                FormSubCategory = f.FormSubCategory
            }).ToList();
        }
    }
}

namespace VALNEVIK.Huxley.API.Services.Core
{
    public interface ICompanySettingsService
    {
        IIntCompanySettings GetSettings();

        void SetSettings(IIntCompanySettings settings);
    }

    public interface ICompanyPreferencesService
    {
        IIntCompanyPreferences GetPreferences();
    }

    [RegisterProfiledType(typeof(ICompanySettingsService))]
    public class CompanySettingsService : Service, ICompanySettingsService
    {
        public CompanySettingsService(ICompanyFile companyFile)
            : base(companyFile)
        {
        }

        public IIntCompanySettings GetSettings()
        {
            return new CompanySettings { PurgeDate = Data.Settings.PurgeDate, AOEntityId = Data.Settings.AOEntityId };
        }

        public void SetSettings(IIntCompanySettings settings)
        {
            Data.Settings = new CompanySettings { PurgeDate = settings.PurgeDate, AOEntityId = settings.AOEntityId };
            Data.Save();
        }
    }

    [RegisterProfiledType(typeof(ICompanyPreferencesService))]
    public class CompanyPreferencesService : Service, ICompanyPreferencesService
    {
        public CompanyPreferencesService(ICompanyFile companyFile)
            : base(companyFile)
        {
        }

        public IIntCompanyPreferences GetPreferences()
        {
            return Data.Preferences;
        }
    }
}

namespace VALNEVIK.Huxley.Presentation.API.Export
{
    public interface IAccountPresentationExportService
    {
        IEnumerable<AccountExportItem> GetItems(DateTime date, ImportExportService.ThirteenPeriodOptions thirteenPeriodOptions);
    }

    public interface ITransactionJournalPresentationExportService
    {
        IEnumerable<JournalExportItem> GetItems(DateTime startDate, DateTime endDate);
    }

    /// <summary>
    /// The accounts with the balances kept in the company file; the date and the 13th-period
    /// option are not applied by the stand-in.
    /// </summary>
    [RegisterProfiledType(typeof(IAccountPresentationExportService))]
    public class AccountPresentationExportService : Service, IAccountPresentationExportService
    {
        public AccountPresentationExportService(ICompanyFile companyFile)
            : base(companyFile)
        {
        }

        public IEnumerable<AccountExportItem> GetItems(DateTime date, ImportExportService.ThirteenPeriodOptions thirteenPeriodOptions)
        {
            return Data.Accounts;
        }
    }

    [RegisterProfiledType(typeof(ITransactionJournalPresentationExportService))]
    public class TransactionJournalPresentationExportService : Service, ITransactionJournalPresentationExportService
    {
        public TransactionJournalPresentationExportService(ICompanyFile companyFile)
            : base(companyFile)
        {
        }

        public IEnumerable<JournalExportItem> GetItems(DateTime startDate, DateTime endDate)
        {
            return Data.JournalLines
                .Where(l => l.DateOccurred.Date >= startDate.Date && l.DateOccurred.Date <= endDate.Date)
                .OrderBy(l => l.DateOccurred)
                .ToList();
        }
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.BASLink
{
    public interface IBASLinkOptions
    {
    }

    public class BASLinkOptions : IBASLinkOptions
    {
    }

    public interface IBASLinkService
    {
        void CreateBASLinkFile(IBASLinkOptions options, int formId, object reportState, Stream output, SendToAccountantProgress progress);
    }

    /// <summary>
    /// Writes the BAS form's name and data, in place of the BAS report that the host builds.
    /// </summary>
    [RegisterProfiledType(typeof(IBASLinkService))]
    public class BASLinkService : Service, IBASLinkService
    {
        public BASLinkService(ICompanyFile companyFile)
            : base(companyFile)
        {
        }

        public void CreateBASLinkFile(IBASLinkOptions options, int formId, object reportState, Stream output, SendToAccountantProgress progress)
        {
            var form = Data.CustomForms.FirstOrDefault(f => f.Id == formId);
            if (form == null)
            {
                throw new HuxleyValidationException(string.Format("The BAS form {0} is not a custom form of this company file", formId));
            }

            var name = Encoding.UTF8.GetBytes(form.FormName + Environment.NewLine);
            output.Write(name, 0, name.Length);
            if (form.FormData != null)
            {
                output.Write(form.FormData, 0, form.FormData.Length);
            }

            if (progress != null)
            {
                progress(this, new SendToAccountantProgressEventArgs(100, "Creating BAS link"));
            }
        }
    }
}
