namespace RenlaVik.Models
{
    /// <summary>
    /// The security question a user chose; langKey names its translation. The answer is checked
    /// by the server, so it never comes back.
    /// </summary>
    public class QuestionAnswerModel
    {
        public string QuestionId { get; set; }
        public string Question { get; set; }
        public string langKey { get; set; }
    }
}
