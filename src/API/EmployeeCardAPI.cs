/*
 * Declares an empty class with no members or behavior.
 */
namespace API
{
	public class EmployeeCardAPI
	{
	}
}
