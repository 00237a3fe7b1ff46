namespace RenlaVik.Models.MedicalHistory
{
    /// <summary>
    /// Request for a stored medical history document, named as the document list gives it.
    /// </summary>
    public class DownloadMedicalHistoryDocumentParams
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string FileType { get; set; }
        public long UserId { get; set; }
    }
}
