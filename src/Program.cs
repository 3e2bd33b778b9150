/*
 * Creates an HDF5 file, fills a fixed-size dataset with a generated grid of doubles, and writes it
 * in SWMR mode through HDF.PInvoke. Main first saves the native-package folder into the app
 * configuration. InitialiseFile then creates the file with the latest format and an empty group.
 * RunTest reopens the file for SWMR writing, creates the dataset inside that group and writes the
 * whole array in one call.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace HDF5_Simple_Writer
{
    class Program
    {
        /// <summary>
        /// Resolves to the directory two levels above the working directory; both the HDF5 file and
        /// the packages folder sit under it.
        /// </summary>
        static readonly string _Path = new DirectoryInfo(Environment.CurrentDirectory).Parent.Parent.FullName;

        static void Main(string[] args)
        {
            bool crashProgram = false;

            string fileName = Path.Combine(_Path, "TestFile.h5");
            SetConfig(_Path);
            InitialiseFile(fileName);

            int cols = 300;
            int rows = 2880;

            double[,] data = CreateDataset(rows, cols);
            int rank = data.Rank;
            // With 2880 rows and 300 columns the dataset holds 864,000 doubles, in the array's
            // row-then-column order.
            ulong[] dims = new ulong[] { (ulong)rows, (ulong)cols };
            RunTest(fileName, rank, dims, data, crashProgram);
        }

        private static void SetConfig(string path)
        {
            string folder = Path.Combine(path, @"packages\HDF.PInvoke.1.10.6.1\build\bin32");

            // Configure configuration
            Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            AppSettingsSection appsettings = (AppSettingsSection)config.GetSection("appSettings");

            // Add HDF5 packages folder as Linked Assemblies
            appsettings.Settings["NativeDependenciesAbsolutePath"].Value = folder;
            // Saving here, before InitialiseFile, persists the setting before any HDF.PInvoke call
            // runs.
            config.Save();
        }

        private static void RunTest(string fileName, int rank, ulong[] dims, double[,] data, bool crash)
        {
            long fileId = HDF.PInvoke.H5F.open(fileName, HDF.PInvoke.H5F.ACC_RDWR | HDF.PInvoke.H5F.ACC_SWMR_WRITE, HDF.PInvoke.H5P.DEFAULT);
            long group = HDF.PInvoke.H5G.open(fileId, Encoding.ASCII.GetBytes("/TestGroup"));
            
            // Passing dims as both current and maximum size fixes the dataspace at rows by cols.
            long spaceId = HDF.PInvoke.H5S.create_simple(rank, dims, dims);
            long datasetId = HDF.PInvoke.H5D.create(group, Encoding.ASCII.GetBytes("TestDataset"), HDF.PInvoke.H5T.NATIVE_DOUBLE, spaceId);

            // Pinning stops the garbage collector moving the array while native code reads it; a
            // rectangular array is contiguous and row-major, matching dims.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            
            // ALL for memory and file space and DEFAULT transfer properties mean the whole
            // dataset is written from a buffer laid out as the in-memory array.
            HDF.PInvoke.H5D.write(datasetId, HDF.PInvoke.H5T.NATIVE_DOUBLE, HDF.PInvoke.H5S.ALL, HDF.PInvoke.H5S.ALL, HDF.PInvoke.H5P.DEFAULT, handle.AddrOfPinnedObject());

            // With crash true, the pinned handle and every HDF5 identifier opened here stay open
            // when the method returns.
            if (crash)
            {
                //Crash, by not freeing and closing afterwards.
            }
            else
            {
                HDF.PInvoke.H5D.flush(datasetId);

                handle.Free();

                HDF.PInvoke.H5D.close(datasetId);
                HDF.PInvoke.H5S.close(spaceId);
                HDF.PInvoke.H5G.close(group);

                HDF.PInvoke.H5F.close(fileId);
            }

            Console.WriteLine();
        }

        private static void InitialiseFile(string fileName)
        {
            long fileAccessTemplate = HDF.PInvoke.H5P.create(HDF.PInvoke.H5P.FILE_ACCESS);
            // SWMR writing requires the latest file format, so both bounds are set to LATEST.
            HDF.PInvoke.H5P.set_libver_bounds(fileAccessTemplate,
                HDF.PInvoke.H5F.libver_t.LATEST, HDF.PInvoke.H5F.libver_t.LATEST);

            long fileId = HDF.PInvoke.H5F.create(fileName, HDF.PInvoke.H5F.ACC_TRUNC, HDF.PInvoke.H5P.DEFAULT, fileAccessTemplate);
            HDF.PInvoke.H5P.close(fileAccessTemplate);
            HDF.PInvoke.H5F.start_swmr_write(fileId);


            // RunTest later opens this group as /TestGroup.
            long group = HDF.PInvoke.H5G.create(fileId, "TestGroup");
            HDF.PInvoke.H5G.close(group);

            HDF.PInvoke.H5F.close(fileId);
        }

        public static double[,] CreateDataset(int rows, int cols, int offset = 0)
        {
            // The fixed seed 0 makes every run produce the same values.
            Random rng = new Random(0);
            double[,] dataset = new double[rows, cols];

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    double val;

                    // Even columns are zero and odd columns are random in [0,1), so with 300
                    // columns each row has 150 of each.
                    if (j % 2 == 0)
                        val = 0;
                    else
                        val = rng.NextDouble();

                    dataset[i, j] = val;
                    
                }
            }

            return dataset;
        }
    }
}
