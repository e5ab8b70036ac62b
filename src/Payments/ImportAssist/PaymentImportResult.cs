/*
 * Plain settable record for one import problem, handed out as IPaymentImportResult. Errors set
 * Type, OriginalAdviceDate, OriginalPayeeNumber and ImportException, while warnings set Type,
 * ImportedLine and ImportException; the remaining properties are not set by either.
 */
using System;

namespace VALNEVIK.Huxley.ClientApplicationServices.Payments.ImportAssist
{
    internal class PaymentImportResult : API.Entities.MPS.ImportAssist.IPaymentImportResult
    {
        public API.Entities.MPS.ImportAssist.ImportAssistResultType Type { get; set; }
        public string OriginalDate { get; set; }
        public string OriginalCheque { get; set; }
        public string OriginalPayee { get; set; }
        public string OriginalAdviceDate { get; set; }
        public string OriginalPayeeNumber { get; set; }
        public string OriginalInvoiceNumber { get; set; }
        public string OriginalAmount { get; set; }
        public string PaymentAdjustmentDate { get; set; }
        public API.Entities.MPS.ImportAssist.IPaymentStatementLine ImportedLine { get; set; }
        public Exception ImportException { get; set; }
    }
}
