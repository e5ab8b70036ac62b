/*
 * Base for readers that turn a payment advice stream into a PaymentStatement. A subclass gets the
 * stream through the constructor, reads it from _data, and records problems with single entries
 * through LogError and LogWarning. Both methods append to one private result list that lasts as
 * long as the reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VALNEVIK.Huxley.API.Entities.MPS.ImportAssist;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.ClientApplicationServices.Payments.ImportAssist
{
    internal abstract class MycFormatReader : IMycFormatReader
    {
        protected readonly Stream _data;
        /// <summary>
        /// Results build up in call order and are never cleared, with one list per reader instance.
        /// </summary>
        private readonly IList<IPaymentImportResult> _results = new List<IPaymentImportResult>();

        protected MycFormatReader(Stream data)
        {
            _data = data;
        }

        /// <summary>
        /// Error entries keep the raw advice date and payee number text, passed through RemoveCRLF,
        /// instead of a parsed line.
        /// </summary>
        protected void LogError(string adviceDate, string payeeNumber, Exception exception)
        {
            _results.Add(new PaymentImportResult {
                                                     Type = ImportAssistResultType.Error,
                                                     OriginalAdviceDate = adviceDate.RemoveCRLF(),
                                                     OriginalPayeeNumber = payeeNumber.RemoveCRLF(),
                                                     ImportException = exception
                                                 });
        }

        protected void LogWarning(IPaymentStatementLine importedLine, Exception exception)
        {
            _results.Add(new PaymentImportResult {
                                                     Type = ImportAssistResultType.Warning,
                                                     ImportedLine = importedLine,
                                                     ImportException = exception
                                                 });
        }

        public abstract PaymentStatement PaymentStatement();
    }
}
