namespace RenlaVik.Helpers
{
    /// <summary>
    /// Outcome of a step such as a password check: Completed, else the message to show.
    /// </summary>
    public class StatusModel
    {
        public bool Completed { get; set; }

        public string ErrorMessage { get; set; }
    }
}
