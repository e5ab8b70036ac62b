/*
 * Checks the import-assist service on an XML remittance advice. One test reads every field of a
 * valid advice. The other feeds it text in an unknown format, a stream that cannot seek and a
 * total that is not a number, and checks how each one is refused.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.MPS.ImportAssist;
using Xunit;

namespace VALNEVIK.Huxley.ClientApplicationServices.Tests
{
    public class ImportAssistTests
    {
        /// <summary>
        /// Only the total varies. Amounts are in cents, so the items 12345 and 50 add up to the
        /// default total 12395. Dates are day first, so 03/11/2025 is 3 November.
        /// </summary>
        private static Stream Myc(string totalAmount)
        {
            var xml = string.Format(
                "<Advice><Summary><AdviceDate>03/11/2025 10:00</AdviceDate><PayeeNumber>P1</PayeeNumber><Company>Test Co</Company></Summary>"
                + "<TransactionDetails><TransactionDate>04/11/2025</TransactionDate><BSB>062-000</BSB><Amount>12395</Amount></TransactionDetails>"
                + "<Total><Amount>{0}</Amount><Items>2</Items></Total>"
                + "<Item><InvoiceNumber>I1</InvoiceNumber><Amount>12345</Amount><PaymentAdjustmentDate>01/11/2025</PaymentAdjustmentDate></Item>"
                + "<Item><InvoiceNumber>I2</InvoiceNumber><Amount>50</Amount><PaymentAdjustmentDate>02/11/2025</PaymentAdjustmentDate></Item></Advice>",
                totalAmount);
            return new MemoryStream(Encoding.ASCII.GetBytes(xml));
        }

        [Fact]
        public void ImportAssistStatement_reads_a_remittance_advice()
        {
            using (var host = new Host())
            {
                var statement = host.Create<IImportAssistService>().ImportAssistStatement(Myc("12395"));

                Assert.Equal(new DateTime(2025, 11, 3), statement.AdviceDate);
                Assert.Equal("P1", statement.PayeeNumber);
                Assert.Equal(new DateTime(2025, 11, 4), statement.TransactionDate);
                // The transaction amount stays the raw 12395, while the total and line amounts are
                // divided by 100: 12395 gives 123.95 and 50 gives 0.5.
                Assert.Equal(12395, statement.TransactionAmount);
                Assert.Equal(123.95m, statement.Total);
                Assert.Equal(2, statement.ItemCount);
                Assert.Equal(new[] { "I1", "I2" }, statement.Lines.Select(l => l.InvoiceNumber));
                Assert.Equal(new[] { 123.45m, 0.5m }, statement.Lines.Select(l => l.Amount));
                Assert.Equal(new DateTime(2025, 11, 1), statement.Lines[0].PaymentAdjustmentDate);
            }
        }

        [Fact]
        public void ImportAssistStatement_rejects_other_formats_unseekable_streams_and_bad_totals()
        {
            using (var host = new Host())
            {
                var service = host.Create<IImportAssistService>();

                var csv = new MemoryStream(Encoding.ASCII.GetBytes("Date,Amount\n01/11/2025,12.00\n"));
                var unknown = Assert.Throws<HuxleyServiceException>(() => service.ImportAssistStatement(csv));
                Assert.Equal(ExceptionCodes.CouldNotIdentifyImportAssistFileFormat, unknown.Code);

                // GZipStream cannot seek, and the service is expected to refuse it with the
                // general error code, not the unknown-format code.
                var unseekable = new GZipStream(Myc("12395"), CompressionMode.Decompress);
                Assert.Equal(ExceptionCodes.GeneralError, Assert.Throws<HuxleyServiceException>(() => service.ImportAssistStatement(unseekable)).Code);

                // A total that is not a number comes out as a plain ArgumentException, not as a
                // HuxleyServiceException with a code.
                Assert.Throws<ArgumentException>(() => service.ImportAssistStatement(Myc("twelve")));
            }
        }
    }
}
