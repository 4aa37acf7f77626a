using System;
using System.Reflection;
using System.Runtime.CompilerServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.

[assembly: AssemblyTitle("VDPAux")]
[assembly: AssemblyDescription("Lorlerix VDP Auxilliary processing and distribution")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Lorlerix Ltd")]
[assembly: AssemblyProduct("VDPAux")]
[assembly: AssemblyCopyright("Copyright © Lorlerix Ltd 2004-2019")]
[assembly: AssemblyTrademark("Lorlerix")]
[assembly: AssemblyCulture("")]		

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//

[assembly: AssemblyFileVersion("1.2.0.0")]
[assembly: AssemblyVersion("1.2.0.2")]
