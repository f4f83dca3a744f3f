// Stand-in for the alignment-data library's fixed-size array of a cal file (outside framework, not
// part of HADS): holds the first 'size' values of the file (an index the file lacks reads 0) and
// follows the file's ItemChanged notices.
using System;

namespace Agilent.SAPhysics.AlignData.CalFiles
{
    public class CalFileArray : CalFileBasicArray
    {
        protected readonly double[] m_Values;

        public CalFileArray(BasicCalFile calFile, int size)
            : base(calFile)
        {
            if (calFile == null)
                throw new ArgumentNullException("calFile");
            m_Values = new double[size];
            foreach (int index in calFile.Indices)
                if (index >= 0 && index < size)
                    m_Values[index] = calFile.GetValue(index);
            calFile.ItemChanged += OnItemChanged;
            Reload();
        }

        public override double GetValue(int index)
        {
            lock (m_Values)
                return m_Values[index];
        }

        public override void DisconnectCalFile()
        {
            if (m_CalFile != null)
                m_CalFile.ItemChanged -= OnItemChanged;
            base.DisconnectCalFile();
        }

        /// <summary>Called after the values changed.</summary>
        protected virtual void Reload()
        {
        }

        private void OnItemChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index < 0 || e.Index >= m_Values.Length)
                return;
            lock (m_Values)
                m_Values[e.Index] = e.Value;
            Reload();
        }
    }
}
