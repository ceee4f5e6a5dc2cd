/*
 * Patient adds no members of its own and only inherits IPerson's identifier and name strings.
 */
namespace eDoctor.Common.Tracker.Users
{
    public class Patient : IPerson
    {
       
    }
}
