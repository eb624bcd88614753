/* Stand-in for the Windows COM library (ole32), off Windows, where there is no COM: no ProgID is
   registered, so CLSIDFromProgID answers CO_E_CLASSSTRING, as Windows does for an unknown one. */
#define CO_E_CLASSSTRING ((int)0x800401F3)

int CLSIDFromProgID(const unsigned short *progId, void *clsid)
{
    return CO_E_CLASSSTRING;
}
