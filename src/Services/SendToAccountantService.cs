/*
 * Writes an export for an accountant: an info file that lists the extracts, a tab-separated ledger
 * file with client details, accounts and journal rows, and optionally a BAS link file.
 * SendToAccountant drives the sequence. It picks the folder, fills the shared string and date
 * fields through GetRequiredGeneralInfo, writes the info file, then writes the ledger file for
 * Backup or Both and the BAS file when requested. The generate methods read those instance fields,
 * so they depend on GetRequiredGeneralInfo having run first. The entity id combines a stored
 * seconds-since-1990 value, rendered as a timestamp, with the licence serial. Progress is reported
 * on two counters with different divisors.
 */
namespace VALNEVIK.Huxley.ClientApplicationServices.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    using VALNEVIK.Huxley.API;
    using VALNEVIK.Huxley.API.Configuration;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
    using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
    using VALNEVIK.Huxley.API.Services.Core;
    using VALNEVIK.Huxley.API.Services.Helpers;
    using VALNEVIK.Huxley.ApplicationServices.BASLink;
    using VALNEVIK.Huxley.Presentation.API.Export;
    using VALNEVIK.Huxley.Services.Core;

    using ThirteenPeriodOptions = VALNEVIK.Huxley.API.Services.Helpers.ImportExportService.ThirteenPeriodOptions;

    [RegisterProfiledType(typeof(ISendToAccountantService))]
    public class SendToAccountantService : Service, ISendToAccountantService
    {
        /// <summary>
        /// Divisor for the _count scale; fires with _count 1 to 4 give 20, 40, 60 and 80 per cent.
        /// </summary>
        private const int NUMBER_OF_STEPS_STA = 5;
        
        /// <summary>
        /// Divisor for the _valnevikAoCount scale; six fires with counts 1 to 6 give 16, 33, 50,
        /// 66, 83 and 100 under integer division.
        /// </summary>
        private const int NUMBER_OF_STEPS_MYOBAO = 6;

        public event SendToAccountantProgress SendToAccountantProgress;

        /// <summary>
        /// Captured once when the instance is built, so every export from one instance shares the
        /// same DateExtracted and BatchID, and a newly stored entity id counts the seconds from
        /// 1990 to this moment.
        /// </summary>
        private DateTime _fileCreateTime = Utilities.DateUtility.NowForServices();
        
        private int _count = 1;
        
        private int _valnevikAoCount = 1;
        
        /// <summary>
        /// Read at index _valnevikAoCount - 2 right after the counter is post-incremented, so the
        /// six entries line up with the six fires on the ledger-file scale.
        /// </summary>
        private readonly string[] _aoDescriptions = new[] { "Version Header             Step 1 of 6", "Client Details             Step 2 of 6", "Chart Header           Step 3 of 6", "Chart of Accounts             Step 4 of 6", "Journal Header              Step 5 of 6", "Journal Transactions           Step 6 of 6" };

        /// <summary>
        /// ExtractCount text for the info file: "2" only when a BAS file is generated for an option
        /// other than Form, else "1"; GenerateBasLinkTxt sets it back to "1" on a validation
        /// failure.
        /// </summary>
        private string _numOfFiles;
        
        /// <summary>
        /// The entity id wrapped in braces; with no licence serial the id is empty and this is just
        /// "{}".
        /// </summary>
        private string _entityId;
        
        private string _batchId;
        
        /// <summary>
        /// Creation time as yyyyMMddHHmmss; _batchId holds the same text.
        /// </summary>
        private string _dateExtracted;

        /// <summary>
        /// Licence serial with a space inserted after its fourth and eighth characters, or empty
        /// without a serial; set as a side effect of HandleAoEntityId.
        /// </summary>
        private string _registrationNumber;
        
        private string _dataFileName;
        
        /// <summary>
        /// yyyyMMdd of the day before the next anniversary of the company's financial year start,
        /// independent of the selected year.
        /// </summary>
        private string _financialYearEnd;
        
        /// <summary>
        /// yyyyMMdd forms of _startDate and _endDate; the info file writes RangeStart only in the
        /// ledger section.
        /// </summary>
        private string _rangeStart;
        
        private string _rangeEnd;
        
        private DateTime _startOfFy;
        
        private DateTime _startDate;
        
        private DateTime _endDate;
        
        private string _path;

        /// <summary>
        /// Opens only the ledger file; the info file and the BAS file are created with FileStream
        /// directly.
        /// </summary>
        private readonly Func<string, FileMode, Stream> _fileStreamFactory;

        public SendToAccountantService(ICompanyFile cf) : this(cf, (path, mode) => new FileStream(path, mode)) { }

        public SendToAccountantService(ICompanyFile cf, Func<string, FileMode, Stream> fileStreamFactory) : base(cf)
        {
            _fileStreamFactory = fileStreamFactory;
        }

        public void SendToAccountant(
            ImportExportService.SendToAccountantAction action,
            ImportExportService.SendToAccountantOption option,
            int selectedFy,
            int startFyMonth,
            int endFyMonth,
            bool include13Period,
            int accountantId,
            IBASLinkOptions basOptions,
            int formId,
            bool isBasGenerated,
            string myeFileName)
        {
            // Create client side xml file
            _path = CreateDefaultFolder(action);
            // Resets the step counter so a repeated export on the same instance starts again at 20
            // per cent.
            _count = 1;

            // Extract line into strings needed to be output.
            GetRequiredGeneralInfo(option, selectedFy, startFyMonth, endFyMonth, isBasGenerated);
            
            // Write the Extract.inf file.
            GenerateExtractInf(option, isBasGenerated);

            // With _count 1 this reports (1 * 100) / 5 = 20; the post-increment leaves 2 for the
            // ledger steps.
            FireSendToAccountantProgressEvent((_count++ * 100) / NUMBER_OF_STEPS_STA, "Creating Client Details");

            // The ledger file is produced only for Backup or Both, while the BAS step below
            // depends only on isBasGenerated.
            if (option == ImportExportService.SendToAccountantOption.Backup || option == ImportExportService.SendToAccountantOption.Both)
            {
                // Generate ValnevikAo.text file
                _valnevikAoCount = 1;
                GenerateValnevikAoTxt(include13Period);
            }

            if (isBasGenerated)
            {
                // Runs after the info file is written, because on a validation failure it rewrites
                // that file without the BASLINK section.
                GenerateBasLinkTxt(option, basOptions, formId);
            }
        }

        /// <summary>
        /// Returns false when sectionDate falls before the purge date (if one is set) or before the
        /// convert date; a null sectionDate passes both checks and returns true.
        /// </summary>
        public bool CheckFinancialDateValidation(DateTime? sectionDate)
        {
            var valnevikAoService = CompanyFile.Application.CreateService<ICompanySettingsService>(CompanyFile);
            var settings = ((IIntCompanySettings)valnevikAoService.GetSettings());

            var purgeDate = settings.PurgeDate;
            var convertDate = CompanyFile.AccountingProperties.ConvertDate;
            

            if (purgeDate != null && sectionDate != null && sectionDate.Value < purgeDate)
            {
                return false;
            }

            if (sectionDate != null && sectionDate.Value < convertDate)
            {
                return false;
            }

            return true;
        }

        // Returns false when no Entity Id can be made from the licence serial number.
        // For new file it will just create a new Entity Id.
        public bool CheckAndGenerateAoEntityId()
        {
            var valnevikAoService = CompanyFile.Application.CreateService<ICompanySettingsService>(CompanyFile);
            var settings = ((IIntCompanySettings)valnevikAoService.GetSettings());

            // A zero AOEntityId means none is stored yet; both branches fail only when
            // HandleAoEntityId is empty, which happens only when the licence serial is null or
            // empty.
            if (settings.AOEntityId == 0)
            {
                // For new file just create a new Entity Id and save it back to the db
                if (string.IsNullOrEmpty(HandleAoEntityId()))
                {
                    return false;
                }
                // HandleAoEntityId above read the still-zero setting, so it only tested for a
                // serial; the stored value is the creation time in seconds since 1990, and the int
                // cast drops the fractional second.
                double encryptedAoEntityId = EncryptAoEntityId();
                settings.AOEntityId = (int)encryptedAoEntityId;

                valnevikAoService.SetSettings(settings);
            }
            else
            {
                if (string.IsNullOrEmpty(HandleAoEntityId()))
                {
                    return false;
                }
            }

            return true;
        }

        private void GenerateBasLinkTxt(ImportExportService.SendToAccountantOption option, IBASLinkOptions basOptions, int formId)
        {
            var basLinkService = CompanyFile.Application.CreateService<IBASLinkService>(CompanyFile);

            // The BAS file is built in memory first, so nothing is written to disk if
            // CreateBASLinkFile throws.
            using (var ms = new MemoryStream())
            {
                try
                {
                    // Passes the current subscribers of this service's progress event, so the BAS
                    // service reports to the same listeners.
                    basLinkService.CreateBASLinkFile(basOptions, formId, null, ms, SendToAccountantProgress);
                }
                catch (HuxleyValidationException)
                {
                    // On a validation failure the info file is rewritten with ExtractCount 1 and
                    // no BASLINK section, so it lists no BAS file that was never written; the
                    // exception then goes back to the caller.
                    _numOfFiles = "1";
                    GenerateExtractInf(option, false); // Update Extractinf without BASLINK
                    throw;
                }

                // FileMode.Create overwrites an earlier BAS file; MemoryStream.WriteTo copies the
                // whole buffer whatever the stream position.
                using (var fileStream = new FileStream(_path + Resource1.STA_BASLink_FileName, FileMode.Create))
                {
                    ms.WriteTo(fileStream);
                    fileStream.Close();
                    ms.Close();
                }
            }
        }

        /// <summary>
        /// Writes the version header, client details, accounts section and journal section in this
        /// order, then a closing blank line; _valnevikAoCount has to be 1 on entry, or the
        /// description index would be out of step or out of range.
        /// </summary>
        internal void GenerateValnevikAoTxt(bool include13Period)
        {
            // With _valnevikAoCount 1 on entry, arguments are evaluated left to right, so this
            // reports (1 * 100) / 6 = 16 and then reads index 2 - 2 = 0, the version header text.
            FireSendToAccountantProgressEvent((_valnevikAoCount++ * 100) / NUMBER_OF_STEPS_MYOBAO, _aoDescriptions[_valnevikAoCount - 2]);

            // The whole file is assembled in memory and copied to the stream in one step at the
            // end; FileMode.Create replaces an earlier ledger file.
            using (Stream valnevikAo = _fileStreamFactory(_path + Resource1.STA_AO_FileName, FileMode.Create))
            using (var ms = new MemoryStream())
            {
                // Write Version Header and Extract File for start.
                byte[] preamble = Encoding.UTF8.GetBytes("[VALNEVIK2000.05]" + Environment.NewLine);
                ms.Write(preamble, 0, preamble.Length);
                var converted = GenerateValnevikAoClientDetails();
                preamble = Encoding.UTF8.GetBytes(converted);
                ms.Write(preamble, 0, preamble.Length);

                // Write Accounts Header
                FireSendToAccountantProgressEvent((_count++ * 100) / NUMBER_OF_STEPS_STA, "Creating Account Details");
                // The step fired just above reports 40, then 60 before the journal and 80 after
                // it; these interleave with the 33, 50, 66, 83 and 100 fired inside the
                // generators, so listeners see percentages that do not rise steadily.
                converted = GenerateValnevikAoChartOfAccounts(include13Period);
                preamble = Encoding.UTF8.GetBytes(converted);
                ms.Write(preamble, 0, preamble.Length);

                // Write journal transactions
                FireSendToAccountantProgressEvent((_count++ * 100) / NUMBER_OF_STEPS_STA, "Creating Transactions");
                converted = GenerateValnevikAoJournalTransactions(include13Period);
                preamble = Encoding.UTF8.GetBytes(converted);
                ms.Write(preamble, 0, preamble.Length);
                FireSendToAccountantProgressEvent((_count++ * 100) / NUMBER_OF_STEPS_STA, "Creating Transactions");
                converted = Environment.NewLine;
                preamble = Encoding.UTF8.GetBytes(converted);
                ms.Write(preamble, 0, preamble.Length);

                ms.Seek(0, SeekOrigin.Begin);
                ms.WriteTo(valnevikAo);
                
                valnevikAo.Close();
                ms.Close();
            }
        }

        private string GenerateValnevikAoClientDetails()
        {
            var region = CompanyFile.ProductProfile.ComplianceRegion;
            var companyAddress = FormatCompanyAddress();
            // Australian files put the space-stripped ABN and the ABN branch in the two number
            // columns; any other region uses the sales tax number without hyphens, then the
            // space-stripped ABN.
            var abn = (region == ComplianceRegion.AU) ? FormatAbn() : FormatSalesTaxNo(); // a.k.a registered number
            var branch = (region == ComplianceRegion.AU) ? CompanyFile.Company.ABNBranch : FormatAbn(); // a.k.a company number

            var aoContent = CreateValnevikClientDetails(companyAddress, abn, branch);
            // Second ledger step: (2 * 100) / 6 = 33 with description index 1, fired after the
            // details line is built.
            FireSendToAccountantProgressEvent((_valnevikAoCount++ * 100) / NUMBER_OF_STEPS_MYOBAO, _aoDescriptions[_valnevikAoCount - 2]);
            return aoContent;
        }

        internal string FormatMultiLineIntoSingleLine(string multiLine)
        {
            var newLine = new[] { Environment.NewLine };
            // Splits only on Environment.NewLine, drops empty pieces and appends a space after
            // each, so "Line1", NewLine, NewLine, "Line2" becomes "Line1 Line2 " with a trailing
            // space; null or whitespace-only input gives an empty string.
            return string.IsNullOrWhiteSpace(multiLine) ? string.Empty : multiLine.Split(newLine, StringSplitOptions.RemoveEmptyEntries).Aggregate(string.Empty, (current, s) => current + s + " ");
        }

        internal string FormatCompanyAddress()
        {
            return FormatMultiLineIntoSingleLine(CompanyFile.Company.Address);
        }

        internal string FormatAbn()
        {
            // Removes spaces only, so "12 345 678 901" becomes "12345678901"; null or blank gives
            // an empty string.
            return string.IsNullOrWhiteSpace(CompanyFile.Company.ABN) ? string.Empty : CompanyFile.Company.ABN.Replace(" ", string.Empty);
        }

        internal string FormatSalesTaxNo()
        {
            // Removes hyphens only, so "123-456-789" becomes "123456789"; null or blank gives an
            // empty string.
            return string.IsNullOrWhiteSpace(CompanyFile.Company.SalesTaxNO) ? string.Empty : CompanyFile.Company.SalesTaxNO.Replace("-", string.Empty);
        }

        private string CreateValnevikClientDetails(string companyAddress, string abnOrGstRegistration, string abnBranchOrCompanyRegistration)
        {
            const char Tab = '\t';

            // One tab-separated line ending the client block: file name, address, registered
            // number, branch or company number, then the start and end dates as dd/MM/yyyy with
            // day and month zero-padded by hand.
            return _dataFileName + Tab //Client's Data File name
                   + companyAddress + Tab //Client's Address
                   + abnOrGstRegistration + Tab //ABN or GST Registration
                   + abnBranchOrCompanyRegistration + Tab //ABN Branch or Company Registration
                   + ((_startDate.Day).ToString().PadLeft(2, '0') + "/" + (_startDate.Month).ToString().PadLeft(2, '0') + "/" + (_startDate.Year).ToString()) + Tab //Start of Data
                   + ((_endDate.Day).ToString().PadLeft(2, '0') + "/" + (_endDate.Month).ToString().PadLeft(2, '0') + "/" + (_endDate.Year).ToString()) + Environment.NewLine; //End of Data
        }

        private string GenerateValnevikAoChartOfAccounts(bool include13Period)
        {
            // The section starts with an [ACCOUNTS] line, then one tab-separated row per account:
            // number, link code, name and balance.
            var chart = new StringBuilder("[ACCOUNTS]").Append(Environment.NewLine);
            FireSendToAccountantProgressEvent((_valnevikAoCount++ * 100) / NUMBER_OF_STEPS_MYOBAO, _aoDescriptions[_valnevikAoCount - 2]);

            var preferencesService = CompanyFile.Application.CreateService<ICompanyPreferencesService>(CompanyFile);
            var preferences = ((IIntCompanyPreferences)preferencesService.GetPreferences());
            // When the preference is off, the link code column is left empty but still written,
            // keeping four columns on every row.
            bool prefUseAccountantLinkCode = preferences.UseAccountantLinkCode;

            var fromDate = _startDate;
            int startMonth = CompanyFile.AccountingProperties.StartOfFinancialYear.Month;
            // Balances are written only when the export starts in the financial-year start month,
            // and then only for balance sheet accounts; in all other cases the balance column is
            // empty.
            bool isNewFileMat = (fromDate.Month == startMonth);
            var accountService = CompanyFile.Application.CreateService<IAccountPresentationExportService>(CompanyFile);
            
            // Rows whose IsHeader is "H" are skipped; include13Period is passed through to the
            // account service.
            foreach (var account in accountService.GetItems(fromDate,
                                                            include13Period
                                                                ? ThirteenPeriodOptions.Include
                                                                : ThirteenPeriodOptions.Exclude).Where(a=>a.IsHeader != "H"))
            {
                string acctlinkCode = prefUseAccountantLinkCode ? account.AccountantLinkCode : string.Empty;
                // The first character of AccountType is dropped and the rest is parsed; text that
                // does not parse leaves acctType 0, and an empty AccountType makes Remove throw.
                string format = account.AccountType.Remove(0, 1);
                int acctType = 0;
                int.TryParse(format, out acctType);

                // Types 6 to 11 have their sign reversed, so a type 7 balance of 150 is written as
                // -150.00; every other type keeps the stored sign.
                decimal convertedBal = ((6 == acctType) || (7 == acctType) || (8 == acctType) || (9 == acctType) || (10 == acctType) || (11 == acctType)) ? (-(decimal)account.CurrentBalance) : ((decimal)account.CurrentBalance);
                // F2 formats with the current culture, so the decimal separator follows the
                // machine's settings.
                string currentBalance = (isNewFileMat && account.IsBalanceSheetAccount) ? convertedBal.ToString("F2") : string.Empty;
                chart.Append(account.AccountNumber).Append("\t").Append(acctlinkCode).Append("\t").Append(account.AccountName).Append("\t").Append(currentBalance).Append(Environment.NewLine);
            }

            // (4 * 100) / 6 = 66 with description index 3, fired after all account rows are built.
            FireSendToAccountantProgressEvent((_valnevikAoCount++ * 100) / NUMBER_OF_STEPS_MYOBAO, _aoDescriptions[_valnevikAoCount - 2]);

            return chart.ToString();
        }
        
        private string GenerateValnevikAoJournalTransactions(bool include13Period)
        {
            var journalTxnList = new StringBuilder("[JOURNAL]").Append(Environment.NewLine);

            // Starts at -1 and is then set to the first row's EventRecordId, so no blank line is
            // written before the first group.
            int? recordIdentifier = -1;
            Decimal tempAmount = 0;
            // (5 * 100) / 6 = 83 with description index 4.
            FireSendToAccountantProgressEvent((_valnevikAoCount++ * 100) / NUMBER_OF_STEPS_MYOBAO, _aoDescriptions[_valnevikAoCount - 2]);

            var transactionJournalService = CompanyFile.Application.CreateService<ITransactionJournalPresentationExportService>(CompanyFile);

            var transactions = transactionJournalService.GetItems(_startDate, _endDate);

            // A null result leaves just the [JOURNAL] header line.
            if (transactions != null)
            {
                if (!include13Period)
                {
                    transactions = transactions.Where(x => !x.Is13Period); // Exclude new record from journal, if user does not Include 13 Period Account Balances in Set Period
                }

                if (transactions.Count() > 0)
                {
                    recordIdentifier = transactions.First().EventRecordId;
                }

                foreach (var x in transactions)
                {
                    // A blank line separates runs of rows that share an EventRecordId; only
                    // consecutive rows are grouped, so the layout follows the order the service
                    // returns.
                    if (x.EventRecordId != recordIdentifier)
                    {
                        // if record id is different, append NewLine
                        journalTxnList.Append(Environment.NewLine);
                        recordIdentifier = x.EventRecordId;
                    }

                    if (x.Amount != null)
                    {
                        tempAmount = (decimal)x.Amount;

                        // Credit rows are written negative, so a credit of 25.5 becomes -25.50.
                        if (x.IsCredit == "Y")
                        {
                            tempAmount = -tempAmount;
                        }
                    }

                    // Invariant culture keeps the day-first order and the slashes whatever the
                    // machine's settings.
                    string predate = (x.DateOccurred).ToString("dd/MM/yyyy", (CultureInfo.InvariantCulture));

                    // Each row holds the date, EventId, AccountId, signed amount and the memo
                    // flattened to one line, separated by tabs.
                    journalTxnList.Append(predate).Append("\t").Append(x.EventId).Append("\t").Append(x.AccountId).Append("\t").Append(tempAmount.ToString("F2")).Append("\t").Append(FormatMultiLineIntoSingleLine(x.Memo)).Append(Environment.NewLine);
                }
            }

            // (6 * 100) / 6 = 100 with description index 5, the last entry.
            FireSendToAccountantProgressEvent((_valnevikAoCount++ * 100) / NUMBER_OF_STEPS_MYOBAO, _aoDescriptions[_valnevikAoCount - 2]);
            
            return journalTxnList.ToString();
        }

        private string CreateDefaultFolder(ImportExportService.SendToAccountantAction action)
        {
            string path = null;

            // Export writes into a folder under the user's documents path and creates it if
            // missing; Email writes into the system temp path; any other action returns null.
            switch (action)
            {
                case ImportExportService.SendToAccountantAction.Export:
                    {
                        path = Application.GetCurrentUserDocumentsPath(false) + Resource1.STA_AOLink_FolderName;

                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        break;
                    }
                case ImportExportService.SendToAccountantAction.Email:
                    {
                        path = Path.GetTempPath();
                        break;
                    }
            }
            return path;
        }
        
        private string HandleAoEntityId()
        {
            var valnevikAoService = CompanyFile.Application.CreateService<ICompanySettingsService>(CompanyFile);
            var settings = ((IIntCompanySettings)valnevikAoService.GetSettings());
            string encryptedAoEntityId = string.Empty;
            _registrationNumber = string.Empty;

            var license = CompanyFile.Licence;
            var serialNumber = license.SerialNumber;

            // Without a serial the id stays empty, which CheckAndGenerateAoEntityId reports as
            // false and GetRequiredGeneralInfo turns into "{}".
            if (!string.IsNullOrEmpty(serialNumber))
            {
                // The second Insert counts the first space, so "123456789012" becomes "1234 5678
                // 9012"; a serial shorter than eight characters makes Insert throw.
                serialNumber = serialNumber.Insert(4, " ").Insert(9, " ");
                // The id is the stored seconds rendered as yyyyMMddHHmmss followed by the spaced
                // serial; a stored 0 gives "19900101000000" in front.
                encryptedAoEntityId = DecryptAoEntityId(settings.AOEntityId) + serialNumber;

                _registrationNumber = serialNumber;
            }
            return encryptedAoEntityId;
        }

        private double EncryptAoEntityId()
        {
            // Returns the seconds, fraction included, from 1 January 1990 to _fileCreateTime; a
            // time at or before that point gives 0.
            DateTime dt = new DateTime(1990, 1, 1, 0, 0, 0);
            double ticks = (_fileCreateTime - dt).Ticks;
            double tSecs = 0;

            if (ticks > 0)
                tSecs = ticks / TimeSpan.TicksPerSecond;

            return tSecs;
        }
        
        private static string DecryptAoEntityId(int timeSecs)
        {
            // Reverses EncryptAoEntityId to the second: 86400 gives "19900102000000", as
            // yyyyMMddHHmmss with zero padding.
            var dt = new DateTime(1990, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds(timeSecs);

            return (dt.Year).ToString() + (dt.Month).ToString().PadLeft(2, '0') + (dt.Day).ToString().PadLeft(2, '0') + (dt.Hour).ToString().PadLeft(2, '0') + (dt.Minute).ToString().PadLeft(2, '0') + (dt.Second).ToString().PadLeft(2, '0');
        }


        private void GetRequiredGeneralInfo(ImportExportService.SendToAccountantOption option, int selectedFY, int startFyMonth, int endFyMonth, bool isBasGenerated)
        {
            // Form with a BAS file counts one extract because only the BASLINK section is written
            // for Form.
            _numOfFiles = isBasGenerated ? ((option == ImportExportService.SendToAccountantOption.Form) ? "1" : "2") : "1";

            _startOfFy = CompanyFile.AccountingProperties.StartOfFinancialYear;

            // When LastFiscalMonth is not 12, one year is subtracted: with a 1 July start and
            // LastFiscalMonth 6, selectedFy Y gives fy 1 July of Y - 1; LastFiscalMonth 12 keeps
            // year Y.
            var previousFy = (CompanyFile.AccountingProperties.LastFiscalMonth == 12) ? 0 : 1;
            var fy = new DateTime(selectedFY - previousFy, _startOfFy.Month, _startOfFy.Day, 0, 0, 0, DateTimeKind.Unspecified);

            // The month arguments are offsets from fy: 0 and 11 with a 1 July start give 1 July of
            // Y - 1 through 30 June of Y, since the end is the day before the month after
            // endFyMonth.
            _startDate = fy.AddMonths(startFyMonth);
            _endDate = fy.AddMonths(endFyMonth + 1).AddDays(-1); // last day of month;
            
            // Called both for its value and because it sets _registrationNumber, which the info
            // file reads.
            var encryptedAoEntityId = HandleAoEntityId();

            _dateExtracted = _fileCreateTime.Year.ToString() + _fileCreateTime.Month.ToString().PadLeft(2, '0') + _fileCreateTime.Day.ToString().PadLeft(2, '0')
                                          + _fileCreateTime.Hour.ToString().PadLeft(2, '0') + _fileCreateTime.Minute.ToString().PadLeft(2, '0') + _fileCreateTime.Second.ToString().PadLeft(2, '0');
            _batchId = _dateExtracted;
        
            _dataFileName = CompanyFile.Company.CompanyName;

            // With a 1 July start in year Y this gives Y + 1 followed by "0630"; PadLeft(2) leaves
            // four-digit years unchanged.
            _financialYearEnd = (_startOfFy.AddYears(1).AddDays(-1).Year).ToString().PadLeft(2, '0') + (_startOfFy.AddYears(1).AddDays(-1).Month).ToString().PadLeft(2, '0') + (_startOfFy.AddYears(1).AddDays(-1).Day).ToString().PadLeft(2, '0');
            _rangeStart = (_startDate.Year).ToString().PadLeft(2, '0') + (_startDate.Month).ToString().PadLeft(2, '0') + (_startDate.Day).ToString().PadLeft(2, '0');
            _rangeEnd = (_endDate.Year).ToString().PadLeft(2, '0') + (_endDate.Month).ToString().PadLeft(2, '0') + (_endDate.Day).ToString().PadLeft(2, '0');
            _entityId = '{' + encryptedAoEntityId + '}';
        }

        private void GenerateExtractInf(ImportExportService.SendToAccountantOption option, bool isBasGenerated)
        {
            // ExtractCount comes from _numOfFiles, so GetRequiredGeneralInfo or the BAS failure
            // path must have set it first.
            byte[] preamble = Encoding.UTF8.GetBytes("[Info]" + Environment.NewLine + "ExtractVersion=1.0" + Environment.NewLine + "ExtractCount=" + _numOfFiles + Environment.NewLine);

            using (var ms = new MemoryStream())
            {
                ms.Write(preamble, 0, preamble.Length);
                // Each section opens with a literal CR LF plus Environment.NewLine, leaving an
                // empty line before its header.
                if (option == ImportExportService.SendToAccountantOption.Backup || option == ImportExportService.SendToAccountantOption.Both)
                {
                    preamble = Encoding.UTF8.GetBytes(
                        "\r\n[Extract001]" + Environment.NewLine +
                        "ExtractFile=MYOBAO.TXT" + Environment.NewLine +
                        "EntityType=VALNEVIKAccounting" + Environment.NewLine +
                        "EntityID=" + _entityId + Environment.NewLine +
                        "BatchID=" + _batchId + Environment.NewLine +
                        "DateExtracted=" + _dateExtracted + Environment.NewLine +
                        "RegistrationNumber=" + _registrationNumber + Environment.NewLine +
                        "DataFileName=" + _dataFileName + Environment.NewLine +
                        "FinancialYearEnd=" + _financialYearEnd + Environment.NewLine +
                        "RangeStart=" + _rangeStart + Environment.NewLine +
                        "RangeEnd=" + _rangeEnd + Environment.NewLine +
                        "ExtractPrevious=No" + Environment.NewLine
                    );
                    ms.Write(preamble, 0, preamble.Length);
                }

                // The BASLINK section needs Form or Both as well as isBasGenerated; it carries the
                // same identifiers as the ledger section but no RangeStart.
                if (option == ImportExportService.SendToAccountantOption.Form || option == ImportExportService.SendToAccountantOption.Both)
                {
                    if (isBasGenerated)
                    {
                        preamble = Encoding.UTF8.GetBytes(
                            "\r\n[BASLINK001]" + Environment.NewLine +
                            "ExtractFile=BASLINK.TXT" + Environment.NewLine +
                            "EntityType=VALNEVIKAccounting" + Environment.NewLine +
                            "EntityID=" + _entityId + Environment.NewLine +
                            "BatchID=" + _batchId + Environment.NewLine +
                            "DateExtracted=" + _dateExtracted + Environment.NewLine +
                            "RegistrationNumber=" + _registrationNumber + Environment.NewLine +
                            "DataFileName=" + _dataFileName + Environment.NewLine +
                            "FinancialYearEnd=" + _financialYearEnd + Environment.NewLine +
                            "RangeEnd=" + _rangeEnd + Environment.NewLine +
                            "ExtractPrevious=No" + Environment.NewLine
                        );
                        ms.Write(preamble, 0, preamble.Length);
                    }
                }

                // Write it to disk
                ms.Seek(0, SeekOrigin.Begin);

                // FileMode.Create replaces any earlier info file, which lets GenerateBasLinkTxt
                // rewrite it after a failure.
                using (var fileStream = new FileStream(_path + Resource1.STA_Extract_FileName, FileMode.Create))
                {
                    ms.WriteTo(fileStream);
                    fileStream.Close();
                }
                
                ms.Close();
            }
        }

        private void FireSendToAccountantProgressEvent(int progress, string msg)
        {
            // Copies the delegate to a local so the null check and the call see the same
            // subscribers.
            var handler = SendToAccountantProgress;
            if (handler != null)
            {
                // Exceptions from any subscriber are caught and ignored, so a failing progress
                // listener does not stop the export.
                try
                {
                    handler(this, new SendToAccountantProgressEventArgs(progress, msg));
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
