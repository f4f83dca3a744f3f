using System;
using System.IO;
using System.Text;
using System.Xml;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using HADS;
using Xunit;

// The objects of HADS are process-wide singletons and the simulated device is one table, so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HADS.Tests
{
    /// <summary>
    /// Builds the hardware of a model the way the start (host/Program.cs) does: a test model from
    /// Config/ (simulatedDevices.<model>.xml, hardware.<model>.xml), or the start's own model sim
    /// from a copy of the repository's config/.
    /// </summary>
    public static class Rig
    {
        public static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "Config") + Path.DirectorySeparatorChar;

        /// <summary>The repository's config/, copied next to the tests; StartModel starts from a fresh copy of it.</summary>
        public static readonly string StartConfigPath = Path.Combine(AppContext.BaseDirectory, "StartConfig") + Path.DirectorySeparatorChar;
        private static string s_Copy;

        /// <summary>
        /// Builds and adds the objects of a test model; bind and init are left to the caller. A
        /// model whose device file is devices.<model>.xml runs as the start's model does, with the
        /// registry setting SimulatedHardware off: it is built in a fresh copy of Config/ that
        /// takes the start's registry.xml.
        /// </summary>
        public static HardwareManager Build(string model, params string[] options)
        {
            string path = ConfigPath;
            if (File.Exists(ConfigPath + "devices." + model + ".xml"))
            {
                path = FreshCopy(ConfigPath);
                File.Copy(StartConfigPath + "registry.xml", path + "registry.xml", true);
            }
            return Build(path, model, options);
        }

        /// <summary>Builds, binds, publishes the calibration data and initialises a test model, as the start does.</summary>
        public static HardwareManager Start(string model, params string[] options)
        {
            return Start(Build(model, options));
        }

        /// <summary>
        /// The start's own model: config/ of the repository, model sim, built, bound, with its
        /// calibration data published, pre-inited and inited as the start does. It runs in a fresh
        /// copy of config/, so cal files and device state written by one test reach no other.
        /// </summary>
        public static HardwareManager StartModel(params string[] options)
        {
            string path = FreshCopy(StartConfigPath);
            // The start's process begins with no report.
            HadsErrorBuilder.Instance.Clear();
            return Start(Build(path, "sim", options));
        }

        /// <summary>Binds the hardware built, publishes the calibration data and initialises, as the start does.</summary>
        public static HardwareManager Start(HardwareManager hwMgr)
        {
            PathModelOptions.Instance.Bind(hwMgr);
            PathModelOptions.Instance.Init();
            hwMgr.BindHardware();
            foreach (string calFile in AlignDataFactory.Instance.GetCalFileNames())
                AlignDataFactory.Instance.GetCalFile(calFile).DoNotify();
            hwMgr.PreInitHardware();
            hwMgr.InitHardware();
            return hwMgr;
        }

        private static HardwareManager Build(string path, string model, string[] options)
        {
            // The start is one process per model, whose first Build fixes the HADS path; here
            // each start names its own folder.
            PhysicsPath.Instance.Path = path;
            PathModelOptions.Instance.Build(path, model, model, options, "");
            HardwareManager hwMgr = new HardwareManager();
            hwMgr.BuildHardware(path, model, options, null, 0);
            XmlDocument hardware = new XmlDocument();
            hardware.Load(path + "hardware." + model + ".xml");
            LogicalMeasHW[] items = new LhwoBuilder().ConstructHardwareObjects(hardware.DocumentElement, LogicalMeasHW.GetAssembly().GetTypes());
            StringBuilder errors = new StringBuilder();
            hwMgr.AddHardware(items, errors);
            Assert.Equal("", errors.ToString());
            return hwMgr;
        }

        /// <summary>A copy of the folder in a new temporary folder; the copy made before is deleted, the last one at exit.</summary>
        private static string FreshCopy(string from)
        {
            if (s_Copy == null)
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => DeleteCopy();
            DeleteCopy();
            s_Copy = Path.Combine(Path.GetTempPath(), "hads-start-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Copy(from, s_Copy);
            return s_Copy;
        }

        private static void DeleteCopy()
        {
            if (s_Copy != null && Directory.Exists(s_Copy))
                Directory.Delete(s_Copy, true);
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}
