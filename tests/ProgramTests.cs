/*
 * Checks Program in two ways. The first test checks the shape and repeatability of CreateDataset's
 * array. The second runs the built program as a separate process from a nested working folder,
 * then reads the HDF5 file it wrote with PureHDF and compares it to a fresh CreateDataset result.
 * Finally it checks the path the program saved in its exe configuration.
 */
using System.Configuration;
using System.Diagnostics;
using System.IO;
using PureHDF;
using Xunit;

namespace HDF5_Simple_Writer.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void CreateDatasetHasZeroEvenColumnsAndTheSameRandomOddColumnsOnEveryCall()
        {
            double[,] data = Program.CreateDataset(3, 4);

            Assert.Equal(new[] { 3, 4 }, new[] { data.GetLength(0), data.GetLength(1) });
            for (int i = 0; i < 3; ++i)
            {
                for (int j = 0; j < 4; ++j)
                {
                    // Even columns must be exactly zero, and odd columns must lie in [0, 1).
                    if (j % 2 == 0)
                        Assert.Equal(0, data[i, j]);
                    else
                        Assert.True(data[i, j] >= 0 && data[i, j] < 1);
                }
            }
            // Pinning one value to six decimals, and comparing against a second call, requires the
            // same numbers on every call and every run.
            Assert.Equal(0.726243, data[0, 1], 6);
            Assert.Equal(data, Program.CreateDataset(3, 4));
        }

        [Fact]
        public void StartedProgramWritesTheDatasetTwoFoldersUpAndSavesThePackagesFolder()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            // Starting from root/bin/Debug means two folders up resolves to root, where the file
            // and packages path are expected.
            string workingDirectory = Directory.CreateDirectory(Path.Combine(root, "bin", "Debug")).FullName;
            string program = typeof(Program).Assembly.Location;

            using (Process run = Process.Start(new ProcessStartInfo("dotnet", $"\"{program}\"") { WorkingDirectory = workingDirectory }))
            {
                run.WaitForExit();
                Assert.Equal(0, run.ExitCode);
            }

            // PureHDF reads the file without going through the native library that the program
            // wrote with.
            using (var file = H5File.OpenRead(Path.Combine(root, "TestFile.h5")))
            {
                IH5Dataset dataset = file.Dataset("/TestGroup/TestDataset");
                Assert.Equal(new ulong[] { 2880, 300 }, dataset.Space.Dimensions);
                Assert.Equal(Program.CreateDataset(2880, 300), dataset.Read<double[,]>());
            }

            Configuration config = ConfigurationManager.OpenExeConfiguration(program);
            // The expected value joins root to a backslash-separated relative path, so the
            // comparison depends on that exact text.
            Assert.Equal(Path.Combine(root, @"packages\HDF.PInvoke.1.10.6.1\build\bin32"), config.AppSettings.Settings["NativeDependenciesAbsolutePath"].Value);
        }
    }
}
