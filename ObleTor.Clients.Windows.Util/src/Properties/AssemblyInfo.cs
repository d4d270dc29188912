using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ObleTor.Tests")]
