/* Stand-in for the vendor's native shutdown engine (sengcore.dll), which commands other machines.
   It carries out nothing: it prints the request it got and returns 0. Strings arrive as UTF-16. */
#include <stdio.h>
#include <stdint.h>

static void print_utf16(const uint16_t *text)
{
    for (; text && *text; text++)
        putchar(*text < 128 ? (int)*text : '?');
}

int AESystemCall(int key, const uint16_t *machine, int shutdownmethod, int reserved, int warningtime,
                 int reason, const uint16_t *warningmessage, const uint16_t *reserved2, const uint16_t *macaddress)
{
    printf("sengcore: AESystemCall method=%d machine=", shutdownmethod);
    print_utf16(machine);
    printf(" timeout=%d reason=0x%08x message=", warningtime, (unsigned)reason);
    print_utf16(warningmessage);
    printf("\n");
    fflush(stdout);
    return 0;
}

int AESystemCall2(int key, int shutdowntype, const uint16_t *messagetext, int messagetimeout, int reasoncode,
                  const uint16_t *reasontext, int reserved1, const uint16_t *reserved2)
{
    printf("sengcore: AESystemCall2 method=%d timeout=%d reason=%d message=", shutdowntype, messagetimeout, reasoncode);
    print_utf16(messagetext);
    printf(" reasontext=");
    print_utf16(reasontext);
    printf("\n");
    fflush(stdout);
    return 0;
}
