namespace MelsaRia;

/// <summary>
/// The product's identity for the licensing library and the X, Y and Z values of its security
/// offset.
/// </summary>
public record ShaferSecurityParams
{
    public int CustomerID { get; init; }

    public int ProductID { get; init; }

    public uint XAuth { get; init; }

    public uint YAuth { get; init; }

    public uint ZAuth { get; init; }
}
