using System.Runtime.CompilerServices;

// The host that started the internal jobs (ConsultaLoteRPS, CancelamentoNFSe) is not here: its short
// example and the tests start them.
[assembly: InternalsVisibleTo("GalveTix.Example")]
[assembly: InternalsVisibleTo("GalveTix.Tests")]
