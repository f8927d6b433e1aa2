#pragma DRARELIX_INCLUDES_BEGIN
#include <string.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "copy_bytes"
static void copy_bytes(const void *input, void *output, int bytes)
{
    memcpy(output, input, bytes);
}
#pragma DRARELIX_FRAGMENT_END
