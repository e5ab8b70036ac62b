/*
 * Settable model of one invoice line on a payment statement. The XML reader sets the date, the
 * invoice number, the provider and payment fields, and Amount, which is already converted from
 * cents to dollars.
 */
using System;
using VALNEVIK.Huxley.API.Entities.MPS.ImportAssist;

namespace VALNEVIK.Huxley.ClientApplicationServices.Payments.ImportAssist
{
    public class PaymentStatementLine : IPaymentStatementLine
    {
        public DateTime PaymentAdjustmentDate { get; set; }
        public string InvoiceNumber { get; set; }
        public string ProviderType { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentDescriptionType { get; set; }
        public decimal Amount { get; set; }
        public string NotProcessedReason { get; set; }
        public string CustomerName { get; set; }
    }
}
