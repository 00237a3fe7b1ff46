namespace RenlaVik.Models.WorkMatters
{
    /// <summary>
    /// Attestation settings of the user's employee group; the attestation is shown only for a group
    /// id above 0.
    /// </summary>
    public class EmployeeAttestationModel
    {
        public long EmployeeGroupId { get; set; }
        public int AttestationPeriod { get; set; }
    }
}
