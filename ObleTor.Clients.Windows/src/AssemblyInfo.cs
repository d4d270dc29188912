[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ObleTor.Tests")]
