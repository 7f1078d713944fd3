/* Stands in for: the Windows APIs 004_renlatra calls through DllImport: kernel32 GetConsoleWindow and
 * user32 ShowWindow (commands hide/show), advapi32 CryptAcquireContext and CryptSetProvParam, crypt32
 * CertSetCertificateContextProperty (certificate -pin). There is no console window nor CryptoAPI key
 * provider here, so each call does nothing and answers as Windows does when all goes well.
 * Built by Win32.props (gcc -shared -fPIC -o libwin32.so win32.c); the program's config maps the DLL
 * names to it for Mono (<dllmap dll="kernel32.dll" target="libwin32.so" os="!windows"/> ...). */
void *GetConsoleWindow(void)
{
    return 0;
}

/* Returns whether the window was visible before the call: there is no window. */
int ShowWindow(void *hWnd, int nCmdShow)
{
    (void)hWnd; (void)nCmdShow;
    return 0;
}

int CryptAcquireContext(void **phProv, const void *pszContainer, const void *pszProvider, int dwProvType, unsigned dwFlags)
{
    (void)pszContainer; (void)pszProvider; (void)dwProvType; (void)dwFlags;
    *phProv = 0;
    return 1;
}

int CryptSetProvParam(void *hProv, unsigned dwParam, const unsigned char *pbData, unsigned dwFlags)
{
    (void)hProv; (void)dwParam; (void)pbData; (void)dwFlags;
    return 1;
}

int CertSetCertificateContextProperty(void *pCertContext, unsigned dwPropId, unsigned dwFlags, const void *pvData)
{
    (void)pCertContext; (void)dwPropId; (void)dwFlags; (void)pvData;
    return 1;
}
