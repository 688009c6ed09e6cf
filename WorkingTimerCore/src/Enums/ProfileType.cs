/*
 * Profile kinds with fixed numeric values, so stored integers keep their meaning.
 */
namespace WorkingTimer.Core.Enums
{
    public enum ProfileType
    {
        EmployeeRegular = 0,
        EmployeeFlexible = 1,
        Freelancer = 2,
        Employer = 3,
    }
}
