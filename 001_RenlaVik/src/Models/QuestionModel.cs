/*
 * Holds one question with its language key and audit fields. The names are camel case, and the
 * created and modified dates are kept as strings.
 */
namespace RenlaVik.Models
{
    public class QuestionModel
    {
        public int questionId { get; set; }
        public string question { get; set; }
        public string langKey { get; set; }
        public string createdDate { get; set; }
        public int createdBy { get; set; }
        public int modifiedBy { get; set; }
        public string modifiedDate { get; set; }
    }
}
