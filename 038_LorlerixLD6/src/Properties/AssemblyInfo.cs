using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("LD6.Host.Tests")]
