/*
 * Treatment methods from NONE at 0 through pill, diet, insulin and other injection.
 */
namespace eDoctor.Synt
{
    public enum TreatmentMethod
    {
        NONE,
        PILL,
        DIET,
        INSULIN,
        OTHER_INJECTION
    }
}
