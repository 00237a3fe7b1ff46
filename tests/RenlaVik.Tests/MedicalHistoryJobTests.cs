using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using RenlaVik.Models;
using RenlaVik.Server;
using RenlaVik.Views;
using RenlaVik.Views.MedicalHistory;
using Xamarin.Essentials;
using Xunit;

namespace RenlaVik.Tests
{
    /// <summary>
    /// The medical history jobs (J18 to J21) typed at the screen: from sign-in through the menu's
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
        /// J18: a record shows in its tab, its document opens from the documents page, and Delete
        /// (confirmed) removes it on the server.
        /// </summary>
        [Fact]
        public void HistoryListsARecordOpensItsDocumentAndDeletesIt()
        {
            var record = AddRecord("LOT-J18", withDocument: true);
            using var host = OpenHistory("jdoe", "Welcome#2024");

            host.WaitFor(() => Shows(host, "LOT-J18"));
            TapIn(host, "LOT-J18", "View Documents");
            host.WaitFor(() => host.Page is MedicalHistoryDocumentsPage && Shows(host, "card-j18.pdf"));
            Tap(host, "Grid");
            host.WaitFor(() => host.Output.Contains("Launcher: file") && host.Output.Contains("card-j18.pdf"));

            host.Run("back");
            host.WaitFor(() => host.Page is MedicalHistoryPage && Shows(host, "LOT-J18"));
            TapIn(host, "LOT-J18", "Delete");
            Assert.Contains("Are you sure you want to permanently delete the item?", host.Question);
            host.Run("answer Delete");
            host.WaitFor(() => !Shows(host, "LOT-J18"));
            Assert.DoesNotContain(record, User("jdoe").MedicalHistory);
        }

        /// <summary>
        /// J19: a vaccination is added with a document picked at the screen, then its dose is
        /// edited.
        /// </summary>
        [Fact]
        public void VaccinationIsAddedWithADocumentAndItsDoseEdited()
        {
            var card = TempFile("card-j19.pdf", "%PDF-1.4 vaccination card");
            using var host = OpenHistory("jdoe", "Welcome#2024");
            try
            {
                Tap(host, "Button \"+\"");
                host.WaitFor(() => host.Page is AddVaccinationDetailsPage && Shows(host, "Picker \"Manufacturer\""));
                Pick(host, "Picker \"Vaccine\"", "COVID-19");
                Pick(host, "Picker \"Manufacturer\"", "Moderna");
                host.WaitFor(() => Shows(host, "Picker \"Dose\""));
                Pick(host, "Picker \"Dose\"", "1");
                Type(host, "Entry \"Lot Number\"", "LOT-J19");
                Pick(host, "DatePicker", "2024-09-15");
                Type(host, "Entry \"Health Care Professional or Clinic Site\"", "City clinic");
                Attach(host, "Documents", card);
                host.WaitFor(() => Shows(host, "card-j19.pdf"));
                Tap(host, "Button \"Add\"");
                host.WaitFor(() => host.Question != null);
                Assert.Contains("Details have been added successfully.", host.Question);
                host.Run("answer OK");
                host.WaitFor(() => host.Page is MedicalHistoryPage && Shows(host, "LOT-J19"));

                var saved = User("jdoe").MedicalHistory.Single(r => r.LotNumber == "LOT-J19");
                Assert.Equal(1, saved.Dose);
                Assert.Equal(new DateTime(2024, 9, 15), saved.VaccinationDate);
                Assert.Equal(File.ReadAllBytes(card), saved.Documents.Single().Content);

                TapIn(host, "LOT-J19", "Edit");
                host.WaitFor(() => host.Page is AddVaccinationDetailsPage && Shows(host, "Picker \"Dose\" = \"1\""));
                Assert.Contains("Button \"Update\" (disabled)", host.Screen);
                Pick(host, "Picker \"Dose\"", "2");
                Tap(host, "Button \"Update\"");
                host.WaitFor(() => host.Question != null);
                Assert.Contains("Details updated successfully.", host.Question);
                host.Run("answer OK");
                host.WaitFor(() => host.Page is MedicalHistoryPage);
                Assert.Equal(2, saved.Dose);
                Assert.Single(saved.Documents);
            }
            finally
            {
                User("jdoe").MedicalHistory.RemoveAll(r => r.LotNumber == "LOT-J19");
            }
        }

