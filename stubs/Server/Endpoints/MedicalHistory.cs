// Stand-in for the app's backend: the medical history (vaccinations, antibody titers, lab tests)
// with its documents, kept in memory.
using System.Globalization;
using RenlaVik.Models;
using RenlaVik.Models.MedicalHistory;
using RenlaVik.Settings;

namespace RenlaVik.Server.Endpoints
{
    /// <summary>
    /// Which parts of the medical history the user sees, the records of each type, adding,
    /// editing and deleting them with their documents, and the lists their pickers show.
    /// </summary>
    public static class MedicalHistory
    {
        public static void Map(RouteGroupBuilder bearer, ServerState state)
        {
            #region Visibility
            // The body is the employer id alone, as a JSON string.
            bearer.MapPost(APISettings.CheckMedicalHistory, async (HttpContext context) =>
            {
                var employerId = await Api.JsonString(context.Request);
                var employer = state.Employers.FirstOrDefault(e => e.EmployerId.ToString() == employerId) ?? state.EmployerOf(Api.CurrentUser(context));
                return Api.Json(employer.MedicalHistoryEnabled);
            });
            bearer.MapForUser(state, APISettings.GetViewStatusInMedicalHistory, user => state.EmployerOf(user).MedicalHistoryView);
            bearer.MapForUser(state, APISettings.CheckLabTestingUploadRequired, user => state.EmployerOf(user).LabTestingUploadRequired);
            bearer.MapForUser(state, APISettings.GetVaccinatedInfo, user => user.MedicalHistory.Any(r => r.Type == "vaccination"));
            bearer.MapForUser(state, APISettings.GetAntibodyTitersInfo, user => user.MedicalHistory.Any(r => r.Type == "antibodytitertest"));
            bearer.MapForUser(state, APISettings.GetLabTestingInfo, user => user.MedicalHistory.Any(r => r.Type == "testing"));
            #endregion

            #region Look-up lists
            bearer.MapGet(APISettings.GetAllManufacturers, () => Api.Json(state.Lookups.Manufacturers));
            bearer.MapGet(APISettings.GetLabList, () => Api.Json(state.Lookups.Labs));
            bearer.MapGet(APISettings.GetVaccines, () => Api.Json(state.Lookups.Vaccines));
            bearer.MapGet(APISettings.GetAllTestTypes, () => Api.Json(state.Lookups.TestTypes));
            bearer.MapGet(APISettings.GetAntibodyTiterTestingPurposeType, () => Api.Json(state.Lookups.AntibodyTestingPurposes));
            bearer.MapGet(APISettings.GetAntibodyTiterResultTypes, () => Api.Json(state.Lookups.AntibodyTiterResultTypes));
            bearer.MapGet(APISettings.GetLabTestingResultTypes, () => Api.Json(state.Lookups.LabResultTypes));
            bearer.MapPost(APISettings.GetVaccineProducts, async (HttpRequest request) =>
            {
                var body = await Api.Body<VaccineProductParams>(request);
                return Api.Json(state.Lookups.VaccineProducts.Where(p => p.VaccineId == body.VaccineId && p.ManufacturerId == body.ManufacturerId)
                    .Select(p => new VaccineProductModel { ProductId = p.ProductId, ProductName = p.ProductName, MaxDosage = p.MaxDosage }).ToList());
            });
            #endregion

            #region Records
            bearer.MapPost(APISettings.GetMedicalHistoryDetails, async (HttpContext context) =>
            {
                var body = await Api.Body<GetMedicalHistoryDetailParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                return Api.Json(user.MedicalHistory.Where(r => r.Type == body.Type).Select(r => Detail(state, r)).ToList());
            });

            // A multipart form: one field per property of the app's AddEditMedicalHistoryModel and
            // the new documents as parts named "Documents". A record id of the type edits that
            // record (its documents are kept, the new ones added); none adds a record.
            bearer.MapPost(APISettings.AddOrEditMedicalHistoryDetails, async (HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                string Field(string name) => string.IsNullOrEmpty(form[name]) ? null : form[name].ToString();
                long? Number(string name) => long.TryParse(Field(name), out var value) ? value : null;

                var user = state.FindUserById(Field("UserId")) ?? Api.CurrentUser(context);
                var type = Field("Type");
                if (type != "vaccination" && type != "antibodytitertest" && type != "testing")
                {
                    return Api.Response("Failed: unknown type " + type);
                }
                var id = Number(type == "vaccination" ? "EmployeeVaccinationId" : type == "antibodytitertest" ? "AntiBodyTiterResultId" : "TestResultId");
                var record = id > 0 ? user.MedicalHistory.FirstOrDefault(r => r.Type == type && r.Id == id) : null;
                if (id > 0 && record == null)
                {
                    return Api.Response("Failed: the record does not exist");
                }
                if (record == null)
                {
                    var newId = state.NextId();
                    record = new MedicalHistoryRecord
                    {
                        Type = type,
                        EmployeeVaccinationId = type == "vaccination" ? newId : 0,
                        AntiBodyTiterResultId = type == "antibodytitertest" ? newId : 0,
                        TestResultId = type == "testing" ? newId : 0,
                        CreatedBy = Number("CreatedBy") ?? long.Parse(user.UserId)
                    };
                    user.MedicalHistory.Add(record);
                }
                if (type == "vaccination")
                {
                    record.VaccineId = Number("VaccineId");
                    record.ManufacturerId = Number("ManufacturerId");
                    record.ProductId = Number("ProductId");
                    record.Dose = (int)(Number("Dose") ?? 0);
                    record.LotNumber = Field("LotNumber");
                    record.VaccinationDate = Date(Field("VaccinationDate"));
                    record.HealthCareProfessionalOrClinicSite = Field("HealthCareProfessionalOrClinicSite");
                }
                else
                {
                    record.TestDate = Date(Field("TestDate"));
                    record.TestTypeId = Number("TestTypeId");
                    record.ResultId = Number("ResultId");
                    record.Result = Field("Result");
                    record.LabId = Number("LabId");
                    record.LabName = Field("LabName");
                }
                foreach (var file in form.Files.Where(f => f.Name == "Documents"))
                {
                    using var content = new MemoryStream();
                    await file.CopyToAsync(content);
                    var fileId = state.NextId();
                    record.Documents.Add(new StoredDocument
                    {
                        FileId = fileId,
                        FileName = file.FileName,
                        FileType = file.ContentType,
                        FilePath = $"medicalhistory/{user.UserId}/{fileId}/{file.FileName}",
                        IsUploaded = true,
                        Content = content.ToArray()
                    });
                }
                return Api.Response("Success");
            });

            // Deletes a record, or with Type "document" one document (FileId) of any record.
            bearer.MapPost(APISettings.DeleteMedicalHistoryDetails, async (HttpContext context) =>
            {
                var body = await Api.Body<DeleteMedicalHistoryDetailParams>(context.Request);
                var user = state.FindUserById(body.ModifiedBy) ?? Api.CurrentUser(context);
                if (body.Type == "document")
                {
                    var owner = user.MedicalHistory.FirstOrDefault(r => r.Documents.Any(d => d.FileId == body.FileId));
                    return Api.Response(owner != null && owner.Documents.RemoveAll(d => d.FileId == body.FileId) > 0 ? "Success" : "Not found");
                }
                var id = body.EmployeeVaccinationId ?? body.AntiBodyTiterResultId ?? body.TestResultId;
                return Api.Response(user.MedicalHistory.RemoveAll(r => r.Type == body.Type && r.Id == id) > 0 ? "Success" : "Not found");
            });
            #endregion

            #region Documents
            bearer.MapPost(APISettings.GetMedicalHistoryDocuments, async (HttpContext context) =>
            {
                var body = await Api.Body<MedicalHistoryDocumentParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                var id = body.Type == "vaccination" ? body.EmployeeVaccinationId : body.Type == "antibodytitertest" ? body.AntiBodyTiterResultId : body.TestResultId;
                var record = user.MedicalHistory.FirstOrDefault(r => r.Type == body.Type && r.Id == id);
                return Api.Json((record?.Documents ?? new List<StoredDocument>())
                    .Select(d => new MHDocumentModel { FileId = d.FileId, FileName = d.FileName, FilePath = d.FilePath, FileType = d.FileType, IsUploaded = true }).ToList());
            });

            // The document's bytes as a base64 JSON string.
            bearer.MapPost(APISettings.DownloadMedicalHistoryDocument, async (HttpContext context) =>
            {
                var body = await Api.Body<DownloadMedicalHistoryDocumentParams>(context.Request);
                var user = state.FindUserById(body.UserId) ?? Api.CurrentUser(context);
                var document = user.MedicalHistory.SelectMany(r => r.Documents).FirstOrDefault(d => d.FilePath == body.FilePath);
                return document == null ? Results.NotFound() : Api.Json(Convert.ToBase64String(document.Content));
            });
            #endregion
        }

