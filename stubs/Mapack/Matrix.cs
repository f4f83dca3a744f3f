// Stand-in for the Mapack matrix (outside HADS): a dense real matrix whose Solve gives the exact
// solution of a square system and the least-squares solution of an over-determined one (QR).
using MathNet.Numerics.LinearAlgebra;

namespace Mapack
{
    public class Matrix
    {
        private readonly Matrix<double> m_Data;

        public Matrix(int rows, int columns)
        {
            m_Data = Matrix<double>.Build.Dense(rows, columns);
        }

        private Matrix(Matrix<double> data)
        {
            m_Data = data;
        }

        public int Rows
        {
            get { return m_Data.RowCount; }
        }

        public int Columns
        {
            get { return m_Data.ColumnCount; }
        }

        public double this[int row, int column]
        {
            get { return m_Data[row, column]; }
            set { m_Data[row, column] = value; }
        }

        /// <summary>X with this * X = rightHandSide (least squares when there are more rows than columns).</summary>
        public Matrix Solve(Matrix rightHandSide)
        {
            if (Rows == Columns)
                return new Matrix(m_Data.LU().Solve(rightHandSide.m_Data));
            return new Matrix(m_Data.QR().Solve(rightHandSide.m_Data));
        }
    }
}
