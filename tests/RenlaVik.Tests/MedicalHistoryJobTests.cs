using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using RenlaVik.Server;
using RenlaVik.Views.MedicalHistory;
using Xunit;
using static RenlaVik.Tests.RegistrationTests;
using static RenlaVik.Tests.SignInJobTests;

namespace RenlaVik.Tests
{
    /// <summary>
    /// Medical history records and their documents, typed at the screen: from sign-in through the menu's
    /// Medical history tile, against the stand-in server.
    /// </summary>
    [Collection(StandInServerCollection.Name)]
    public class MedicalHistoryJobTests
    {
        private readonly StandInServerFixture _fixture;

        public MedicalHistoryJobTests(StandInServerFixture fixture)
        {
            _fixture = fixture;
        }

        private UserRecord User(string userName) => _fixture.Server.State.FindUser(userName);

        #region Jobs

        /// <summary>
        /// A record shows in its tab, its document opens from the documents page, and Delete
        /// (confirmed) removes it on the server.
        /// </summary>
        [Fact]
        public void HistoryListsARecordOpensItsDocumentAndDeletesIt()
        {
            // On the server before the app starts, so the first load of the list holds it.
            var record = AddRecord("LOT-STORED", withDocument: true);
            using var host = OpenHistory("jdoe", "Welcome#2024");

            host.WaitFor(() => Shows(host, "LOT-STORED"));
            TapIn(host, "LOT-STORED", "View Documents");
            host.WaitFor(() => host.Page is MedicalHistoryDocumentsPage && Shows(host, "card-stored.pdf"));
            Act(host, "tap", "Grid");
            host.WaitFor(() => host.Output.Contains("Launcher: file") && host.Output.Contains("card-stored.pdf"));

            host.Run("back");
            host.WaitFor(() => host.Page is MedicalHistoryPage && Shows(host, "LOT-STORED"));
            TapIn(host, "LOT-STORED", "Delete");
            Assert.Contains("Are you sure you want to permanently delete the item?", host.Question);
            host.Run("answer Delete");
            host.WaitFor(() => !Shows(host, "LOT-STORED"));
            // Checked on the server by reference, not only on the screen.
            Assert.DoesNotContain(record, User("jdoe").MedicalHistory);
        }

        /// <summary>
        /// A vaccination is added with a document picked at the screen, then its dose is
        /// edited.
        /// </summary>
        [Fact]
        public void VaccinationIsAddedWithADocumentAndItsDoseEdited()
        {
            // Written into the temp folder under this fixed name; a later call with the same name
            // overwrites it.
            var card = TempFile("card-picked.pdf", "%PDF-1.4 vaccination card");
            using var host = OpenHistory("jdoe", "Welcome#2024");
            // The record is removed even if an assertion fails, since the server state is shared
            // by every test in the collection.
            try
            {
                Act(host, "tap", "Button \"+\"");
                host.WaitFor(() => host.Page is AddVaccinationDetailsPage && Shows(host, "Picker \"Manufacturer\""));
                Act(host, "pick", "Picker \"Vaccine\"", "COVID-19");
                Act(host, "pick", "Picker \"Manufacturer\"", "Moderna");
                // The Dose picker shows only once vaccine and manufacturer are chosen.
                host.WaitFor(() => Shows(host, "Picker \"Dose\""));
                Act(host, "pick", "Picker \"Dose\"", "1");
                Act(host, "type", "Entry \"Lot Number\"", "LOT-ADDED");
                Act(host, "pick", "DatePicker", "2024-09-15");
                Act(host, "type", "Entry \"Health Care Professional or Clinic Site\"", "City clinic");
                Attach(host, "Documents", card);
                host.WaitFor(() => Shows(host, "card-picked.pdf"));
                Act(host, "tap", "Button \"Add\"");
                AssertAlert(host, "Details have been added successfully.");
                host.WaitFor(() => host.Page is MedicalHistoryPage && Shows(host, "LOT-ADDED"));

                var saved = User("jdoe").MedicalHistory.Single(r => r.LotNumber == "LOT-ADDED");
                Assert.Equal(1, saved.Dose);
                Assert.Equal(new DateTime(2024, 9, 15), saved.VaccinationDate);
                // The upload holds the picked file's bytes unchanged.
                Assert.Equal(File.ReadAllBytes(card), saved.Documents.Single().Content);

                TapIn(host, "LOT-ADDED", "Edit");
                // Update stays disabled until a field differs from the saved record.
                host.WaitFor(() => host.Page is AddVaccinationDetailsPage && Shows(host, "Picker \"Dose\" = \"1\""));
                Assert.Contains("Button \"Update\" (disabled)", host.Screen);
                Act(host, "pick", "Picker \"Dose\"", "2");
                Act(host, "tap", "Button \"Update\"");
                AssertAlert(host, "Details updated successfully.");
                host.WaitFor(() => host.Page is MedicalHistoryPage);
                // saved is the server's own object, so the edit shows in it without a new lookup.
                Assert.Equal(2, saved.Dose);
                // The edit keeps the one document instead of adding it again.
                Assert.Single(saved.Documents);
            }
            finally
            {
                User("jdoe").MedicalHistory.RemoveAll(r => r.LotNumber == "LOT-ADDED");
            }
        }

