/*
 * Stand-in for the Windows DLL functions that the programs call through P/Invoke and that do not
 * exist off Windows. Mono maps each DLL here by the <dllmap> entries of the program's app.config.
 * Each function is a plain stand-in for the host: Windows Installer knows no product here.
 */
#include <stdint.h>

typedef uint16_t WCHAR;
typedef uint32_t UINT;

#define ERROR_NO_MORE_ITEMS 259
#define ERROR_UNKNOWN_PRODUCT 1605

/* msi.dll: no product is installed on this machine. */
UINT MsiEnumProductsW(UINT index, WCHAR *productCode) { return ERROR_NO_MORE_ITEMS; }
UINT MsiGetProductInfoW(const WCHAR *product, const WCHAR *property, WCHAR *value, UINT *length) { return ERROR_UNKNOWN_PRODUCT; }
