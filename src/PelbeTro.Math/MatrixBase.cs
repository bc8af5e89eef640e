/*
 * Provides a generic two-dimensional grid stored as an [x, y] array, where the first dimension is
 * the width and the second the height. Row and Column copy out slices through the indexer, and
 * equality, hashing and text output walk the grid row by row. Equality is defined only against
 * Matrix<T> instances, and the size checks read the other matrix's backing array directly.
 */
using System;
using System.Text;

namespace PelbeTro.Math
{
    public abstract class MatrixBase<T> : IEquatable<Matrix<T>>
        where T : IEquatable<T>
    {
        /// <summary>
        /// Indexed [x, y]; every member reads width from dimension 0 and height from dimension 1.
        /// </summary>
        protected T[,] values;

        public MatrixBase(int width, int height)
        {
            // Rejects empty sizes so a matrix built this way has at least one cell, which ToString
            // relies on when it reads the last column.
            if (width < 1 || height < 1)
                throw new ArgumentOutOfRangeException("width and height must be greater or equal than 1.");


            values = new T[width, height];
        }

        public MatrixBase(T[,] values)
        {

            if (values == null)
                throw new ArgumentNullException();

            // Keeps the caller's array reference rather than a copy, so later writes through
            // either side are visible to the other; empty arrays are accepted here.
            this.values = values;
        }

        /// <summary>
        /// Gets the row at the specified row index.
        /// </summary>
        /// <param name="index">The row index.</param>
        public T[] Row(int index)
        {

            // index is a y coordinate; the row collects one element from every column, giving an
            // array of length Width.
            int width = this.Width;

            if (index < 0 || index >= Height)
                throw new ArgumentOutOfRangeException();

            T[] result = new T[width];

            for (int i = 0; i < width; ++i)
            {
                result[i] = this[i, index];
            }

            return result;
        }

        /// <summary>
        /// Gets the value column at the specified column index.
        /// </summary>
        /// <param name="index">The column index.</param>
        public T[] Column(int index)
        {

            // index is an x coordinate; the result holds one element per row, length Height.
            int height = Height;

            if (index < 0 || index >= Width)
                throw new ArgumentOutOfRangeException();

            T[] result = new T[height];

            for (int i = 0; i < height; ++i)
            {
                result[i] = this[index, i];
            }

            return result;
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        public int Width
        {
            get => values.GetLength(0);
        }

        /// <summary>
        /// Gets the height.
        /// </summary>
        public int Height
        {
            get => values.GetLength(1);

        }

        /// <summary>
        /// Gets/sets the element at the specified position.
        /// </summary>
        /// <param name="x">The x position.</param>
        /// <param name="y">The y position.</param>
        public T this[int x, int y]
        {
            get => values[x, y];
            set => values[x, y] = value;
        }

        /// <summary>
        /// Determines whether the sizes of the two matrices are equal.
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public bool SizeEquals(Matrix<T> matrix)
        {
            // Compares only dimensions, never contents; two 2x3 matrices match whatever they hold.
            if (values.GetLength(0) == matrix.values.GetLength(0) &&
                values.GetLength(1) == matrix.values.GetLength(1))
                return true;

            return false;
        }

        /// <summary>
        /// Determines whether the sizes of the two matrices are equal.
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public bool SizeEquals(T[,] matrix)
        {
            if (values.GetLength(0) == matrix.GetLength(0) &&
                values.GetLength(1) == matrix.GetLength(1))
                return true;

            return false;
        }

        public override int GetHashCode()
        {
            // Sums element hashes, so equal matrices get equal hashes, but the sum ignores
            // positions: swapping two elements leaves it unchanged.
            int hash = 0;

            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    hash += this[x, y].GetHashCode();
                }
            }

            return hash;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // Objects not of type Matrix<T> return false, whatever their cells hold.
            if (!(obj is Matrix<T>))
                return false;

            Matrix<T> matrix = obj as Matrix<T>;

            if (Width != matrix.Width || Height != matrix.Height)
                return false;

            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    if (!this[x, y].Equals(matrix[x, y]))
                        return false;
                }
            }

            return true;
        }

        public override string ToString()
        {
            // Writes each row in braces with comma-separated cells and no separator between rows,
            // e.g. a 2x2 grid with row 0 = 1,2 and row 1 = 3,4 gives {{1,2}{3,4}}.
            StringBuilder builder = new StringBuilder("{");

            for (int y = 0; y < Height; ++y)
            {
                builder.Append('{');
                for (int x = 0; x < Width - 1; ++x)
                {
                    builder.Append(this[x, y] + ",");
                }
                builder.Append(this[Width - 1, y]);
                builder.Append('}');
            }

            builder.Append('}');

            return builder.ToString();
        }

        /// <summary>
        /// Same check as Equals(object) for callers holding a Matrix&lt;T&gt;: sizes first, then
        /// cells by their own Equals, stopping at the first mismatch.
        /// </summary>
        public bool Equals(Matrix<T> other)
        {
            if (other == null)
                return false;

            if (Width != other.Width || Height != other.Height)
                return false;

            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    if (!this[x, y].Equals(other[x, y]))
                        return false;
                }
            }

            return true;
        }
    }
}
