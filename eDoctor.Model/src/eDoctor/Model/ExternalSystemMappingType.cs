/*
 * Enumerates the kinds of mapping to external systems; its only member, Lookup, has code 1.
 */
using System.Linq;

namespace eDoctor.Model
{
    public enum ExternalSystemMappingType
    {
        Lookup = 1
    }
}
