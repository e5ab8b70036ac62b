/*
 * Settable model of one payment statement, holding the header, the bank transaction, the totals
 * and the list of lines. MycXmlReader fills it field by field from the XML, so any property the
 * input does not supply keeps its default.
 */
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.ClientApplicationServices.Payments.ImportAssist
{
    public class PaymentStatement : API.Entities.MPS.ImportAssist.IPaymentStatement
    {
        public const int DescriptionWidth = 50;
        public const int ReferenceWidth = 8;

        public string Id { get; set; }
        public int FilePosition { get; set; }
        public DateTime Date { get; set; }
        public DateTime AdviceDate { get; set; }
        public string PayeeNumber { get; set; }
        public string CompanyName { get; set; }
        public string CompanyAddress { get; set; }
        public string FileName { get; set; }
        public string EmailAddress { get; set; }
        public string SerialNumber { get; set; }
        public DateTime TransactionDate { get; set; }
        public string BSB { get; set; }
        public string AccountName { get; set; }
        public string AccountNumber { get; set; }
        /// <summary>
        /// Holds the Amount from the transaction details as a whole number, as read.
        /// </summary>
        public int TransactionAmount { get; set; }
        public string DebitCreditIndicator { get; set; }
        public string LodgementReference { get; set; }
        /// <summary>
        /// Held in dollars, because the reader divides the cent total by 100 before storing it.
        /// </summary>
        public decimal Total { get; set; }
        public int ItemCount { get; set; }
        public string BankAccount { get; set; }
        public DateTime DepositDate { get; set; }
        public string StatementReference { get; set; }
        public double DepositAmount { get; set; }
        /// <summary>
        /// Set to the list of PaymentStatementLine items built by the reader, one per Item element.
        /// </summary>
        public IList<API.Entities.MPS.ImportAssist.IPaymentStatementLine> Lines { get; set; }
    }
}
