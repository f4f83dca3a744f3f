// The start: plays the measurement server's part in loading HADS, and no more.
//   dotnet run --project host -- <config folder> <model> [options...]
// It builds the hardware of the model from <config>/simulatedDevices.<model>.xml (or devices.<model>.xml
// when the registry setting SimulatedHardware is off) and <config>/hardware.<model>.xml, runs it through
// bind, the publishing of the calibration data, pre-init and init, prints every object and construction report, dumps the latches, and shuts
// the hardware down. The exit code is 0 only when no step threw.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using HADS;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Host <config folder> <model> [options...]");
            return 2;
        }
        string path = Path.GetFullPath(args[0]) + Path.DirectorySeparatorChar;
        string model = args[1];
        string[] options = new string[args.Length - 2];
        Array.Copy(args, 2, options, 0, options.Length);

        int exitCode = 0;
        HardwareManager hwMgr = null;
        try
        {
            PathModelOptions.Instance.Build(path, model, model, options, "");
            hwMgr = new HardwareManager();
            hwMgr.BuildHardware(path, model, options, null, 0);
            Console.WriteLine("latches: {0}", hwMgr.Latches.Count);

            XmlDocument hardware = new XmlDocument();
            hardware.Load(path + "hardware." + model + ".xml");
            LogicalMeasHW[] items = new LhwoBuilder().ConstructHardwareObjects(hardware.DocumentElement, LogicalMeasHW.GetAssembly().GetTypes());
            StringBuilder errors = new StringBuilder();
            hwMgr.AddHardware(items, errors);
            if (errors.Length > 0)
                Console.Write(errors.ToString());

            PathModelOptions.Instance.Bind(hwMgr);
            PathModelOptions.Instance.Init();
            hwMgr.BindHardware();
            // The alignment data is published once the objects have subscribed to it, so each
            // object holds its calibration values before it is initialised.
            foreach (string calFile in AlignDataFactory.Instance.GetCalFileNames())
                AlignDataFactory.Instance.GetCalFile(calFile).DoNotify();
            hwMgr.PreInitHardware();
            hwMgr.InitHardware();

            foreach (LogicalMeasHW lhwo in hwMgr.LogicalHardwareObjects)
                Console.WriteLine("object: {0} ({1})", lhwo.Name, lhwo.GetType().FullName);
            foreach (KeyValuePair<ReportEnumType, string> report in HadsErrorBuilder.Instance.ConstructionReports)
                Console.WriteLine("construction report: {0}: {1}", report.Key, report.Value);

            string latchFile = Path.Combine(Path.GetTempPath(), "hads-latches." + model + ".csv");
            hwMgr.PrintLatches(latchFile);
            Console.WriteLine("latch dump: {0}", latchFile);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("error: " + e.Message);
            exitCode = 1;
        }
        finally
        {
            if (hwMgr != null)
            {
                try
                {
                    hwMgr.ShutdownHardware();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("error: " + e.Message);
                    exitCode = 1;
                }
            }
        }
        Console.WriteLine(exitCode == 0 ? "done" : "failed");
        return exitCode;
    }
}