        #region Helpers
        /// <summary>
        /// A date the app sends as "MM/dd/yyyy" (or any form DateTime reads).
        /// </summary>
        private static DateTime Date(string text)
        {
            if (DateTime.TryParseExact(text, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                return date;
            }
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
        }

        /// <summary>
        /// The record as the app's MedicalHistoryDetailModel, with the names of the picked items.
        /// </summary>
        private static MedicalHistoryDetailModel Detail(ServerState state, MedicalHistoryRecord record)
        {
            var lookups = state.Lookups;
            return new MedicalHistoryDetailModel
            {
                EmployeeVaccinationId = record.EmployeeVaccinationId,
                AntiBodyTiterResultId = record.AntiBodyTiterResultId,
                TestResultId = record.TestResultId,
                CreatedBy = record.CreatedBy,
                VaccineId = record.VaccineId,
                Vaccine = lookups.Vaccines.FirstOrDefault(v => v.VaccineId == record.VaccineId)?.VaccineName,
                ManufacturerId = record.ManufacturerId,
                ManufacturerName = lookups.Manufacturers.FirstOrDefault(m => m.ManufacturerId == record.ManufacturerId)?.ManufacturerName,
                ProductId = record.ProductId,
                ProductName = lookups.VaccineProducts.FirstOrDefault(p => p.ProductId == record.ProductId)?.ProductName,
                Dose = record.Dose,
                LotNumber = record.LotNumber,
                VaccinationDate = record.VaccinationDate,
                HealthCareProfessionalOrClinicSite = record.HealthCareProfessionalOrClinicSite,
                TestDate = record.TestDate,
                TestTypeId = record.TestTypeId,
                TestType = record.Type == "antibodytitertest"
                    ? lookups.AntibodyTestingPurposes.FirstOrDefault(p => p.TestingPurposeID == record.TestTypeId)?.TestingPurposeTitle
                    : lookups.TestTypes.FirstOrDefault(t => t.TestTypeId == record.TestTypeId)?.TestTypeTitle,
                ResultId = record.ResultId,
                Result = record.Result ?? (record.Type == "antibodytitertest" ? lookups.AntibodyTiterResultTypes : lookups.LabResultTypes).FirstOrDefault(r => r.ResultId == record.ResultId)?.ResultName,
                LabId = record.LabId,
                LabName = record.LabName ?? lookups.Labs.FirstOrDefault(l => l.VendorID == record.LabId)?.VendorName
            };
        }
        #endregion
    }
}
