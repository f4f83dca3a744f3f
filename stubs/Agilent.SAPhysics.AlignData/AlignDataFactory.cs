// Stand-in for the alignment-data library (outside framework, not part of HADS). Cal file <name> is
// read from AlignData/<name>.xml under the HADS path (PhysicsPath); its root names the kind:
//   <CalFile type="BasicCalFile"> <Value index="1">0.5</Value> ... </CalFile>
// Each file is loaded once and shared, so every reader and every ItemChanged subscriber sees the
// same table. A name with no file gives null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace Agilent.SAPhysics.AlignData
{
    public class AlignDataFactory
    {
        private static readonly AlignDataFactory m_Instance = new AlignDataFactory();
        private readonly Dictionary<string, BaseCalFile> m_CalFiles = new Dictionary<string, BaseCalFile>();
        private string m_LoadedFrom;

        public static AlignDataFactory Instance
        {
            get { return m_Instance; }
        }

        public static string getInstallAlignDataPath()
        {
            return Path.Combine(PhysicsPath.Instance.Path ?? "", "AlignData") + Path.DirectorySeparatorChar;
        }

        public BaseCalFile GetCalFile(string name)
        {
            lock (m_CalFiles)
            {
                string dir = getInstallAlignDataPath();
                if (m_LoadedFrom != dir)
                {
                    // Another HADS path means another set of files.
                    m_CalFiles.Clear();
                    m_LoadedFrom = dir;
                }
                BaseCalFile file;
                if (!m_CalFiles.TryGetValue(name, out file))
                {
                    string path = Path.Combine(dir, name + ".xml");
                    if (!File.Exists(path))
                        return null;
                    XElement root = XDocument.Load(path).Root;
                    Type type = typeof(BaseCalFile).Assembly.GetType(typeof(BaseCalFile).Namespace + "." + (string)root.Attribute("type"));
                    if (type == null || !typeof(BaseCalFile).IsAssignableFrom(type))
                        throw new Exception("AlignDataFactory.GetCalFile() - Unknown cal file type in " + path);
                    file = (BaseCalFile)Activator.CreateInstance(type);
                    file.Open(name, path, root);
                    m_CalFiles.Add(name, file);
                }
                return file;
            }
        }

        public string[] GetCalFileNames()
        {
            string dir = getInstallAlignDataPath();
            if (!Directory.Exists(dir))
                return new string[0];
            List<string> names = new List<string>();
            foreach (string path in Directory.GetFiles(dir, "*.xml"))
                names.Add(Path.GetFileNameWithoutExtension(path));
            names.Sort(StringComparer.Ordinal);
            return names.ToArray();
        }
    }
}
