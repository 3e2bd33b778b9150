// Stand-in for the HDF.PInvoke package, which no registry here serves: each member that Program
// calls hands on to Debian's native HDF5 1.10 library (package libhdf5-103-1), which does the work.
using System;
using System.Runtime.InteropServices;

namespace HDF.PInvoke
{
    static class H5Library
    {
        public const string Name = "libhdf5_serial.so.103";

        [DllImport(Name)]
        static extern int H5open();

        // Ids such as H5T_NATIVE_DOUBLE are globals that the library fills in at H5open.
        public static long Global(string name)
        {
            H5open();
            return Marshal.ReadInt64(NativeLibrary.GetExport(NativeLibrary.Load(Name), name));
        }

        // C reads a name up to a terminating zero.
        public static byte[] ZeroTerminated(byte[] name)
        {
            byte[] terminated = new byte[name.Length + 1];
            name.CopyTo(terminated, 0);
            return terminated;
        }
    }

    public static class H5F
    {
        public const uint ACC_RDWR = 0x0001, ACC_TRUNC = 0x0002, ACC_SWMR_WRITE = 0x0020;

        // LATEST is H5F_LIBVER_V110, the newest format of the 1.10 library.
        public enum libver_t { LATEST = 2 }

        [DllImport(H5Library.Name, EntryPoint = "H5Fcreate")]
        public static extern long create(string filename, uint flags, long create_plist, long access_plist);

        [DllImport(H5Library.Name, EntryPoint = "H5Fopen")]
        public static extern long open(string filename, uint flags, long access_plist);

        [DllImport(H5Library.Name, EntryPoint = "H5Fstart_swmr_write")]
        public static extern int start_swmr_write(long file_id);

        [DllImport(H5Library.Name, EntryPoint = "H5Fclose")]
        public static extern int close(long file_id);
    }

    public static class H5P
    {
        public const long DEFAULT = 0;
        public static readonly long FILE_ACCESS = H5Library.Global("H5P_CLS_FILE_ACCESS_ID_g");

        [DllImport(H5Library.Name, EntryPoint = "H5Pcreate")]
        public static extern long create(long cls_id);

        [DllImport(H5Library.Name, EntryPoint = "H5Pset_libver_bounds")]
        public static extern int set_libver_bounds(long plist, H5F.libver_t low, H5F.libver_t high);

        [DllImport(H5Library.Name, EntryPoint = "H5Pclose")]
        public static extern int close(long plist);
    }

    public static class H5G
    {
        [DllImport(H5Library.Name)]
        static extern long H5Gcreate2(long loc_id, string name, long lcpl_id, long gcpl_id, long gapl_id);

        [DllImport(H5Library.Name)]
        static extern long H5Gopen2(long loc_id, byte[] name, long gapl_id);

        /// <summary>
        /// Unlike the HDF.PInvoke method, which lets the caller pass the link, creation and access
        /// property lists as optional arguments, this stub always sends H5P.DEFAULT for all three.
        /// </summary>
        public static long create(long loc_id, string name) => H5Gcreate2(loc_id, name, H5P.DEFAULT, H5P.DEFAULT, H5P.DEFAULT);

        public static long open(long loc_id, byte[] name) => H5Gopen2(loc_id, H5Library.ZeroTerminated(name), H5P.DEFAULT);

        [DllImport(H5Library.Name, EntryPoint = "H5Gclose")]
        public static extern int close(long group_id);
    }

    public static class H5S
    {
        public const long ALL = 0;

        [DllImport(H5Library.Name, EntryPoint = "H5Screate_simple")]
        public static extern long create_simple(int rank, ulong[] dims, ulong[] maxdims);

        [DllImport(H5Library.Name, EntryPoint = "H5Sclose")]
        public static extern int close(long space_id);
    }

    public static class H5D
    {
        [DllImport(H5Library.Name)]
        static extern long H5Dcreate2(long loc_id, byte[] name, long type_id, long space_id, long lcpl_id, long dcpl_id, long dapl_id);

        /// <summary>
        /// As with group creation, the three property lists cannot be passed here, though
        /// HDF.PInvoke accepts them as optional arguments; H5P.DEFAULT goes for each.
        /// </summary>
        public static long create(long loc_id, byte[] name, long type_id, long space_id) =>
            H5Dcreate2(loc_id, H5Library.ZeroTerminated(name), type_id, space_id, H5P.DEFAULT, H5P.DEFAULT, H5P.DEFAULT);

        [DllImport(H5Library.Name, EntryPoint = "H5Dwrite")]
        public static extern int write(long dset_id, long mem_type_id, long mem_space_id, long file_space_id, long plist_id, IntPtr buf);

        [DllImport(H5Library.Name, EntryPoint = "H5Dflush")]
        public static extern int flush(long dset_id);

        [DllImport(H5Library.Name, EntryPoint = "H5Dclose")]
        public static extern int close(long dset_id);
    }

    public static class H5T
    {
        public static readonly long NATIVE_DOUBLE = H5Library.Global("H5T_NATIVE_DOUBLE_g");
    }
}
