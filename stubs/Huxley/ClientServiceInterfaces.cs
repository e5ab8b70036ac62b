// Stands in for the accounting program (the host): the interfaces through which it calls the client
// services, with their progress events, results and options.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.MPS.ImportAssist;
using VALNEVIK.Huxley.API.Services.Helpers;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportFormsService;
using VALNEVIK.Huxley.ApplicationServices.BASLink;

namespace VALNEVIK.Huxley.API.Services.MPS.ImportAssist
{
    public interface IImportAssistService
    {
        IPaymentStatement ImportAssistStatement(Stream data);
    }
}

namespace VALNEVIK.Huxley.API.Services.Helpers
{
    public class ImportExportService
    {
        public enum SendToAccountantAction
        {
            Export,
            Email
        }

        public enum SendToAccountantOption
        {
            Backup,
            Form,
            Both
        }

        public enum ThirteenPeriodOptions
        {
            Include,
            Exclude
        }
    }

    public delegate void SendToAccountantProgress(object sender, SendToAccountantProgressEventArgs e);

    public class SendToAccountantProgressEventArgs : EventArgs
    {
        public SendToAccountantProgressEventArgs(int progress, string message)
        {
            Progress = progress;
            Message = message;
        }

        public int Progress { get; private set; }

        public string Message { get; private set; }
    }
}

namespace VALNEVIK.Huxley.API.Services.Helpers.ImportExportFormsService
{
    public enum DuplicateCheckMode
    {
        Overwrite,
        Skip
    }

    public enum ImportOperationType
    {
        None,
        Create,
        Overwrite,
        Skip
    }

    public enum ImportResultType
    {
        Success,
        Warning,
        Skipped
    }

    public interface IExportFormResult
    {
        int FormId { get; }

        string Name { get; }

        bool IsExported { get; }
    }

    public interface IImportFormResult
    {
        string Name { get; }

        ImportOperationType OperationType { get; }

        ImportResultType ResultType { get; }
    }

    public delegate void ImportExportFormProgress(object sender, ImportExportFormsProgressEventArgs e);

    public class ImportExportFormsProgressEventArgs : EventArgs
    {
        public ImportExportFormsProgressEventArgs(decimal progress, string text)
        {
            Progress = progress;
            Text = text;
        }

        public decimal Progress { get; private set; }

        public string Text { get; private set; }
    }
}

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport
{
    public class ExportFormResult : IExportFormResult
    {
        public ExportFormResult(int formId, string name, bool isExported)
        {
            FormId = formId;
            Name = name;
            IsExported = isExported;
        }

        public int FormId { get; private set; }

        public string Name { get; private set; }

        public bool IsExported { get; private set; }
    }

    public class ImportFormResult : IImportFormResult
    {
        public ImportFormResult(string name, ImportOperationType operationType, ImportResultType resultType)
        {
            Name = name;
            OperationType = operationType;
            ResultType = resultType;
        }

        /// <summary>
        /// A failed validation gives Skipped; an overwrite, or warnings, give Warning; else Success.
        /// </summary>
        public ImportFormResult(string name, ImportOperationType operationType, IEnumerable<IValidationResult> validationResults)
            : this(name, operationType, validationResults.Any(r => r.IsError) ? ImportResultType.Skipped
                : operationType == ImportOperationType.Overwrite || validationResults.Any() ? ImportResultType.Warning : ImportResultType.Success)
        {
        }

        public string Name { get; private set; }

        public ImportOperationType OperationType { get; private set; }

        public ImportResultType ResultType { get; private set; }
    }
}

namespace VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport
{
    public interface IImportExportFormsService
    {
        event ImportExportFormProgress ImportExportFormProgress;

        string LogFileName { get; }

        IEnumerable<IExportFormResult> ExportCustomForms(IEnumerable<int> formIds, string folderPath);

        IEnumerable<string> GetCustomFormFiles(string folderPath);

        IEnumerable<IImportFormResult> ImportCustomForms(string folderPath, DuplicateCheckMode duplicateCheckMode);
    }

    public interface ISendToAccountantService
    {
        event SendToAccountantProgress SendToAccountantProgress;

        void SendToAccountant(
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
            string myeFileName);

        bool CheckFinancialDateValidation(DateTime? sectionDate);

        bool CheckAndGenerateAoEntityId();
    }
}
