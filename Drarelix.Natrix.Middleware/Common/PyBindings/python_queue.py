#pragma DRARELIX_FRAGMENT_BEGIN "queue"
"""Python bindings of ___PROJECT_NAME___.c (queue API with timestamps).

Build the library first:
    gcc -O2 -shared -fPIC -o lib___PROJECT_NAME___.so ___PROJECT_NAME___.c -lm
"""
import ctypes
import os

import numpy as np

_TYPES = {"float": np.float32, "double": np.float64, "int8_t": np.int8, "int16_t": np.int16, "int32_t": np.int32}


class ___PROJECT_NAME_PASCALCASE___:
    def __init__(self, library=None):
        path = library or os.path.join(os.path.dirname(os.path.abspath(__file__)), "lib___PROJECT_NAME___.so")
        self._lib = ctypes.CDLL(path)
        self._lib.___PROJECT_PREFIX___init()

    def enqueue(self, data, time):
        """Adds one input of shape (___DATA_IN_SHAPE_LIST___) with its timestamp(s)."""
        data_in = np.ascontiguousarray(data, dtype=_TYPES["___DATA_IN_CTYPE___"]).reshape((___DATA_IN_SHAPE_LIST___))
        time_in = np.ascontiguousarray(time, dtype=_TYPES["___TIME_IN_CTYPE___"]).reshape((___TIME_IN_SHAPE_LIST___))
        if self._lib.___PROJECT_PREFIX___enqueue(data_in.ctypes.data_as(ctypes.c_void_p), time_in.ctypes.data_as(ctypes.c_void_p)) < 0:
            raise MemoryError("enqueue failed")

    def dequeue(self):
        """Returns the next (output, timestamps), or None when no output is ready."""
        data_out = np.zeros((___DATA_OUT_SHAPE_LIST___), dtype=_TYPES["___DATA_OUT_CTYPE___"])
        time_out = np.zeros((___TIME_OUT_SHAPE_LIST___), dtype=_TYPES["___TIME_OUT_CTYPE___"])
        if self._lib.___PROJECT_PREFIX___dequeue(data_out.ctypes.data_as(ctypes.c_void_p), time_out.ctypes.data_as(ctypes.c_void_p)) != 0:
            return None
        return data_out, time_out
#pragma DRARELIX_FRAGMENT_END
