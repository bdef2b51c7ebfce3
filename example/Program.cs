using System;

namespace ExampleHost
{
  /// <summary>
  /// Example host: loads the subassembly class by name from its DLL beside this program, as the CAD
  /// host does, and calls the methods named on the command line in that order.
  /// </summary>
  internal static class Program
  {
    private static void Main(string[] args)
    {
      string dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
      System.Reflection.Assembly assem = System.Reflection.Assembly.LoadFrom(System.IO.Path.Combine(dir, "RStO12_Tafel_4_Zeile_1_V2020_1.dll"));
      Type type = assem.GetType("Subassembly.RStO12_Tafel_4_Zeile_1_V2020_1", true);
      object subassembly = Activator.CreateInstance(type);
      foreach (string name in args)
        type.GetMethod(name).Invoke(subassembly, null);
    }
  }
}
