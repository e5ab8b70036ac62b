/*
 * Exports custom forms from the company file into .frmx XML files and imports such files back,
 * reporting progress through an event and keeping a text log. ExportCustomForms fetches each form,
 * picks a free file name and writes the file with SaveFormData. ImportCustomForms lists the .frmx
 * files in a folder and reads each with LoadFormData. It then inserts, overwrites or skips the
 * form, depending on whether a form with the same name, category and sub-category already exists.
 * Both operations buffer messages in _logMessages and write them to LogFileName in a finally
 * block, and every progress value stays between 0 and 99.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportFormsService;
using VALNEVIK.Huxley.ApplicationServices.ImportExport;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.RF.API.FormTemplates;
using VALNEVIK.Huxley.Services.Core;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.FileSystem;

namespace VALNEVIK.Huxley.ClientApplicationServices.Services
{
    [RegisterProfiledTypeAttribute(typeof(IImportExportFormsService), ProductCode.HuxlDesktop, ComplianceRegion.AUNZ)]
    public class ImportExportFormsService : Service, IImportExportFormsService
    {
        /// <summary>
        /// Raised with a percentage from 0 to 99, together with the form name or file name for each
        /// item, or no text at the start and end. Handlers run synchronously on the calling thread.
        /// </summary>
        public event ImportExportFormProgress ImportExportFormProgress;

        /// <summary>
        /// Used both to name exported files and as the search pattern for import, so the two stay
        /// in step.
        /// </summary>
        private const string FormFileExt = ".frmx";
        /// <summary>
        /// The log always goes to the default folder, not to the folder being exported to or
        /// imported from.
        /// </summary>
        private const string FormsLogfile = "formsimportexport.log";

        /// <summary>
        /// Both service fields stay null until first use unless the internal constructor supplies
        /// them, and the properties below create them on demand.
        /// </summary>
        private ICustomFormService _customFormService;
        private IPresentationService _presentationService;

        /// <summary>
        /// Null means nothing is buffered. LogMessage creates the list, and WriteLog writes it out
        /// and sets it back to null.
        /// </summary>
        private IList<string> _logMessages;

        public ImportExportFormsService(ICompanyFile cf)
            : base(cf)
        {
            DefaultFolderPath = Application.GetAllUsersDocumentsPath(true);
            LogFileName = Path.Combine(DefaultFolderPath, FormsLogfile);
            // Here the version written into each exported file comes from the application, while
            // the other constructor takes it from the executing assembly.
            FormDataVersion = Application.Version;
        }

        internal ImportExportFormsService(ICompanyFile cf, string defaultFolderPath, ICustomFormService customFormService, IPresentationService presentationService)
            : base(cf)
        {
            // Lets the caller supply the folder and both services directly instead of creating
            // them from the company file.
            DefaultFolderPath = defaultFolderPath;
            LogFileName = Path.Combine(DefaultFolderPath, FormsLogfile);
            FormDataVersion = Assembly.GetExecutingAssembly().GetName().Version;

            _customFormService = customFormService;
            _presentationService= presentationService;
        }

        public string DefaultFolderPath { get; private set; }

        public string LogFileName { get; private set; }

        public Version FormDataVersion { get; private set; }

        public ICustomFormService CustomFormService
        {
            get
            {
                // Created once from the company file's application and reused on later calls.
                if (_customFormService == null)
                {
                    _customFormService = CompanyFile.Application.CreateService<ICustomFormService>(CompanyFile);
                }
                return _customFormService;
            }
        }

        public IPresentationService PresentationService
        {
            get
            {
                if (_presentationService == null)
                {
                    _presentationService = CompanyFile.Application.CreateService<IPresentationService>(CompanyFile);
                }
                return _presentationService;
            }
        }

        public IEnumerable<IExportFormResult> ExportCustomForms(IEnumerable<int> formIds, string folderPath)
        {
            // formIds is enumerated several times, by Any, Count and the loop, so it must yield
            // the same items each time.
            if (formIds == null)
            {
                throw new ArgumentNullException("formIds");
            }
            if (!formIds.Any())
            {
                throw new ArgumentOutOfRangeException("formIds", "No forms provided");
            }
            if (folderPath == null)
            {
                throw new ArgumentNullException("folderPath");
            }

            LogMessage(string.Format("Exporting forms into {0}", folderPath));

            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            var exportResults = new List<IExportFormResult>();

            var totalExport = formIds.Count();
            var numberExported = 0;
            try
            {
                FireProgressEvent(decimal.Zero);

                foreach (var formId in formIds)
                {
                    // Fetching the form happens outside the inner try, so a failure here goes to
                    // the outer catch. That catch logs the error, writes the log and rethrows, and
                    // the remaining forms are abandoned.
                    var form = CustomFormService.GetItemById(formId);
                    // Counting before firing the event makes the first form report 1 of the total.
                    // With 3 forms, progress goes 33.33, 66.67 and then 99 instead of 100.
                    numberExported++;
                    FireProgressEvent(numberExported, totalExport, form.FormName);

                    var exported = false;
                    // A failed export of one form is logged and recorded with exported set to
                    // false, and the loop moves on to the next form.
                    try
                    {
                        exported = ExportForm(form, folderPath);
                    }
                    catch (Exception ex)
                    {
                        LogMessage(string.Format("Export error: {0}", ex.Message));
                    }
                    var exportResult = new ExportFormResult(formId, form.FormName, exported);
                    LogExportResult(exportResult);
                    exportResults.Add(exportResult);
                }
            }
            catch (Exception ex)
            {
                LogMessage(string.Format("Export error: {0}", ex.Message));
                throw;
            }
            finally
            {
                // Runs both on success and on rethrow, so the log is written and progress ends at
                // 99 either way.
                WriteLog();
                FireProgressEvent(99);
            }

            return exportResults;
        }

        public IEnumerable<string> GetCustomFormFiles(string folderPath)
        {
            if (folderPath == null)
            {
                throw new ArgumentNullException("folderPath");
            }

            // Only the top level of the folder is searched, and a missing folder gives an empty
            // sequence instead of an error.
            return !Directory.Exists(folderPath) ? Enumerable.Empty<string>() : Directory.GetFiles(folderPath, "*" + FormFileExt);
        }

        public IEnumerable<IImportFormResult> ImportCustomForms(string folderPath, DuplicateCheckMode duplicateCheckMode)
        {
            if (folderPath == null)
            {
                throw new ArgumentNullException("folderPath");
            }

            LogMessage(string.Format("Importing forms from {0}", folderPath));

            var files = GetCustomFormFiles(folderPath);
            // Thrown before the progress handling starts, so no progress event is raised in this
            // case.
            if (!files.Any())
            {
                throw new FileNotFoundException("No form files found");
            }

            var importResults = new List<IImportFormResult>();
            var totalImport = files.Count();
            var numberImported = 0;
            try
            {
                FireProgressEvent(decimal.Zero);

                foreach (var file in files)
                {
                    numberImported++;
                    FireProgressEvent(numberImported, totalImport, Path.GetFileName(file));

                    IImportFormResult importResult;
                    try
                    {
                        importResult = ImportForm(file, duplicateCheckMode);
                    }
                    catch (Exception ex)
                    {
                        // Any failure in reading or saving the file becomes a Skipped result with
                        // operation None, which LogImportResult reports as corrupt or invalid. The
                        // result's name is the full file path.
                        importResult = new ImportFormResult(file, ImportOperationType.None, ImportResultType.Skipped);
                        LogMessage(string.Format("Import error: {0}", ex.Message));
                    }

                    LogImportResult(importResult);
                    importResults.Add(importResult);
                }
            }
            catch (Exception ex)
            {
                LogMessage(string.Format("Export error: {0}", ex.Message));
                throw;
            }
            finally
            {
                WriteLog();
                FireProgressEvent(99);
            }

            return importResults;
        }

        private bool ExportForm(ICustomForm customForm, string folderPath)
        {
            // A null category becomes 0 before the cast. The enum's text, or the number if the
            // value has no name, starts the file name, giving category-FormName.frmx.
            var category = (FormCategories)customForm.FormCategory.GetValueOrDefault();
            var fileName = string.Format("{0}-{1}{2}", category, customForm.FormName, FormFileExt);
            fileName = PathUtils.ReplaceInvalidFileNameChars(fileName, "_");

            var filePath = Path.Combine(folderPath, fileName);
            // An existing file is never overwritten; a numbered name such as Name (1).frmx is
            // chosen instead.
            if (File.Exists(filePath))
            {
                filePath = GetUniqueFilePath(filePath);
            }

            try
            {
                SaveFormData(customForm, filePath);
            }
            catch
            {
                // Removes a partly written file so a failed export leaves nothing behind, then
                // rethrows so the caller records the form as not exported.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                throw;
            }

            // Only ever returns true, because failure is reported through the exception.
            return true;
        }

        private IImportFormResult ImportForm(string filePath, DuplicateCheckMode duplicateCheckMode)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            // The new item is filled from the file first, because its name and categories are what
            // the duplicate check compares.
            var newForm = CustomFormService.GetNewItem();
            LoadFormData(newForm, filePath);

            IImportFormResult result;

            // Existing form can only be identified by form name, category and sub-category
            var existForm = PresentationService.GetCustomFormSummary().FirstOrDefault(f => f.FormName == newForm.FormName && f.FormCategory == newForm.FormCategory && f.FormSubCategory == newForm.FormSubCategory);
            if (existForm == null)
            {
                // Import new form
                IEnumerable<API.Core.Validation.IValidationResult> validationResults;
                // The validation results from the insert are passed on to ImportFormResult along
                // with the Create operation.
                CustomFormService.InsertItem(newForm, out validationResults);
                result = new ImportFormResult(newForm.FormName, ImportOperationType.Create, validationResults);
            }
            else
            {
                // Duplicate form exists
                switch (duplicateCheckMode)
                {
                    case DuplicateCheckMode.Overwrite:
                        // Overwrite existing form with new one
                        var oldForm = CustomFormService.GetItemById(existForm.Id);
                        oldForm.FormData = newForm.FormData;
                        oldForm.Description = newForm.Description;
                        oldForm.CreatedDate = newForm.CreatedDate;

                        IEnumerable<API.Core.Validation.IValidationResult> validationResults;
                        CustomFormService.UpdateItem(oldForm, out validationResults);
                        result = new ImportFormResult(newForm.FormName, ImportOperationType.Overwrite, validationResults);
                        break;
                    case DuplicateCheckMode.Skip:
                        // Skip importing new form
                        result = new ImportFormResult(newForm.FormName, ImportOperationType.Skip, ImportResultType.Skipped);
                        break;
                    default:
                        // Any other mode throws here, and ImportCustomForms catches the exception
                        // and records the file as skipped.
                        throw new NotSupportedException("DuplicateCheckMode." + duplicateCheckMode);
                }
            }

            return result;
        }

        private void LogExportResult(IExportFormResult result)
        {
            // Export results are either exported or skipped, and every failure is reported as an
            // unexpected error.
            LogMessage(result.IsExported
                ? string.Format("INFO  Form exported - {0}", result.Name)
                : string.Format("ERROR Form skipped - unexpected error - {0}", result.Name));
        }

        private void LogImportResult(IImportFormResult result)
        {
            // Result types other than these three write nothing to the log.
            switch (result.ResultType)
            {
                case ImportResultType.Success:
                    LogMessage(string.Format("INFO  Form imported - {0}", result.Name));
                    break;
                case ImportResultType.Warning:
                    // A warning on an overwrite is logged as a replacement instead of as a
                    // warning.
                    LogMessage(result.OperationType == ImportOperationType.Overwrite ?
                        string.Format("WARN  Existing form replaced - {0}", result.Name) :
                        string.Format("WARN  Form imported with warnings - {0}", result.Name));
                    break;
                case ImportResultType.Skipped:
                    switch (result.OperationType)
                    {
                        case ImportOperationType.None:
                            LogMessage(string.Format("ERROR Form skipped - form is corrupt or invalid - {0}", result.Name));
                            break;
                        case ImportOperationType.Skip:
                            LogMessage(string.Format("ERROR Form skipped - form already exists - {0}", result.Name));
                            break;
                        default:
                            LogMessage(string.Format("ERROR Form skipped - unexpected error - {0}", result.Name));
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes the elements in a fixed order, and LoadFormData reads them back in exactly that
        /// order, so the two methods must change together.
        /// </summary>
        private void SaveFormData(ICustomForm form, string filePath)
        {
            var settings = new XmlWriterSettings
            { 
                ConformanceLevel = ConformanceLevel.Document,
                Indent = true
            };

            // XmlWriter.Create creates the file and replaces any file at the same path; ExportForm
            // has already picked a free path.
            using (XmlWriter writer = XmlWriter.Create(filePath, settings))
            {
                writer.WriteStartElement(FormNode.Root);

                writer.WriteElementString(FormNode.Version, FormDataVersion.ToString());
                writer.WriteElementString(FormNode.Name, form.FormName);
                writer.WriteElementString(FormNode.Description, form.Description);
                // A null category is written as an empty element.
                writer.WriteElementString(FormNode.Category, form.FormCategory.ToString());
                writer.WriteElementString(FormNode.SubCategory, form.FormSubCategory.ToString());
                // A null created date writes the current date, as year-month-day, which reads back
                // the same in every culture.
                writer.WriteElementString(FormNode.CreatedDate, (form.CreatedDate ?? DateUtility.NowForServices()).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                // Form data is written through ToBase64String, and LoadFormData reads it back
                // through ToRowVersion.
                writer.WriteElementString(FormNode.Data, form.FormData.ToBase64String());

                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }
        }

        private void LoadFormData(ICustomForm form, string filePath)
        {
            var settings = new XmlReaderSettings
            {
                ConformanceLevel = ConformanceLevel.Document,
                IgnoreWhitespace = true
            };

            // ReadElementString needs every element present, with the expected name and in the
            // order SaveFormData writes. Anything else throws, and ImportCustomForms then records
            // the file as skipped.
            using (XmlReader reader = XmlReader.Create(filePath, settings))
            {
                // Skips the XML declaration and any leading whitespace to reach the root element.
                reader.MoveToContent();
                reader.ReadStartElement(FormNode.Root);

                // The version is parsed only to reject a malformed value; the number itself is not
                // used.
                Version.Parse(reader.ReadElementString(FormNode.Version));

                form.FormName = reader.ReadElementString(FormNode.Name);
                form.Description = reader.ReadElementString(FormNode.Description);
                form.FormCategory = reader.ReadElementString(FormNode.Category).ToInteger();
                form.FormSubCategory = reader.ReadElementString(FormNode.SubCategory).ToInteger();
                form.CreatedDate = reader.ReadElementString(FormNode.CreatedDate).ToDateTime();
                form.FormData = reader.ReadElementString(FormNode.Data).ToRowVersion();

                reader.ReadEndElement();
                reader.Close();
            }
        }

        /// <summary>
        /// Tries Name (1).ext, then Name (2).ext and so on in the same folder, and returns the
        /// first path that does not exist. If Name (1000).ext also exists, it throws.
        /// </summary>
        private static string GetUniqueFilePath(string filePath)
        {
            var fileDir = Path.GetDirectoryName(filePath);
            // A path with no folder part falls back to the current directory.
            if (string.IsNullOrEmpty(fileDir))
            {
                fileDir = Directory.GetCurrentDirectory();
            }
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            var fileExt = Path.GetExtension(filePath);

            var counter = 0;
            while (File.Exists(filePath))
            {
                const int MaxDuplicateCount = 1000;
                if (counter == MaxDuplicateCount)
                {
                    throw new HuxleyApplicationException(string.Format("File already exists: {0}", filePath));
                }

                string newName = string.Format("{0} ({1}){2}", fileName, counter + 1, fileExt);
                filePath = Path.Combine(fileDir, newName);
                counter++;
            }

            return filePath;
        }

        private void LogMessage(string msg)
        {
            if (_logMessages == null)
            {
                _logMessages = new List<string>();
            }
            _logMessages.Add(msg);
        }

        private void WriteLog()
        {
            if (_logMessages != null)
            {
                // The file is opened with append set to false, so each operation replaces the
                // previous log instead of adding to it.
                using (StreamWriter writer = new StreamWriter(LogFileName, false))
                {
                    _logMessages.ForEach(writer.WriteLine);
                    writer.Flush();
                    writer.Close();
                }

                // Clearing the buffer keeps one operation's messages out of the next operation's
                // log.
                _logMessages = null;
            }
        }

        private void FireProgressEvent(int current, int total, string text)
        {
            // The decimal cast keeps the fraction, so 2 of 3 gives 66.666..., and the last item
            // would give 100, which is capped to 99. Callers reject an empty list first, so total
            // is never zero here.
            decimal progress = current * 100/(decimal)total;
            if (progress > 99)
            {
                progress = 99;
            }
            FireProgressEvent(progress, text);
        }

        private void FireProgressEvent(decimal progress, string text = null)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var progressEvent = ImportExportFormProgress;
            if (progressEvent != null)
            {
                progressEvent(this, new ImportExportFormsProgressEventArgs(progress, text));
            }
        }

        /// <summary>
        /// Element names of the .frmx format. The writer and the reader both use them, so renaming
        /// one breaks reading files already exported.
        /// </summary>
        internal static class FormNode
        {
            internal const string Root = "CustomForm";
            internal const string Version = "Version";
            internal const string Name = "FormName";
            internal const string Description = "Description";
            internal const string Category = "FormCategory";
            internal const string SubCategory = "FormSubCategory";
            internal const string CreatedDate = "CreatedDate";
            internal const string Data = "FormData";
        }
    }
}
