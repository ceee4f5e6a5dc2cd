/*
 * Three outcomes of evaluating a key: active, faulty, or unable to evaluate.
 */
namespace eDoctor.Common.ApiManagers
{
    public enum KeyEvaluation
    {
        Active,
        Faulty,
        UnableToEvaluate
    }
}
