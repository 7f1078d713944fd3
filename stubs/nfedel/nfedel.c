/* Stands in for: nfedel.dll, the native DANFE renderer that 005_nfec's nfecsharp.NFeDanfe calls as
 * ImprimeDanfe(pathXML, pathPDF, tipoImp, formSeguranca) (both paths prefixed with "x" by the caller).
 * A renderer is not rebuilt here: this one prints nothing and returns success (TRUE).
 * Built by nfedel.props (gcc -shared -fPIC -o libnfedel.so nfedel.c); Mono maps the DllImport name "nfedel.dll" to
 * libnfedel.so, found beside the calling assembly or through LD_LIBRARY_PATH. */
int ImprimeDanfe(const char *pathXML, const char *pathPDF, int tipoImp, int formSeguranca)
{
    (void)pathXML; (void)pathPDF; (void)tipoImp; (void)formSeguranca;
    return 1;
}
