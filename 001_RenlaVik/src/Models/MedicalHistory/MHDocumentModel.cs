namespace RenlaVik.Models.MedicalHistory
{
    /// <summary>
    /// A document of a medical history record. FileId is set once the server holds the file;
    /// a file picked on the device has only its local path until it is uploaded.
    /// </summary>
    public class MHDocumentModel
    {
        public long? FileId { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// MIME type of the file.
        /// </summary>
        public string FileType { get; set; }
        public bool IsUploaded { get; set; }
    }
}
