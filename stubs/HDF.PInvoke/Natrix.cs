// Stands in for the HDF.PInvoke package: the members that the Natrix tests add to write Keras .h5 files.
namespace HDF.PInvoke
{
    public static partial class H5T
    {
        public static readonly long NATIVE_FLOAT = H5.Global("H5T_NATIVE_FLOAT_g");
    }
}
