// Stand-in for the maker's URN library; not this project's code.
namespace UniformResourceName;

/// <summary>A uniform resource name, known here by its namespace-specific string.</summary>
public sealed record Urn(string Nss)
{
    public static Urn FromNss(string nss) => new(nss);
}