        /// <summary>
        /// J20: an antibody titer result is added in its tab.
        /// </summary>
        [Fact]
        public void AntibodyTiterResultIsAdded()
        {
            using var host = OpenHistory("jdoe", "Welcome#2024");
            try
            {
                Tap(host, "Button \"Antibody Titer\"");
                Tap(host, "Button \"+\"");
                host.WaitFor(() => host.Page is AddAntibodyTiterPage && Shows(host, "Picker \"Lab Name\" = \"Self-Reported\""));
                Pick(host, "Picker \"Test Type\"", "Varicella immunity");
                Pick(host, "DatePicker", "2025-06-01");
                Pick(host, "Picker \"Result\"", "Not immune");
                Tap(host, "Button \"Add\"");
                host.WaitFor(() => host.Question != null);
                Assert.Contains("Details have been added successfully.", host.Question);
                host.Run("answer OK");
                host.WaitFor(() => host.Page is MedicalHistoryPage && Shows(host, "Varicella immunity"));

                var saved = User("jdoe").MedicalHistory.Single(r => r.Type == "antibodytitertest" && r.TestDate == new DateTime(2025, 6, 1));
                Assert.Equal(3, saved.TestTypeId);
            }
            finally
            {
                User("jdoe").MedicalHistory.RemoveAll(r => r.Type == "antibodytitertest" && r.TestDate == new DateTime(2025, 6, 1));
            }
        }