        /// <summary>
        /// An antibody titer result is added in its tab.
        /// </summary>
        [Fact]
        public void AntibodyTiterResultIsAdded()
        {
            using var host = OpenHistory("jdoe", "Welcome#2024");
            try
            {
                Act(host, "tap", "Button \"Antibody Titer\"");
                Act(host, "tap", "Button \"+\"");
                // Lab Name is preselected to Self-Reported when the lookups hold that lab.
                host.WaitFor(() => host.Page is AddAntibodyTiterPage && Shows(host, "Picker \"Lab Name\" = \"Self-Reported\""));
                Act(host, "pick", "Picker \"Test Type\"", "Varicella immunity");
                Act(host, "pick", "DatePicker", "2025-06-01");
                Act(host, "pick", "Picker \"Result\"", "Not immune");
                Act(host, "tap", "Button \"Add\"");
                AssertAlert(host, "Details have been added successfully.");
                host.WaitFor(() => host.Page is MedicalHistoryPage && Shows(host, "Varicella immunity"));

                var saved = User("jdoe").MedicalHistory.Single(r => r.Type == "antibodytitertest" && r.TestDate == new DateTime(2025, 6, 1));
                // Picking by name saves the lookup's id, 3 for this test type.
                Assert.Equal(3, saved.TestTypeId);
            }
            finally
            {
                User("jdoe").MedicalHistory.RemoveAll(r => r.Type == "antibodytitertest" && r.TestDate == new DateTime(2025, 6, 1));
            }
        }

        /// <summary>
        /// A lab test result is added with the document the employer requires.
        /// </summary>
        [Fact]
        public void LabTestResultIsAddedWithItsDocument()
        {
            var report = TempFile("pcr-report.pdf", "%PDF-1.4 PCR negative");
            using var host = OpenHistory("jdoe", "Welcome#2024");
            try
            {
                Act(host, "tap", "Button \"Lab Testing\"");
                Act(host, "tap", "Button \"+\"");
                host.WaitFor(() => host.Page is AddLabTestResultPage && Shows(host, "Picker \"Lab Name\" = \"Self-Reported\""));
                Act(host, "pick", "Picker \"Test Type\"", "PCR");
                Act(host, "pick", "DatePicker", "2025-11-03");
                Act(host, "pick", "Picker \"Result\"", "Negative");
                Attach(host, "Documents", report);
                host.WaitFor(() => Shows(host, "pcr-report.pdf"));
                Act(host, "tap", "Button \"Add\"");
                AssertAlert(host, "Details have been added successfully.");
                // The list shows dates as month/day/year: 2025-11-03 reads 11/03/2025.
                host.WaitFor(() => host.Page is MedicalHistoryPage && Shows(host, "11/03/2025"));

                var saved = User("jdoe").MedicalHistory.Single(r => r.Type == "testing" && r.TestDate == new DateTime(2025, 11, 3));
                Assert.Equal("pcr-report.pdf", saved.Documents.Single().FileName);
            }
            finally
            {
                User("jdoe").MedicalHistory.RemoveAll(r => r.Type == "testing" && r.TestDate == new DateTime(2025, 11, 3));
            }
        }

        #endregion

        #region Rules and error paths

