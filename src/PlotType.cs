/// <summary>
/// The wire PlotType with the names the code uses. Thrift reserves BEGIN and END, so the IDL
/// declares the same numbers under other names and the build leaves its PlotType.cs out.
/// </summary>
public enum PlotType
{
    BEGIN = 0,
    PLOT = 1,
    END = 2
}
