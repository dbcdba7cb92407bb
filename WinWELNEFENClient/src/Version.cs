using System.Reflection;

[assembly: AssemblyVersion("1.0.16.0")]
[assembly: AssemblyFileVersionAttribute("1.0.16.0")]
