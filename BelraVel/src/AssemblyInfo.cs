using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BelraVel;
using Sylarel.Interop;

[assembly: AssemblyTitle("DorneVoObject")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Sylarel")]
[assembly: AssemblyProduct("BelraVel")]
[assembly: AssemblyCopyright("")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: AssemblyVersion("1.0.2.0")]
[assembly: AssemblyFileVersion("1.0.2.0")]

[assembly: ComVisible(false)]
[assembly: ApplicationFullName("DorneVoObject")]
[assembly: Guid("c23214f7-840a-4a54-98b4-14d8aefabdf9")]
