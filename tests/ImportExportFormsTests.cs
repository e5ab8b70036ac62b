/*
 * Checks the custom form service against form 1 of the test company. It covers export to .frmx
 * files with progress and a log, listing the .frmx files of a folder, and import back in three
 * cases: into a company without the form, over an existing one in skip mode and in overwrite mode.
 * Imports are checked through Host.Open, which proves the service saved them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.Helpers.ImportExportFormsService;
using Xunit;

namespace VALNEVIK.Huxley.ClientApplicationServices.Tests
{
    public class ImportExportFormsTests
    {
        [Fact]
        public void ExportCustomForms_writes_frmx_files_a_log_and_progress()
        {
            using (var host = new Host())
            {
                var service = host.Create<IImportExportFormsService>();
                var progress = new List<decimal>();
                service.ImportExportFormProgress += (sender, e) => progress.Add(e.Progress);
                var folder = Path.Combine(host.Folder, "forms");

                var result = service.ExportCustomForms(new[] { 1 }, folder).Single();
                // A second export into the same folder must get a numbered name, " (1)", instead
                // of replacing the first file.
                service.ExportCustomForms(new[] { 1 }, folder);

                Assert.True(result.IsExported);
                Assert.Equal("Invoice A", result.Name);
                // The expected name is the category text, a dash and the form name, and the form
                // data is written as Base64.
                Assert.Contains("<FormData>AQID</FormData>", File.ReadAllText(Path.Combine(folder, "Invoice-Invoice A.frmx")));
                Assert.True(File.Exists(Path.Combine(folder, "Invoice-Invoice A (1).frmx")));
                Assert.Contains("INFO  Form exported - Invoice A", File.ReadAllText(service.LogFileName));
                // The test expects the last reported progress to be 99, not 100.
                Assert.Equal(99m, progress.Last());
            }
        }

        [Fact]
        public void GetCustomFormFiles_lists_the_frmx_files_of_a_folder()
        {
            using (var host = new Host())
            {
                File.WriteAllText(Path.Combine(host.Folder, "a.frmx"), string.Empty);
                var service = host.Create<IImportExportFormsService>();

                Assert.Equal(new[] { Path.Combine(host.Folder, "a.frmx") }, service.GetCustomFormFiles(host.Folder));
                // A folder that does not exist gives an empty list, not an exception.
                Assert.Empty(service.GetCustomFormFiles(Path.Combine(host.Folder, "missing")));
            }
        }

        [Fact]
        public void ImportCustomForms_creates_the_forms_of_a_folder()
        {
            using (var host = new Host())
            {
                var folder = Path.Combine(host.Folder, "forms");
                host.Create<IImportExportFormsService>().ExportCustomForms(new[] { 1 }, folder);
                // Only the in-memory forms are emptied, so the import finds no duplicate and
                // creates the form, while the exported file still holds it.
                host.CompanyFile.CustomForms.Clear();

                var result = host.Create<IImportExportFormsService>().ImportCustomForms(folder, DuplicateCheckMode.Skip).Single();

                Assert.Equal(ImportOperationType.Create, result.OperationType);
                Assert.Equal(ImportResultType.Success, result.ResultType);
                var form = host.Open().CustomForms.Single();
                Assert.Equal("Invoice A", form.FormName);
                Assert.Equal(2, form.FormSubCategory);
                Assert.Equal(new byte[] { 1, 2, 3 }, form.FormData);
            }
        }

        [Fact]
        public void ImportCustomForms_skips_or_overwrites_duplicates_and_skips_corrupt_files()
        {
            using (var host = new Host())
            {
                var folder = Path.Combine(host.Folder, "forms");
                var service = host.Create<IImportExportFormsService>();
                service.ExportCustomForms(new[] { 1 }, folder);
                // The saved bytes now differ from the exported file, so which bytes end up on disk
                // shows which mode ran. broken.frmx is cut-off XML.
                host.CompanyFile.CustomForms[0].FormData = new byte[] { 9 };
                host.CompanyFile.Save();
                File.WriteAllText(Path.Combine(folder, "broken.frmx"), "<CustomForm><Version>1.0</Version>");

                var skipped = service.ImportCustomForms(folder, DuplicateCheckMode.Skip).ToList();
                Assert.Equal(new byte[] { 9 }, host.Open().CustomForms[0].FormData);
                // The duplicate is reported as Skip/Skipped and the corrupt file as None/Skipped,
                // and neither stops the import.
                Assert.Contains(skipped, r => r.OperationType == ImportOperationType.Skip && r.ResultType == ImportResultType.Skipped);
                Assert.Contains(skipped, r => r.OperationType == ImportOperationType.None && r.ResultType == ImportResultType.Skipped);
                Assert.Contains("ERROR Form skipped - form is corrupt or invalid", File.ReadAllText(service.LogFileName));

                var overwritten = service.ImportCustomForms(folder, DuplicateCheckMode.Overwrite).First(r => r.Name == "Invoice A");
                Assert.Equal(ImportResultType.Warning, overwritten.ResultType);
                Assert.Equal(new byte[] { 1, 2, 3 }, host.Open().CustomForms.Single().FormData);

                // The top level of the host folder holds no .frmx file, and the test expects
                // FileNotFoundException here, unlike GetCustomFormFiles on a missing folder.
                Assert.Throws<FileNotFoundException>(() => service.ImportCustomForms(host.Folder, DuplicateCheckMode.Skip));
            }
        }
    }
}
