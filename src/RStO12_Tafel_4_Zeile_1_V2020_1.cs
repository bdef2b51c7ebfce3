/*
 * Builds a proxy assembly from a text template when needed, loads it, and keeps one instance of
 * the proxy type plus reflection handles to its Draw, GetLogicalNames, GetInputParameters and
 * GetOutputParameters methods. The proxy is compiled only when the DLL is absent or older than the
 * template; otherwise the existing DLL is reused. All setup runs once in the static constructor,
 * so an exception from compiling or loading surfaces as a type initialization failure. The four
 * public instance methods forward to that single static proxy, so every instance of this class
 * drives the same object.
 */
using System;

namespace Subassembly
{
  internal class RStO12_Tafel_4_Zeile_1_V2020_1
  {
    /// <summary>
    /// Shared by all instances; stays null if loading fails.
    /// </summary>
    private static object _subassemblyProxy;
    private static System.Reflection.MethodInfo _DrawMethod;
    private static System.Reflection.MethodInfo _GetLogicalNamesMethod;
    private static System.Reflection.MethodInfo _GetInputParametersMethod;
    private static System.Reflection.MethodInfo _GetOutputParametersMethod;
    static RStO12_Tafel_4_Zeile_1_V2020_1()
    {
      _subassemblyProxy = null;
      _DrawMethod = null;
      _GetLogicalNamesMethod = null;
      _GetInputParametersMethod = null;
      _GetOutputParametersMethod = null;
      // The DLL sits beside this assembly, but the template is read from the running executable's
      // directory, so the two folders can differ.
      string subassemblyAssemblyDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
      string proxySourceCodesDLLPath = System.IO.Path.Combine(subassemblyAssemblyDir, "b0c26d1eb1e747828b67917c50a093cc_Proxy.dll");
      string templateDir = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
      string templateProxyFilePath = System.IO.Path.Combine(templateDir, "ProxyDllTemplate.tpl");

      //Decide whether we should compile the codes or not, by comparing the lastwritetime of the template file and the proxy DLL file.
      bool needsToBeCompiled = false;

      // With no DLL, compilation is forced even if the template is missing, in which case
      // ReadAllText below throws.
      if (System.IO.File.Exists(proxySourceCodesDLLPath) == false)
        needsToBeCompiled = true;
      else
      {
        if (System.IO.File.Exists(templateProxyFilePath) == true)
        {
          DateTime proxyLastWriteTime = System.IO.File.GetLastWriteTime(proxySourceCodesDLLPath);
          DateTime templateFileLastWriteTime = System.IO.File.GetLastWriteTime(templateProxyFilePath);
          // Only a strictly newer template triggers a rebuild; equal timestamps keep the existing
          // DLL.
          if (proxyLastWriteTime < templateFileLastWriteTime)
            needsToBeCompiled = true;
        }
        else
        {
          // If the DLL exists but the template does not, the existing DLL is loaded as it is.
        }
      }

      if (needsToBeCompiled == true)
      {
        string templateProxyRawSourceCodes = System.IO.File.ReadAllText(templateProxyFilePath);
        //Put the raw source codes in template file content to a string so we could process them
        string proxySourceCodes = templateProxyRawSourceCodes.Replace("%SubassemblyClassName_Proxy%", "RStO12_Tafel_4_Zeile_1_V2020_1");
        proxySourceCodes = proxySourceCodes.Replace("%XamlFileName_Proxy%", "b0c26d1eb1e747828b67917c50a093cc");
        proxySourceCodes = proxySourceCodes.Replace("%Version_Proxy%", "13.0.1361.0");


        string[] dlls = new string[] { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };
        // Deleting first means a failed compile leaves no DLL, so the next load retries
        // compilation.
        if (System.IO.File.Exists(proxySourceCodesDLLPath) == true)
          System.IO.File.Delete(proxySourceCodesDLLPath);

        //Compile the source codes into a DLL, and save it at the relative location
        CompileCodes(proxySourceCodes, dlls, proxySourceCodesDLLPath);
      }

      //Initialize methods for Draw, GetLogicalNames, GetInputParameters, GetOutputParameters
      InitializeMethods(proxySourceCodesDLLPath);
    }
    
    private static void InitializeMethods(string dllFile)
    {
      try
      {
        System.Reflection.Assembly assem = System.Reflection.Assembly.LoadFrom(dllFile);
        // Passing true makes a missing type throw instead of returning null.
        Type type = assem.GetType("Autodesk.SubassemblyComposer.CivilRuntime.RStO12_Tafel_4_Zeile_1_V2020_1", true);
        // GetMethod returns null for an absent name, leaving that handle unset.
        _DrawMethod = type.GetMethod("Draw");
        _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
        _GetInputParametersMethod = type.GetMethod("GetInputParameters");
        _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");

        // Needs a public parameterless constructor on the proxy type.
        _subassemblyProxy = System.Activator.CreateInstance(type);
      }
      catch (Exception)
      {
        throw;
      }
    }

    private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
    {
      // The third argument asks the compiler to include debug information.
      System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);

      cp.GenerateExecutable = false;

      Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider();
      try
      {
        var cr = provider.CompileAssemblyFromSource(cp, sourceCodes);
        if (cr.Errors.HasErrors == true)
        {
          // Every entry in cr.Errors, warnings included, is listed one per line in the message.
          throw new ApplicationException(string.Format("Failed to compile assembly from source!{0}{1}", Environment.NewLine, string.Join(Environment.NewLine, System.Linq.Enumerable.Cast<System.CodeDom.Compiler.CompilerError>(cr.Errors))));
        }
      }
      finally
      {
        if (provider != null)
          provider.Dispose();
      }
    }

    public void Draw()
    {
      // Called with no arguments, and the return value is discarded; exceptions from the proxy
      // arrive wrapped in TargetInvocationException.
      _DrawMethod.Invoke(_subassemblyProxy, null);
    }

    public void GetLogicalNames()
    {
      _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
    }

    public void GetOutputParameters()
    {
      _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
    }

    public void GetInputParameters()
    {
      _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
    }
  }
}
