using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RenlaVik.Models;
using RenlaVik.Models.MedicalHistory;
using RenlaVik.Services;
using RenlaVik.Settings;
using Xunit;

namespace RenlaVik.Tests
{
    /// <summary>
    /// Adding a vaccination record with a document and reading it back, against the
    /// stand-in server.
    /// </summary>
    [Collection(StandInServerCollection.Name)]
    public class MedicalHistoryTests
    {
        /// <summary>
        /// The fixture is shared across the collection; here it is used only to read the server's
        /// own state at the end.
        /// </summary>
        private readonly StandInServerFixture _fixture;

        public MedicalHistoryTests(StandInServerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// The record comes back in the vaccination list with the picked product's name, and its
        /// document downloads with the bytes that were attached.
        /// </summary>
        [Fact]
        public async Task VaccinationRecordWithADocumentIsSavedAndReadBack()
        {
            var connector = new APIConnector();
            // The signed-in user is stored in AdminSettings before any medical history call is
            // made.
            AdminSettings.User = await connector.VerifyPassword("jdoe", "Welcome#2024", false, false);
            // The document is handed over by path, so the file must exist when the record is
            // added. Its bytes are also what the download is compared against.
            var card = Path.Combine(Path.GetTempPath(), "vaccination-card-test.pdf");
            File.WriteAllText(card, "%PDF-1.4 vaccination card");

            // The product is sent only as ids. The name asserted below must come back from the
            // server for product id 2.
            var (saved, message) = await connector.AddMedicalHistoryDetailsAync(
                new List<MHDocumentModel> { new MHDocumentModel { FileName = "card.pdf", FilePath = card, FileType = "application/pdf" } },
                new AddEditMedicalHistoryModel
                {
                    UserId = 101,
                    CreatedBy = 101,
                    Type = MedicalHistoryType.vaccination.ToString(),
                    VaccineId = 1,
                    ManufacturerId = 2,
                    ProductId = 2,
                    Dose = 1,
                    LotNumber = "LOT-TEST-1",
                    VaccinationDate = "09/15/2024",
                    HealthCareProfessionalOrClinicSite = "City clinic"
                });
            // On failure the server's message becomes the assertion text.
            Assert.True(saved, message);

            // The record is picked out by its lot number, since other tests share the server.
            // Single fails if it was stored twice.
            var record = (await connector.GetMedicalHistoryDetailsAsync(MedicalHistoryType.vaccination)).Single(r => r.LotNumber == "LOT-TEST-1");
            Assert.Equal("Spikevax", record.ProductName);
            // "09/15/2024" is sent as month/day/year and must read back as 15 September 2024.
            Assert.Equal(new System.DateTime(2024, 9, 15), record.VaccinationDate);

            // The documents are looked up by the EmployeeVaccinationId from the list, because the
            // add returns only a flag and a message.
            var document = (await connector.GetMedicalHistoryDocumentsAsync(new MedicalHistoryDocumentParams
            {
                EmployeeVaccinationId = record.EmployeeVaccinationId,
                Type = MedicalHistoryType.vaccination.ToString(),
                UserId = 101
            })).Single();
            Assert.Equal("card.pdf", document.FileName);
            // The download is keyed by the name, path and type that the document list returned.
            var bytes = await connector.DownloadMedicalHistoryDocumentAsync(new DownloadMedicalHistoryDocumentParams
            {
                FileName = document.FileName,
                FilePath = document.FilePath,
                FileType = document.FileType,
                UserId = 101
            });
            Assert.Equal(File.ReadAllBytes(card), bytes);
            // Beyond the API's view, the server must hold exactly one document on the record.
            Assert.Contains(_fixture.Server.State.FindUser("jdoe").MedicalHistory, r => r.LotNumber == "LOT-TEST-1" && r.Documents.Count == 1);
        }
    }
}
