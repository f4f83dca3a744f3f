using System;
using System.IO;
using System.Text;
using System.Xml;
using Agilent.SAPhysics.AlignData;
using HADS;
using Xunit;

// The objects of HADS are process-wide singletons and the simulated device is one table, so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HADS.Tests
{
    /// <summary>
    /// Builds the hardware of a test model the way the start does: Config/simulatedDevices.<model>.xml
    /// and Config/hardware.<model>.xml, with the options given.
    /// </summary>
    public static class Rig
    {
        public static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "Config") + Path.DirectorySeparatorChar;

        /// <summary>Builds and adds the objects; bind and init are left to the caller.</summary>
        public static HardwareManager Build(string model, params string[] options)
        {
            PathModelOptions.Instance.Build(ConfigPath, model, model, options, "");
            HardwareManager hwMgr = new HardwareManager();
            hwMgr.BuildHardware(ConfigPath, model, options, null, 0);
            XmlDocument hardware = new XmlDocument();
            hardware.Load(ConfigPath + "hardware." + model + ".xml");
            LogicalMeasHW[] items = new LhwoBuilder().ConstructHardwareObjects(hardware.DocumentElement, LogicalMeasHW.GetAssembly().GetTypes());
            StringBuilder errors = new StringBuilder();
            hwMgr.AddHardware(items, errors);
            Assert.Equal("", errors.ToString());
            return hwMgr;
        }

        /// <summary>Builds, binds, publishes the calibration data and initialises, as the start does.</summary>
        public static HardwareManager Start(string model, params string[] options)
        {
            return Start(Build(model, options));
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
    }
}
