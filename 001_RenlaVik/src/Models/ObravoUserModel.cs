/*
 * Holds an employee id, an employer name, and a user's id and name.
 */
namespace RenlaVik.Models
{
    public class ObravoUserModel
    {
        public long EmpId { get; set; }
        public string EmployerName { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
	}
}
