/*
 * Parses an XML payment advice into a PaymentStatement entirely inside the constructor, and
 * PaymentStatement() then just hands back the filled object. Header fields come from the Summary
 * and TransactionDetails elements and totals come from Total. BuildPaymentLine builds one
 * PaymentStatementLine per Item element. Dates are read as dd/MM/yyyy with the invariant culture,
 * and cent amounts become dollars through ConvertCentToDollar.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using VALNEVIK.Huxley.API.Entities.MPS.ImportAssist;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.FileSystem;
using ImportAssistResultType = VALNEVIK.Huxley.API.Entities.MPS.ImportAssist.ImportAssistResultType;

namespace VALNEVIK.Huxley.ClientApplicationServices.Payments.ImportAssist
{
    internal class MycXmlReader : MycFormatReader
    {
        private IList<IPaymentStatementLine> paymentStatementLines = new List<IPaymentStatementLine>();
        private const string SDateFormat = "dd/MM/yyyy";
        private const string DefaultFileName = "\\ErrorLog";
        private const string DefaultLogText = ".txt";
        private string ErrorLogFileName { get; set; }
        private PaymentStatement paymentStatement = new PaymentStatement();
        private string _errLogDefaultPath = Path.GetDirectoryName(
            (DirectoryUtils.GetPathFromUri(Assembly.GetExecutingAssembly().CodeBase)));
        

        public MycXmlReader(Stream data) : base(data)
        {
            // Fragment conformance lets the input hold several top-level elements instead of a
            // single root. Whitespace and comments are dropped before parsing.
            var readerSettings = new XmlReaderSettings
            {
                ConformanceLevel = ConformanceLevel.Fragment,
                IgnoreWhitespace = true,
                IgnoreComments = true,
            };
            // Loading sits outside the try, so malformed XML surfaces as the loader's own
            // exception instead of the wrapped ArgumentException below.
            var doc = XDocument.Load(XmlReader.Create(new StreamReader(data), readerSettings));

            try
            {
                //Payment Statement Header
                foreach (var summary in doc.Descendants("Summary"))
                {
                    // Descendants walks the document in order and each Summary overwrites the same
                    // fields, so with several Summary elements the last one wins. A missing
                    // AdviceDate element throws here, while the string casts below give null for
                    // missing elements.
                    paymentStatement.AdviceDate = DateTime.ParseExact(summary.Element("AdviceDate").Value.Left(10),  SDateFormat, CultureInfo.InvariantCulture);
                    paymentStatement.PayeeNumber = (string)summary.Element("PayeeNumber");
                    paymentStatement.CompanyName = (string)summary.Element("Company");
                    paymentStatement.EmailAddress = (string)summary.Element("EmailAddress");
                    paymentStatement.SerialNumber = (string)summary.Element("SerialNumber");
                }
                foreach (var transaction in doc.Descendants("TransactionDetails"))
                {
                    // The date text must match dd/MM/yyyy exactly, for example 05/03/2021;
                    // anything else throws and aborts the read.
                    paymentStatement.TransactionDate =DateTime.ParseExact(transaction.Element("TransactionDate").Value.Left(10), SDateFormat, CultureInfo.InvariantCulture);
                    paymentStatement.BSB = (string)transaction.Element("BSB");
                    paymentStatement.AccountName = (string)transaction.Element("AccountName");
                    paymentStatement.AccountNumber = (string)transaction.Element("AccountNumber");
                    // The explicit int cast throws if Amount is missing or is not a whole number.
                    paymentStatement.TransactionAmount = (int)transaction.Element("Amount");
                    paymentStatement.DebitCreditIndicator = (string)transaction.Element("DebitCreditIndicator");
                    paymentStatement.LodgementReference = (string)transaction.Element("LodgementReference");
                }
                foreach (var total in doc.Descendants("Total"))
                {
                    // Both must be whole numbers. A missing element throws and aborts the whole
                    // read. The amount is in cents, like the line amounts, and is kept in dollars.
                    paymentStatement.Total = ConvertCentToDollar((int)total.Element("Amount"));
                    paymentStatement.ItemCount = (int)total.Element("Items");
                }

                //Payment Statement Lines
                paymentStatementLines = BuildPaymentLine(doc);
            
                // Lines is the list copy returned by BuildPaymentLine.
                paymentStatement.Lines = paymentStatementLines;
               
            }
            catch (Exception ex)
            {
                // Every failure inside the try is rethrown as an ArgumentException whose message
                // is the full text of the original exception, stack trace included. The original
                // is not attached as the inner exception.
                throw new ArgumentException(ex.ToString());

            }
        }

        public override PaymentStatement PaymentStatement()
        {
            // Returns the same instance on every call, and nothing is parsed again.
            return paymentStatement;
        }

        /// <summary>
        /// Appends to the paymentStatementLines field and returns a new list copy of it. It
        /// therefore relies on the field being empty when the constructor makes its single call.
        /// </summary>
        private List<IPaymentStatementLine> BuildPaymentLine(XDocument xDocument)
        {

            foreach (var paymentInvoice in xDocument.Descendants("Item"))
            {
                paymentStatementLines.Add(
                    new PaymentStatementLine
                    {
                        InvoiceNumber = (string)paymentInvoice.Element("InvoiceNumber"),
                        Amount = ConvertCentToDollar(((string)paymentInvoice.Element("Amount")).N15StringToDecimal().To2Dp()),
                        PaymentAdjustmentDate = DateTime.ParseExact(paymentInvoice.Element("PaymentAdjustmentDate").Value.Left(10), SDateFormat, CultureInfo.InvariantCulture),
                        ProviderType = (string)paymentInvoice.Element("ProviderType"),
                        PaymentMethod = (string)paymentInvoice.Element("PaymentMethod"),
                        PaymentDescriptionType = (string)paymentInvoice.Element("PaymentDescriptionType"),
                    });

            }
            return paymentStatementLines.ToList();
        }

        /// <summary>
        /// Divides by 100 in decimal arithmetic, so 150000 gives 1500 and 7 gives 0.07, with no
        /// rounding.
        /// </summary>
        private static decimal ConvertCentToDollar(decimal amount)
        {
            const decimal dollar = 100;
            return amount / dollar;
        }
    }
}
