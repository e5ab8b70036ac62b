// Stands in for the accounting program (the host): the entities of its company file and of its
// payment statements, as the client services and the company-file services pass them.
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.Entities
{
    public interface ICustomForm
    {
        int Id { get; set; }

        string FormName { get; set; }

        string Description { get; set; }

        int? FormCategory { get; set; }

        int? FormSubCategory { get; set; }

        DateTime? CreatedDate { get; set; }

        byte[] FormData { get; set; }
    }

    public class CustomForm : ICustomForm
    {
        public int Id { get; set; }

        public string FormName { get; set; }

        public string Description { get; set; }

        public int? FormCategory { get; set; }

        public int? FormSubCategory { get; set; }

        public DateTime? CreatedDate { get; set; }

        public byte[] FormData { get; set; }

        public static CustomForm Copy(ICustomForm form)
        {
            return new CustomForm
            {
                Id = form.Id,
                FormName = form.FormName,
                Description = form.Description,
                FormCategory = form.FormCategory,
                FormSubCategory = form.FormSubCategory,
                CreatedDate = form.CreatedDate,
                FormData = form.FormData
            };
        }
    }

    public interface IIntCompanySettings
    {
        DateTime? PurgeDate { get; set; }

        int AOEntityId { get; set; }
    }

    public class CompanySettings : IIntCompanySettings
    {
        public DateTime? PurgeDate { get; set; }

        public int AOEntityId { get; set; }
    }

    public interface IIntCompanyPreferences
    {
        bool UseAccountantLinkCode { get; }
    }

    public class CompanyPreferences : IIntCompanyPreferences
    {
        public bool UseAccountantLinkCode { get; set; }
    }
}

namespace VALNEVIK.Huxley.API.Entities.MPS.ImportAssist
{
    public enum ImportAssistResultType
    {
        Error,
        Warning
    }

    public interface IPaymentImportResult
    {
    }

    public interface IPaymentStatementLine
    {
        DateTime PaymentAdjustmentDate { get; }

        string InvoiceNumber { get; }

        string ProviderType { get; }

        string PaymentMethod { get; }

        string PaymentDescriptionType { get; }

        decimal Amount { get; }
    }

    public interface IPaymentStatement
    {
        DateTime AdviceDate { get; }

        string PayeeNumber { get; }

        string CompanyName { get; }

        string EmailAddress { get; }

        string SerialNumber { get; }

        DateTime TransactionDate { get; }

        string BSB { get; }

        string AccountName { get; }

        string AccountNumber { get; }

        int TransactionAmount { get; }

        string DebitCreditIndicator { get; }

        string LodgementReference { get; }

        decimal Total { get; }

        int ItemCount { get; }

        IList<IPaymentStatementLine> Lines { get; }
    }
}

namespace VALNEVIK.Huxley.RF.API.FormTemplates
{
    public enum FormCategories
    {
        Uncategorised = 0,
        Invoice = 1,
        PurchaseOrder = 2,
        Statement = 3,
        Remittance = 4
    }
}

namespace VALNEVIK.Huxley.Presentation.API.PresentationEntities
{
    public class CustomFormSummary
    {
        public int Id { get; set; }

        public string FormName { get; set; }

        public int? FormCategory { get; set; }

        public int? FormSubCategory { get; set; }
    }
}

namespace VALNEVIK.Huxley.Presentation.API.Export
{
    public class AccountExportItem
    {
        public string AccountNumber { get; set; }

        public string AccountName { get; set; }

        public string AccountantLinkCode { get; set; }

        /// <summary>
        /// A letter and the type number, as "A6".
        /// </summary>
        public string AccountType { get; set; }

        /// <summary>
        /// "H" for a header account.
        /// </summary>
        public string IsHeader { get; set; }

        public decimal CurrentBalance { get; set; }

        public bool IsBalanceSheetAccount { get; set; }
    }

    public class JournalExportItem
    {
        public DateTime DateOccurred { get; set; }

        public int EventId { get; set; }

        public int EventRecordId { get; set; }

        public string AccountId { get; set; }

        public decimal? Amount { get; set; }

        /// <summary>
        /// "Y" for a credit line.
        /// </summary>
        public string IsCredit { get; set; }

        public string Memo { get; set; }

        public bool Is13Period { get; set; }
    }
}
