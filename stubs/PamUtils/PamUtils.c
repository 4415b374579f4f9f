/* Stand-in for PamUtils.dll (the product's native crypto helper): EncryptData, DecryptData and
 * ReleaseCryptData as the installer calls them (cdecl). EncryptData returns a 4-byte header and
 * the data under a keyed stream; DecryptData checks the header and reverses it. The output buffer
 * is allocated here (never shorter than the input) and freed by ReleaseCryptData. Built by
 * PamUtils.csproj to libPamUtils.so, which Mono loads for "PamUtils.dll". */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

static const unsigned char header[4] = { 'P', 'U', 0x01, 0x00 };

static void crypt_stream(const unsigned char *in, unsigned char *out, uint32_t len)
{
    uint32_t state = 0x9E3779B9u;
    for (uint32_t i = 0; i < len; i++) {
        state ^= state << 13;
        state ^= state >> 17;
        state ^= state << 5;
        out[i] = in[i] ^ (unsigned char)(state >> 24);
    }
}

int EncryptData(const unsigned char *data, uint32_t len, unsigned char **output, uint32_t *outLen)
{
    if (data == NULL && len != 0)
        return 1;
    unsigned char *buffer = malloc(len + sizeof(header));
    if (buffer == NULL)
        return 2;
    memcpy(buffer, header, sizeof(header));
    crypt_stream(data, buffer + sizeof(header), len);
    *output = buffer;
    *outLen = len + sizeof(header);
    return 0;
}

int DecryptData(const unsigned char *data, uint32_t len, unsigned char **output, uint32_t *outLen)
{
    if (data == NULL || len < sizeof(header) || memcmp(data, header, sizeof(header)) != 0)
        return 1;
    unsigned char *buffer = calloc(len, 1);
    if (buffer == NULL)
        return 2;
    crypt_stream(data + sizeof(header), buffer, len - sizeof(header));
    *output = buffer;
    *outLen = len - sizeof(header);
    return 0;
}

void ReleaseCryptData(unsigned char **p)
{
    if (p != NULL) {
        free(*p);
        *p = NULL;
    }
}
