/*
 * Runs one job against a company file from the command line and prints its results to the console.
 * Main loads the JSON company file together with an application whose documents folder is that
 * file's folder, and whose service registry searches two assemblies. Run then picks a command and
 * creates the service it needs through that registry, passing the company file on each time. The
 * forms and send-to-accountant paths attach a progress handler before the job starts. The
 * send-to-accountant path finds the files it wrote afterwards by their names and write times,
 * because the job returns nothing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities.MPS.ImportAssist;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Helpers;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportFormsService;
using VALNEVIK.Huxley.API.Services.MPS.ImportAssist;
using VALNEVIK.Huxley.ApplicationServices.BASLink;
using VALNEVIK.Huxley.ClientApplicationServices.Services;

namespace VALNEVIK.Huxley.Example
{
    /// <summary>
    /// Plays the accounting program's part: opens a company file, creates a service through the
    /// application's registry and runs one job.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Returns the process exit code: 2 when there are too few arguments, 1 when any exception
        /// escapes Run, and 0 otherwise.
        /// </summary>
        public static int Main(string[] args)
        {
            // Only the company file and the command are checked here, so a command given too few
            // arguments fails inside Run, for example with an IndexOutOfRangeException, and ends
            // with exit code 1.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: COMPANYFILE COMMAND ARGS... (see README.md)");
                return 2;
            }

            // The full path makes GetDirectoryName return a real folder for a bare name: "co.json"
            // would give an empty string, but its full path gives the current directory.
            var path = Path.GetFullPath(args[0]);
            // The registry scans these two assemblies in this order and creates the first class
            // whose RegisterProfiledType attribute names the requested interface.
            var application = new HuxleyApplication(Path.GetDirectoryName(path), typeof(ImportAssistService).Assembly, typeof(HuxleyApplication).Assembly);
            try
            {
                // Everything after the command is passed on to it, so args[0] inside Run is the
                // third command-line argument.
                Run(JsonCompanyFile.Open(path, application), args[1], args.Skip(2).ToArray());
                return 0;
            }
            catch (Exception ex)
            {
                // Activator.CreateInstance wraps an exception thrown by a service constructor in a
                // TargetInvocationException, so one level is unwrapped to report the real type and
                // message.
                var error = ex is TargetInvocationException ? ex.InnerException : ex;
                Console.Error.WriteLine("{0}: {1}", error.GetType().FullName, error.Message);
                return 1;
            }
        }

        private static void Run(JsonCompanyFile companyFile, string command, string[] args)
        {
            var application = companyFile.Application;
            switch (command)
            {
                case "statement":
                    // args[0] is the statement file, which the using block closes once the import
                    // returns.
                    using (var stream = File.OpenRead(args[0]))
                    {
                        PrintStatement(application.CreateService<IImportAssistService>(companyFile).ImportAssistStatement(stream));
                    }
                    break;
                case "export-forms":
                    var exporter = CreateFormsService(companyFile);
                    // args[0] is the output folder and the rest are form ids, so "export-forms out
                    // 3 7" exports forms 3 and 7; an id that is not a number makes int.Parse
                    // throw, and the program exits with 1.
                    foreach (var result in exporter.ExportCustomForms(args.Skip(1).Select(int.Parse).ToList(), args[0]))
                    {
                        Console.WriteLine("form {0} {1}: exported {2}", result.FormId, result.Name, result.IsExported);
                    }
                    // The log name is read only after every result has been enumerated, so any
                    // work done while yielding results has finished by then.
                    Console.WriteLine("log: {0}", exporter.LogFileName);
                    break;
                case "form-files":
                    foreach (var file in CreateFormsService(companyFile).GetCustomFormFiles(args[0]))
                    {
                        Console.WriteLine(file);
                    }
                    break;
                case "import-forms":
                    var importer = CreateFormsService(companyFile);
                    // The mode name is matched ignoring case, so "skip" gives Skip; a name that
                    // matches no mode throws an ArgumentException.
                    foreach (var result in importer.ImportCustomForms(args[0], (DuplicateCheckMode)Enum.Parse(typeof(DuplicateCheckMode), args[1], true)))
                    {
                        Console.WriteLine("{0}: {1} {2}", result.Name, result.OperationType, result.ResultType);
                    }
                    Console.WriteLine("log: {0}", importer.LogFileName);
                    break;
                case "send-to-accountant":
                    SendToAccountant(companyFile, args);
                    break;
                case "check-date":
                    // The date is optional and must be exactly yyyy-MM-dd; when it is absent, null
                    // is passed to the check.
                    DateTime? date = args.Length > 0 ? DateTime.ParseExact(args[0], "yyyy-MM-dd", CultureInfo.InvariantCulture) : (DateTime?)null;
                    Console.WriteLine(application.CreateService<ISendToAccountantService>(companyFile).CheckFinancialDateValidation(date));
                    break;
                case "entity-id":
                    Console.WriteLine(application.CreateService<ISendToAccountantService>(companyFile).CheckAndGenerateAoEntityId());
                    // A separate settings service reads the stored settings back, which shows the
                    // entity id that the previous call left in the company file.
                    Console.WriteLine("AOEntityId: {0}", application.CreateService<ICompanySettingsService>(companyFile).GetSettings().AOEntityId);
                    break;
                default:
                    // Main catches this exception, prints it and returns exit code 1.
                    throw new ArgumentException(string.Format("Unknown command {0}", command));
            }
        }

        /// <summary>
        /// The handler is attached before the service is returned, so progress from any call made
        /// on it is printed; the "0.##" format prints 12.5 as "12.5" and 40 as "40".
        /// </summary>
        private static IImportExportFormsService CreateFormsService(ICompanyFile companyFile)
        {
            var service = companyFile.Application.CreateService<IImportExportFormsService>(companyFile);
            service.ImportExportFormProgress += (sender, e) => Console.WriteLine("progress {0:0.##}% {1}", e.Progress, e.Text);
            return service;
        }

        /// <summary>
        /// ACTION OPTION YEAR STARTMONTH ENDMONTH INCLUDE13 [BASFORMID]; then prints the files that
        /// the job wrote, named as the library names them.
        /// </summary>
        private static void SendToAccountant(JsonCompanyFile companyFile, string[] args)
        {
            // Both enum names are matched ignoring case; args[2] to args[5] are the year, start
            // month, end month and a "true" or "false" for the 13th period.
            var action = (ImportExportService.SendToAccountantAction)Enum.Parse(typeof(ImportExportService.SendToAccountantAction), args[0], true);
            var option = (ImportExportService.SendToAccountantOption)Enum.Parse(typeof(ImportExportService.SendToAccountantOption), args[1], true);
            // Without a seventh argument, the BAS form id is 0 and the BAS-generated flag passed
            // below is false.
            var basFormId = args.Length > 6 ? int.Parse(args[6]) : 0;

            var service = companyFile.Application.CreateService<ISendToAccountantService>(companyFile);
            service.SendToAccountantProgress += (sender, e) => Console.WriteLine("progress {0}% {1}", e.Progress, e.Message);
            // The start time is taken a second early, so that a file written straight away, whose
            // recorded write time may be rounded down, still passes the check at the end.
            var started = DateTime.Now.AddSeconds(-1);
            // The accountant id is 0, the BAS options are empty, and only the company file's name,
            // without its folder, is passed.
            service.SendToAccountant(action, option, int.Parse(args[2]), int.Parse(args[3]), int.Parse(args[4]), bool.Parse(args[5]),
                0, new BASLinkOptions(), basFormId, args.Length > 6, Path.GetFileName(companyFile.FilePath));

            var names = new ResourceManager("VALNEVIK.Huxley.ClientApplicationServices.Resource1", typeof(SendToAccountantService).Assembly);
            // The folder and the resource names are joined with no separator added, so any
            // separator between them must already be part of those strings.
            var folder = action == ImportExportService.SendToAccountantAction.Export
                ? companyFile.Application.GetCurrentUserDocumentsPath(false) + names.GetString("STA_AOLink_FolderName")
                : Path.GetTempPath();
            foreach (var file in new[] { "STA_Extract_FileName", "STA_AO_FileName", "STA_BASLink_FileName" }.Select(n => folder + names.GetString(n)))
            {
                // A file left over from an earlier run has an older write time and is not listed.
                if (File.Exists(file) && File.GetLastWriteTime(file) >= started)
                {
                    Console.WriteLine("written: {0}", file);
                }
            }
        }

        private static void PrintStatement(IPaymentStatement statement)
        {
            Console.WriteLine("advice {0:yyyy-MM-dd} payee {1} company {2} email {3} serial {4}",
                statement.AdviceDate, statement.PayeeNumber, statement.CompanyName, statement.EmailAddress, statement.SerialNumber);
            Console.WriteLine("transaction {0:yyyy-MM-dd} BSB {1} account {2} {3} amount {4} {5} reference {6}",
                statement.TransactionDate, statement.BSB, statement.AccountNumber, statement.AccountName,
                statement.TransactionAmount, statement.DebitCreditIndicator, statement.LodgementReference);
            Console.WriteLine("total {0} items {1}", statement.Total, statement.ItemCount);
            foreach (var line in statement.Lines)
            {
                Console.WriteLine("line {0} {1:yyyy-MM-dd} {2} {3} {4} {5}", line.InvoiceNumber, line.PaymentAdjustmentDate,
                    line.Amount, line.ProviderType, line.PaymentMethod, line.PaymentDescriptionType);
            }
        }
    }
}
