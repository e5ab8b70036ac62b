/*
 * Identifies the format of a payment file from its first bytes, then turns the file into a payment
 * statement. ImportAssistStatement calls SniffFormat and throws a service exception when no format
 * matches. Otherwise it builds a MycXmlReader over the same stream and returns that reader's
 * statement. SniffFormat needs a readable, seekable stream. It rewinds the stream after peeking,
 * so the reader starts from position zero.
 */
namespace VALNEVIK.Huxley.ClientApplicationServices.Services
{
    using System;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;

    using VALNEVIK.Huxley.API;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Entities.MPS.ImportAssist;
    using VALNEVIK.Huxley.API.Services.MPS.ImportAssist;
    using VALNEVIK.Huxley.ClientApplicationServices.Payments.ImportAssist;
    using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
    using VALNEVIK.Huxley.Services.Core;


    [RegisterProfiledType(typeof(IImportAssistService))]
    public class ImportAssistService : Service, IImportAssistService
    {
        internal enum PaymentFileFormat
        {
            /// <summary>
            /// MYC  ASCII
            /// </summary>
            MYC,
                
            Unknown
        }

        public ImportAssistService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        public IPaymentStatement ImportAssistStatement(Stream data)
        {
            var format = SniffFormat(data);
            if (format == PaymentFileFormat.Unknown)
            {
                // Cannot identify file format
                throw new HuxleyServiceException(ExceptionCodes.CouldNotIdentifyImportAssistFileFormat, "Unknown Import file format.");
            }

            MycFormatReader reader;

            try
            {
                if (format == PaymentFileFormat.MYC)
                {
                    reader = new MycXmlReader(data);
                }
                else
                {
                    throw new NotImplementedException("Someone added a format and didn't tell me...!");
                }
            }
            catch (Exception)
            {
                throw;
            }
            return reader.PaymentStatement();
        }

        private static PaymentFileFormat SniffFormat(Stream data)
        {
            // Streams must be seek/readable
            if (!data.CanRead || !data.CanSeek)
            {
                throw new HuxleyServiceException(
                    ExceptionCodes.GeneralError,
                    "Import file format cannot be detected, data Stream doesn't support Seek or Read.");
            }

            var buffer = new byte[1024];
            // Read may return fewer than 1024 bytes, so only the count actually read is decoded; a
            // short or empty file simply gives a shorter or empty preamble.
            var actual = data.Read(buffer, 0, 1024);
            // Rewinds so the reader built afterwards sees the file from its first byte.
            data.Seek(0, SeekOrigin.Begin);

            // Any byte above 0x7F decodes to '?', which leaves the ASCII tag names the regex looks
            // for intact.
            var encoding = Encoding.ASCII;
            var chars = new char[encoding.GetCharCount(buffer, 0, actual)];
            encoding.GetDecoder().GetChars(buffer, 0, actual, chars, 0);

            var preamble = new string(chars);

            // Matches an opening Summary tag followed later by an AdviceDate tag name, in any case
            // and across line breaks; if AdviceDate starts beyond the first 1024 bytes, the file
            // counts as Unknown.
            var myc = new Regex(
                    @"<Summary\b[^>]*>.*<AdviceDate\b",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (myc.IsMatch(preamble))
            {
                return PaymentFileFormat.MYC;
            }
            return PaymentFileFormat.Unknown;
        }
    }
}
