// Stand-in for the alignment-data library (outside framework, not part of HADS). Cal file <name> is
// read from AlignData/<name>.xml under the HADS path (PhysicsPath); its root names the kind:
//   <CalFile type="BasicCalFile"> <Value index="1">0.5</Value> ... </CalFile>
// Each file is loaded once and shared, so every reader and every ItemChanged subscriber sees the
// same table. A name with no file gives null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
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
        private readonly AlignDataSet m_SrcAlignDataSet = new AlignDataSet();
        private const string CalFileMapName = "CalFileMap";

        public static AlignDataFactory Instance
        {
            get { return m_Instance; }
        }

        public string getInstallAlignDataPath()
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

        /// <summary>One entry of a table of doubles, read live (see CalFileDoubleItem).</summary>
        public CalFileItem.CalFileDoubleItem CalFileDoubleItemFactory(string calFileName, int index, bool required)
        {
            return new CalFileItem.CalFileDoubleItem(calFileName, index, required);
        }

        public List<string> GetCalFileNames()
        {
            string dir = getInstallAlignDataPath();
            List<string> names = new List<string>();
            if (!Directory.Exists(dir))
                return names;
            foreach (string path in Directory.GetFiles(dir, "*.xml"))
                if (Path.GetFileNameWithoutExtension(path) != CalFileMapName)
                    names.Add(Path.GetFileNameWithoutExtension(path));
            names.Sort(StringComparer.Ordinal);
            return names;
        }

        /// <summary>Writes every cal file read so far back to its file.</summary>
        public void writeAllTablesToDisk()
        {
            List<BaseCalFile> files;
            lock (m_CalFiles)
                files = new List<BaseCalFile>(m_CalFiles.Values);
            foreach (BaseCalFile file in files)
                file.Update();
        }

        /// <summary>
        /// Cal file numbers (as the hardware objects' ReadCalFile/WriteCalFile take them) mapped to
        /// cal file names, read from AlignData/CalFileMap.xml:
        ///   &lt;CalFileMap&gt; &lt;File number="5010" name="MPA_RFIO8_TX_FreqIndex" /&gt; &lt;/CalFileMap&gt;
        /// Empty when there is no such file.
        /// </summary>
        public Hashtable CalFileMap
        {
            get
            {
                Hashtable map = new Hashtable();
                string path = Path.Combine(getInstallAlignDataPath(), CalFileMapName + ".xml");
                if (File.Exists(path))
                    foreach (XElement e in XDocument.Load(path).Root.Elements("File"))
                        map[(int)e.Attribute("number")] = (string)e.Attribute("name");
                return map;
            }
        }

        /// <summary>
        /// Version the alignment database was created with: entry 0 of the DatabaseVersion table,
        /// 0 when there is none.
        /// </summary>
        public int InitialVersionNumber
        {
            get
            {
                IntegerCalFile version = GetCalFile("DatabaseVersion") as IntegerCalFile;
                if (version == null || version.Indices.Count == 0)
                    return 0;
                return version[version.Indices[0]];
            }
        }

        /// <summary>The data set the source's cal tables are gathered in to be stored in its flash.</summary>
        public AlignDataSet SrcAlignDataSet
        {
            get { return m_SrcAlignDataSet; }
        }

        /// <summary>
        /// Adds one table per cal file to the data set, named after the file, with an Index and a
        /// Value column: the source's tables (names starting with "Src") when sourceTables is set,
        /// every other table when otherTables is set, and the DatabaseVersion and
        /// VersionInformation tables only when versionTables is set. A table the data set holds
        /// from an earlier fill is replaced.
        /// </summary>
        public void FillDataSet(AlignDataSet dataSet, bool sourceTables, bool otherTables, bool versionTables)
        {
            foreach (string name in GetCalFileNames())
            {
                bool version = name == "DatabaseVersion" || name == "VersionInformation";
                bool source = name.StartsWith("Src", StringComparison.Ordinal);
                if (version ? !versionTables : (source ? !sourceTables : !otherTables))
                    continue;
                BaseCalFile file = GetCalFile(name);
                DataTable table = file == null ? null : file.ToDataTable();
                if (table == null)
                    continue;
                if (dataSet.Tables.Contains(name))
                    dataSet.Tables.Remove(name);
                dataSet.Tables.Add(table);
            }
        }
    }
}