        /// <summary>
        /// The vaccination form asks for the vaccine first, then the date (which counts as given
        /// only once picked), and saves nothing while either is missing.
        /// </summary>
        [Fact]
        public void VaccinationWithoutVaccineOrDateIsRefused()
        {
            using var host = OpenHistory("jdoe", "Welcome#2024");
            // Counted before, so an equal count afterwards means nothing was saved.
            int records = User("jdoe").MedicalHistory.Count;
            Act(host, "tap", "Button \"+\"");
            host.WaitFor(() => host.Page is AddVaccinationDetailsPage && Shows(host, "Picker \"Manufacturer\""));

            // With the form empty, the vaccine is the first thing checked.
            Act(host, "tap", "Button \"Add\"");
            AssertAlert(host, "Vaccine is required.");

            Act(host, "pick", "Picker \"Vaccine\"", "COVID-19");
            Act(host, "pick", "Picker \"Manufacturer\"", "Moderna");
            host.WaitFor(() => Shows(host, "Picker \"Dose\""));
            Act(host, "pick", "Picker \"Dose\"", "1");
            // The date is never picked here, so it counts as missing whatever the picker shows.
            Act(host, "type", "Entry \"Health Care Professional or Clinic Site\"", "City clinic");
            Act(host, "tap", "Button \"Add\"");
            AssertAlert(host, "Vaccination date is required.");
            Assert.IsType<AddVaccinationDetailsPage>(host.Page);
            Assert.Equal(records, User("jdoe").MedicalHistory.Count);
        }

        /// <summary>
        /// A lab test needs a lab (none is preselected when the list has no Self-Reported entry)
        /// and, where the employer asks for it, a document.
        /// </summary>
        [Fact]
        public void LabTestWithoutLabOrRequiredDocumentIsRefused()
        {
            var labs = _fixture.Server.State.Lookups.Labs;
            var selfReported = labs.Single(l => l.VendorName == "Self-Reported");
            // With Self-Reported gone, the Lab Name picker starts empty.
            labs.Remove(selfReported);
            try
            {
                using var host = OpenHistory("jdoe", "Welcome#2024");
                Act(host, "tap", "Button \"Lab Testing\"");
                Act(host, "tap", "Button \"+\"");
                host.WaitFor(() => host.Page is AddLabTestResultPage && Shows(host, "Picker \"Lab Name\" = \"\""));
                Act(host, "pick", "Picker \"Test Type\"", "Rapid antigen");
                Act(host, "tap", "Label \"Select\"");
                Act(host, "pick", "Picker \"Result\"", "Positive");
                Act(host, "tap", "Button \"Add\"");
                AssertAlert(host, "Lab name is required.");

                Act(host, "pick", "Picker \"Lab Name\"", "Pacific Labs");
                Act(host, "tap", "Button \"Add\"");
                // With a lab given, the next refusal is the missing document this test type needs.
                AssertAlert(host, "Please attach a document.");
                Assert.IsType<AddLabTestResultPage>(host.Page);
            }
            finally
            {
                // Put back even when an assertion fails, since the lookups are shared by the other
                // tests.
                labs.Insert(0, selfReported);
            }
        }

        /// <summary>
        /// A section the employer hides still shows the user's own records there, read-only: no
        /// add button and no Edit or Delete on its rows; a shown section keeps them.
        /// </summary>
        [Fact]
        public void HiddenSectionWithRecordsIsViewOnly()
        {
            var view = _fixture.Server.State.EmployerOf(User("jdoe")).MedicalHistoryView;
            // A flag of the employer's view on the server, read when the page loads; reset in
            // finally.
            view.IsAntibodyTiterVisible = false;
            try
            {
                using var host = OpenHistory("jdoe", "Welcome#2024");
                Act(host, "tap", "Button \"Antibody Titer\"");
                // jdoe already holds an antibody titer record, so the hidden section still has
                // rows.
                host.WaitFor(() => Shows(host, "Hepatitis B immunity"));
                Assert.DoesNotContain("Button \"+\"", host.Screen);
                Assert.DoesNotContain("Button \"Edit\"", host.Screen);
                Assert.DoesNotContain("Button \"Delete\"", host.Screen);
                // Read-only rows still let the documents be viewed.
                Assert.Contains("Button \"View Documents\"", host.Screen);

                Act(host, "tap", "Button \"Lab Testing\"");
                Assert.Contains("Button \"+\"", host.Run("show"));
            }
            finally
            {
                view.IsAntibodyTiterVisible = true;
            }
        }

