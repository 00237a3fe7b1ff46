namespace RenlaVik.Models
{
    /// <summary>
    /// The three security questions a user picks at registration, with the answers.
    /// </summary>
    public class SecurityQuestionsAndAnswers
    {
        public int QuestionId3 { get; set; }
        public string Answer3 { get; set; }
        public int QuestionId4 { get; set; }
        public string Answer4 { get; set; }
        public int QuestionId5 { get; set; }
        public string Answer5 { get; set; }
    }
}
