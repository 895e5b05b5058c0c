// Stand-in for the maker's RALVAVEX.Utility package (not served by any registry): the HasValue() that QgIpProxyService calls.
namespace RALVAVEX.Utility.Extenisons;

public static class EnumerableExtensions
{
    public static bool HasValue<T>(this IEnumerable<T>? source) => source != null && source.Any();
}
