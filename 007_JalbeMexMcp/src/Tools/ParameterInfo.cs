namespace JalbeMex.Mcp.Tools;

/// <summary>What the parameter tools tell of one parameter.</summary>
public class ParameterInfo
{
   public string Name { get; set; }
   public string? Expression { get; set; }
   public string? Value { get; set; }
   public string? Units { get; set; }
   public string? Comment { get; set; }
   public string ParameterType { get; set; }
   public bool IsKey { get; set; }
   public bool ExposedAsProperty { get; set; }
}