        /// <summary>
        /// Deleting a record the server no longer holds shows the app's failure alert and keeps
        /// the page.
        /// </summary>
        [Fact]
        public void DeletingARecordTheServerNoLongerHoldsShowsTheFailure()
        {
            var record = AddRecord("LOT-GONE", withDocument: false);
            using var host = OpenHistory("jdoe", "Welcome#2024");
            host.WaitFor(() => Shows(host, "LOT-GONE"));
            // Removed after the page has loaded, so the app still lists it while the server's
            // delete fails.
            User("jdoe").MedicalHistory.Remove(record);

            TapIn(host, "LOT-GONE", "Delete");
            host.Run("answer Delete");
            AssertAlert(host, "Unable to delete the item. Please try again.");
            Assert.IsType<MedicalHistoryPage>(host.Page);
        }

        /// <summary>
        /// A lab test whose lab alone is changed can be updated, and the new lab is saved.
        /// </summary>
        [Fact]
        public void LabTestWithOnlyItsLabChangedIsUpdated()
        {
            var record = new MedicalHistoryRecord
            {
                Type = "testing",
                TestResultId = _fixture.Server.State.NextId(),
                CreatedBy = long.Parse(User("jdoe").UserId),
                TestTypeId = 1,
                ResultId = 1,
                LabId = 1,
                TestDate = new DateTime(2025, 10, 7)
            };
            // A document already uploaded, so the edit page lists it and the lab is the only
            // change.
            record.Documents.Add(new StoredDocument { FileId = _fixture.Server.State.NextId(), FileName = "pcr.pdf", FileType = "application/pdf", IsUploaded = true, Content = new byte[] { 0x25 } });
            User("jdoe").MedicalHistory.Add(record);
            try
            {
                using var host = OpenHistory("jdoe", "Welcome#2024");
                Act(host, "tap", "Button \"Lab Testing\"");
                // Dates show as month/day/year: 2025-10-07 reads 10/07/2025.
                host.WaitFor(() => Shows(host, "10/07/2025"));
                TapIn(host, "10/07/2025", "Edit");
                host.WaitFor(() => host.Page is AddLabTestResultPage && Shows(host, "Picker \"Lab Name\" = \"Pacific Labs\"") && Shows(host, "pcr.pdf"));
                Assert.Contains("Button \"Update\" (disabled)", host.Screen);
                Act(host, "pick", "Picker \"Lab Name\"", "Summit Diagnostics");
                Act(host, "tap", "Button \"Update\"");
                AssertAlert(host, "Details updated successfully.");
                // record is the server's own object, so the new lab id shows in it directly.
                Assert.Equal(2, record.LabId);
            }
            finally
            {
                User("jdoe").MedicalHistory.Remove(record);
            }
        }

