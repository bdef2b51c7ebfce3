// Stand-in for the CAD host program's proxy template, which is not here. The subassembly fills in
// the three placeholders and compiles this into its proxy DLL; each call prints one line.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
  public class %SubassemblyClassName_Proxy%
  {
    private static void Print(string call)
    {
      Console.WriteLine("{0}: %SubassemblyClassName_Proxy% from %XamlFileName_Proxy%.xaml, version %Version_Proxy%", call);
    }

    public void Draw()
    {
      Print("Draw");
    }

    public void GetLogicalNames()
    {
      Print("GetLogicalNames");
    }

    public void GetInputParameters()
    {
      Print("GetInputParameters");
    }

    public void GetOutputParameters()
    {
      Print("GetOutputParameters");
    }
  }
}
