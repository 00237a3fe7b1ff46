/*
 * Employer record holding country, ids, audit fields, logo, SSO and vendor data. It has no
 * behavior, and both ID and EmployerId exist as separate longs.
 */
using System;

namespace RenlaVik.Models
{
    public class EmployerModel
    {
        public int CountryId { get; set; }
        public string CountryName { get; set; }
        public long ID { get; set; }
        public long EmployerId { get; set; }
        public string Name { get; set; }
        public long EmployerGroupId { get; set; }
        public string SageId { get; set; }
        public string WorkLinkId { get; set; }
        /// <summary>
        /// The creation audit fields are typed (DateTime and long), while ModifiedDate and
        /// ModifiedBy below are plain strings, so the two pairs need different parsing or
        /// formatting.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public long Createdby { get; set; }
        public string ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public bool IsActive { get; set; }
        public bool Grant { get; set; }
        public string UserId { get; set; }
        public string Logo { get; set; }
        public string FilePath { get; set; }
        public string SSOEmployer { get; set; }
        public string TempssoEmployer { get; set; }
        public string VendorIDs { get; set; }

    }
}