        /// <summary>
        /// A document picked after a longer one of the same name is uploaded exactly as picked,
        /// with nothing left over from the earlier copy.
        /// </summary>
        [Fact]
        public void ShorterDocumentWithAnEarlierOnesNameIsUploadedAsPicked()
        {
            // 4009 bytes, against 21 for the shorter file.
            var longer = TempFile("scan.pdf", "%PDF-1.4 " + new string('A', 4000));
            // The same name needs a folder of its own, made fresh here.
            var shorter = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName, "scan.pdf");
            File.WriteAllText(shorter, "%PDF-1.4 PCR negative");
            using var host = OpenHistory("jdoe", "Welcome#2024");
            try
            {
                Act(host, "tap", "Button \"Lab Testing\"");
                Act(host, "tap", "Button \"+\"");
                host.WaitFor(() => host.Page is AddLabTestResultPage && Shows(host, "Picker \"Lab Name\" = \"Self-Reported\""));
                Act(host, "pick", "Picker \"Test Type\"", "PCR");
                Act(host, "pick", "DatePicker", "2025-11-04");
                Act(host, "pick", "Picker \"Result\"", "Negative");
                Attach(host, "Documents", longer);
                host.WaitFor(() => Shows(host, "scan.pdf"));
                Attach(host, "Documents", shorter);
                // Both copies stay attached, each listed by name.
                host.WaitFor(() => Regex.Matches(host.Run("show"), "scan.pdf").Count == 2);
                Act(host, "tap", "Button \"Add\"");
                AssertAlert(host, "Details have been added successfully.");

                var saved = User("jdoe").MedicalHistory.Single(r => r.Type == "testing" && r.TestDate == new DateTime(2025, 11, 4));
                // Exact bytes: a 21-byte copy written over the 4009-byte one without cutting it
                // short would leave 3988 bytes of the first behind.
                Assert.Equal(File.ReadAllBytes(shorter), saved.Documents.Last().Content);
            }
            finally
            {
                User("jdoe").MedicalHistory.RemoveAll(r => r.Type == "testing" && r.TestDate == new DateTime(2025, 11, 4));
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Starts the app as just installed, signs the user in and opens the Medical history tile.
        /// </summary>
        private static AppHost OpenHistory(string userName, string password)
        {
            var host = AppHost.Installed();
            LogIn(host, userName, password);
            // The tile's caption is printed on the line after its number.
            var tile = Regex.Match(host.Screen, @"\[(\d+)\] MenuTileView\s*\n\s*Medical Testing History");
            host.Run("tap " + tile.Groups[1].Value);
            // Waits out the page's busy state so the list has loaded before any tap.
            host.WaitFor(() => host.Page is MedicalHistoryPage && Shows(host, "Button \"Lab Testing\"") && !Shows(host, "(busy)"));
            return host;
        }

        /// <summary>
        /// A vaccination of jdoe's kept on the server, as if entered on another device.
        /// </summary>
        private MedicalHistoryRecord AddRecord(string lotNumber, bool withDocument)
        {
            var record = new MedicalHistoryRecord
            {
                Type = "vaccination",
                EmployeeVaccinationId = _fixture.Server.State.NextId(),
                CreatedBy = long.Parse(User("jdoe").UserId),
                VaccineId = 1,
                ManufacturerId = 1,
                ProductId = 1,
                Dose = 1,
                LotNumber = lotNumber,
                VaccinationDate = new DateTime(2021, 3, 2),
                HealthCareProfessionalOrClinicSite = "Clinic"
            };
            if (withDocument)
            {
                // The stored path is built from the id, e.g. id 42 gives
                // "medicalhistory/42/card-stored.pdf".
                long fileId = _fixture.Server.State.NextId();
                record.Documents.Add(new StoredDocument
                {
                    FileId = fileId,
                    FileName = "card-stored.pdf",
                    FileType = "application/pdf",
                    FilePath = "medicalhistory/" + fileId + "/card-stored.pdf",
                    IsUploaded = true,
                    Content = new byte[] { 0x25, 0x50, 0x44, 0x46 }
                });
            }
            User("jdoe").MedicalHistory.Add(record);
            return record;
        }

        private static string TempFile(string name, string content)
        {
            // Straight into the temp folder under the given name, so two calls with one name share
            // a file.
            var path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Prints the screen afresh and looks for the text.
        /// </summary>
        private static bool Shows(AppHost host, string text) => host.Run("show").Contains(text);

        /// <summary>
        /// Taps the first element with the label below the line that holds anchor (in a list row,
        /// or after a caption).
        /// </summary>
        private static void TapIn(AppHost host, string anchor, string label)
        {
            var screen = host.Run("show");
            // The search starts at the first occurrence of anchor; the label must sit on the same
            // line as its number.
            int from = screen.IndexOf(anchor, StringComparison.Ordinal);
            Assert.True(from >= 0, anchor + " is not on the screen:\n" + screen);
            // The first numbered line with the label at or after anchor, even in a later row when
            // the anchor's own row has none.
            var found = Regex.Match(screen.Substring(from), @"\[(\d+)\] [^\n]*" + Regex.Escape(label));
            Assert.True(found.Success, label + " is not below " + anchor + ":\n" + screen);
            host.Run("tap " + found.Groups[1].Value);
        }

        /// <summary>
        /// The Documents caption's add button, then the picker named, then the file.
        /// </summary>
        private static void Attach(AppHost host, string picker, string path)
        {
            TapIn(host, "Documents", "Button \"+\"");
            // The answer names the picker to use.
            host.Run("answer " + picker);
            // Matches both host prompts, "Pick a file" and "Pick a photo".
            host.WaitFor(() => host.Question != null && host.Question.Contains("Pick a"));
            host.Run("answer " + path);
        }

        #endregion
    }
}
