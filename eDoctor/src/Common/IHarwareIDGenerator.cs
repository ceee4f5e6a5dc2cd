/*
 * Contract with one parameterless Generate method that returns a string identifier.
 */
namespace eDoctor.Common
{
    public interface IHarwareIDGenerator
    {
        string Generate();
    }
}