        /// <summary>
        /// J21: a lab test result is added with the document the employer requires.
        /// </summary>
        [Fact]
        public void LabTestResultIsAddedWithItsDocument()
        {
            var report = TempFile("pcr-j21.pdf", "%PDF-1.4 PCR negative");
            using var host = OpenHistory("jdoe", "Welcome#2024");
            try
            {
                Tap(host, "Button \"Lab Testing\"");
                Tap(host, "Button \"+\"");
                host.WaitFor(() => host.Page is AddLabTestResultPage && Shows(host, "Picker \"Lab Name\" = \"Self-Reported\""));
                Pick(host, "Picker \"Test Type\"", "PCR");
                Pick(host, "DatePicker", "2025-11-03");
                Pick(host, "Picker \"Result\"", "Negative");
                Attach(host, "Documents", report);
                host.WaitFor(() => Shows(host, "pcr-j21.pdf"));
                Tap(host, "Button \"Add\"");
                host.WaitFor(() => host.Question != null);
                Assert.Contains("Details have been added successfully.", host.Question);
                host.Run("answer OK");
                host.WaitFor(() => host.Page is MedicalHistoryPage && Shows(host, "11/03/2025"));

                var saved = User("jdoe").MedicalHistory.Single(r => r.Type == "testing" && r.TestDate == new DateTime(2025, 11, 3));
                Assert.Equal("pcr-j21.pdf", saved.Documents.Single().FileName);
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
            int records = User("jdoe").MedicalHistory.Count;
            Tap(host, "Button \"+\"");
            host.WaitFor(() => host.Page is AddVaccinationDetailsPage && Shows(host, "Picker \"Manufacturer\""));

            Tap(host, "Button \"Add\"");
            Assert.Contains("Vaccine is required.", host.Question);
            host.Run("answer OK");

            Pick(host, "Picker \"Vaccine\"", "COVID-19");
            Pick(host, "Picker \"Manufacturer\"", "Moderna");
            host.WaitFor(() => Shows(host, "Picker \"Dose\""));
            Pick(host, "Picker \"Dose\"", "1");
            Type(host, "Entry \"Health Care Professional or Clinic Site\"", "City clinic");
            Tap(host, "Button \"Add\"");
            Assert.Contains("Vaccination date is required.", host.Question);
            host.Run("answer OK");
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
            labs.Remove(selfReported);
            try
            {
                using var host = OpenHistory("jdoe", "Welcome#2024");
                Tap(host, "Button \"Lab Testing\"");
                Tap(host, "Button \"+\"");
                host.WaitFor(() => host.Page is AddLabTestResultPage && Shows(host, "Picker \"Lab Name\" = \"\""));
                Pick(host, "Picker \"Test Type\"", "Rapid antigen");
                Tap(host, "Label \"Select\"");
                Pick(host, "Picker \"Result\"", "Positive");
                Tap(host, "Button \"Add\"");
                Assert.Contains("Lab name is required.", host.Question);
                host.Run("answer OK");

                Pick(host, "Picker \"Lab Name\"", "Pacific Labs");
                Tap(host, "Button \"Add\"");
                Assert.Contains("Please attach a document.", host.Question);
                host.Run("answer OK");
                Assert.IsType<AddLabTestResultPage>(host.Page);
            }
            finally
            {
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
            view.IsAntibodyTiterVisible = false;
            try
            {
                using var host = OpenHistory("jdoe", "Welcome#2024");
                Tap(host, "Button \"Antibody Titer\"");
                host.WaitFor(() => Shows(host, "Hepatitis B immunity"));
                Assert.DoesNotContain("Button \"+\"", host.Screen);
                Assert.DoesNotContain("Button \"Edit\"", host.Screen);
                Assert.DoesNotContain("Button \"Delete\"", host.Screen);
                Assert.Contains("Button \"View Documents\"", host.Screen);

                Tap(host, "Button \"Lab Testing\"");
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
            User("jdoe").MedicalHistory.Remove(record);

            TapIn(host, "LOT-GONE", "Delete");
            host.Run("answer Delete");
            host.WaitFor(() => host.Question != null);
            Assert.Contains("Unable to delete the item. Please try again.", host.Question);
            host.Run("answer OK");
            Assert.IsType<MedicalHistoryPage>(host.Page);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Starts the app, signs the user in and opens the Medical history tile.
        /// </summary>
        private static AppHost OpenHistory(string userName, string password)
        {
            // Each run starts as a fresh install: no saved user or session from an earlier test.
            StandInHost.AppDataDirectory = Path.Combine(Path.GetTempPath(), "RenlaVik.Tests." + Guid.NewGuid().ToString("N"));
            var host = new AppHost();
            host.WaitFor(() => Shows(host, "Entry \"User name\"") || Shows(host, "Entry \"Enter password\""));
            if (host.Screen.Contains("Entry \"User name\""))
            {
                host.Run("type 1 " + userName);
                host.WaitFor(() => Shows(host, "Entry \"Enter password\""));
            }
            host.Run("type 1 " + password);
            host.WaitFor(() => host.Page is MenuPage && Shows(host, "Medical Testing History"));
            Tap(host, "Medical Testing History");
            host.WaitFor(() => host.Page is MedicalHistoryPage && Shows(host, "Button \"Lab Testing\"") && !Shows(host, "(busy)"));
            return host;
        }

        /// <summary>
        /// A vaccination of jdoe's kept on the server, as if entered on another device.
        /// </summary>
        private MedicalHistoryRecord AddRecord(string lotNumber, bool withDocument)
        {
            long id = _fixture.Server.State.NextId();
            var record = new MedicalHistoryRecord
            {
                Type = "vaccination",
                EmployeeVaccinationId = id,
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
                long fileId = _fixture.Server.State.NextId();
                record.Documents.Add(new StoredDocument
                {
                    FileId = fileId,
                    FileName = "card-j18.pdf",
                    FileType = "application/pdf",
                    FilePath = "medicalhistory/" + fileId + "/card-j18.pdf",
                    IsUploaded = true,
                    Content = new byte[] { 0x25, 0x50, 0x44, 0x46 }
                });
            }
            User("jdoe").MedicalHistory.Add(record);
            return record;
        }

        private static string TempFile(string name, string content)
        {
            var path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// The number of the first numbered element at or above the first line holding the text.
        /// </summary>
        /// <summary>
        /// Prints the screen afresh and looks for the text.
        /// </summary>
        private static bool Shows(AppHost host, string text) => host.Run("show").Contains(text);

        private static int Number(string screen, string text, int fromLine = 0)
        {
            var lines = screen.Split('\n');
            int at = Array.FindIndex(lines, fromLine, l => l.Contains(text));
            Assert.True(at >= 0, "Not on the screen: " + text + "\n" + screen);
            for (int i = at; i >= 0; i--)
            {
                var match = Regex.Match(lines[i], @"^\s*\[(\d+)\]");
                if (match.Success)
                    return int.Parse(match.Groups[1].Value);
            }
            throw new InvalidOperationException("No numbered element above " + text);
        }

        private static void Tap(AppHost host, string text) => host.Run("tap " + Number(host.Run("show"), text));

        /// <summary>
        /// Taps the element with the text inside the list row that holds rowText.
        /// </summary>
        private static void TapIn(AppHost host, string rowText, string text)
        {
            var screen = host.Run("show");
            int row = Array.FindIndex(screen.Split('\n'), l => l.Contains(rowText));
            host.Run("tap " + Number(screen, text, row));
        }

        private static void Pick(AppHost host, string text, string item) => host.Run("pick " + Number(host.Run("show"), text) + " " + item);

        private static void Type(AppHost host, string text, string typed) => host.Run("type " + Number(host.Run("show"), text) + " " + typed);

        /// <summary>
        /// The Documents row's add button, then the picker named, then the file.
        /// </summary>
        private static void Attach(AppHost host, string picker, string path)
        {
            var screen = host.Run("show");
            int documents = Array.FindIndex(screen.Split('\n'), l => l.Trim() == "Documents");
            host.Run("tap " + Number(screen, "Button \"+\"", documents));
            host.Run("answer " + picker);
            host.WaitFor(() => host.Question != null && host.Question.Contains("Pick a"));
            host.Run("answer " + path);
        }

        #endregion
    }
}
