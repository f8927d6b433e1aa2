#pragma DRARELIX_INCLUDES_BEGIN
#include <string.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "clear_bytes"
static void clear_bytes(void *output, int bytes)
{
    memset(output, 0, bytes);
}
#pragma DRARELIX_FRAGMENT_END
