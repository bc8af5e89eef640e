/*
 * Implements the integer matrix operations declared by Matrix. Element storage comes from
 * MatrixBase and is indexed values[column, row], with the first index below Width and the second
 * below Height. Add, Substract, Multiply and Divide change this matrix in place, either element by
 * element against another matrix of the same size or against one scalar. Transpose and DotMultiply
 * return new matrices.
 */
using System;
namespace PelbeTro.Math
{
    public class IntMatrix : Matrix<int>
    {
        public IntMatrix(int width, int height) : base(width, height) { } //donne les parametres nécessaire à la création d'une  matrice, ces parametres seront transmis à la classe MatrixBase au moment de l'utilisation de ce constructeur. C'est une sorte de dérivation

        //les surchages de MatrixBase. Les matrices demandés en entré sont également des matrice d'entier ainsi que le résultat
        public override Matrix<int> Transpose()
        {
            Matrix<int> result = new IntMatrix(Height, Width); //création d'une nouvelle matrice entière
            for (int i = 0; i < Height; i++)
            {
                for (int j = 0; j < Width; j++)
                {
                    // Writes element (row i, column j) of the source into column i, row j of the
                    // new matrix, whose width is the source height.
                    result[i, j] = values[j, i]; //trasposition
                }
            }
            return result;
        }
        /// <summary>
        /// The element-wise methods require equal width and height and throw ArgumentException
        /// otherwise, before changing any element.
        /// </summary>
        public override void Add(Matrix<int> other)
        {
            if (other.Width != Width || other.Height != Height)
            {
                throw new ArgumentException("Can not add matrix whith differentSizes");
            }
            for (int i = 0; i < Height; i++)
            {
                for (int j = 0; j < Width; j++)
                {
                    values[j, i] += other[j, i];
                }
            }
        }
        public override void Substract(Matrix<int> other)
        {
            if (other.Width != Width || other.Height != Height)
            {
                throw new ArgumentException("Can not add matrix whith differentSizes");
            }
            for (int i = 0; i < Height; i++)
            {
                for (int j = 0; j < Width; j++)
                {
                    values[j, i] -= other[j, i];
                }
            }
        }
        /// <summary>
        /// Element-by-element product, not the matrix product; DotMultiply gives the matrix
        /// product.
        /// </summary>
        public override void Multiply(Matrix<int> other)
        {
            if (other.Width != Width || other.Height != Height)
            {
                throw new ArgumentException("Can not add matrix whith differentSizes");
            }
            for (int i = 0; i < Height; i++)
            {
                for (int j = 0; j < Width; j++)
                {
                    values[j, i] *= other[j, i];
                }
            }
        }
        /// <summary>
        /// The result has other's width and this matrix's height, and other's height must equal
        /// this width. For example, a 3-wide, 2-high matrix times a 4-wide, 3-high matrix gives a
        /// 4-wide, 2-high matrix.
        /// </summary>
        public override Matrix<int> DotMultiply(Matrix<int> other)
        {
            Matrix<int> result = new IntMatrix(other.Width, Height);
            if (other.Height != Width)
            {
                throw new ArgumentException("");
            }

            int prod;
            for (int j = 0; j < result.Height; j++)
            {
                for (int i = 0; i < result.Width; i++)
                {
                    prod = 0;
                    for (int n = 0; n < Width; n++)
                    {
                        // Row j of this matrix dotted with column i of other.
                        prod += values[n, j] * other[i, n];
                    }

                    result[i, j] = prod;
                }
            }
            return result;
        }
        /// <summary>
        /// Integer division truncates toward zero, and a zero element in other throws
        /// DivideByZeroException.
        /// </summary>
        public override void Divide(Matrix<int> other)
        {
            if (other.Width != Width || other.Height != Height)
            {
                throw new ArgumentException("Can not add matrix whith differentSizes");
            }
            for (int i = 0; i < Height; i++)
            {
                for (int j = 0; j < Width; j++)
                {
                    values[j, i] /= other[j, i];
                }
            }
        }

        public override void Add(int other)
        {
            for (int i = 0; i < Height; i++)
            {
                for (int j = 0; j < Width; j++)
                {
                    values[j, i] += other;
                }
            }
        }
        public override void Substract(int other)
        {
            for (int i = 0; i < Height; i++)
            {
                for (int j = 0; j < Width; j++)
                {
                    values[j, i] -= other;
                }
            }
        }
        public override void Multiply(int other)
        {
            for (int i = 0; i < Height; i++)
            {
                for (int j = 0; j < Width; j++)
                {
                    values[j, i] *= other;
                }
            }
        }
        /// <summary>
        /// Dividing by a scalar 0 throws DivideByZeroException on the first element, leaving the
        /// matrix unchanged.
        /// </summary>
        public override void Divide(int other)
        {
            for (int i = 0; i < Height; i++)
            {
                for (int j = 0; j < Width; j++)
                {
                    values[j, i] /= other;
                }
            }
        }

        public override int Sum()
        {
            int sum = 0;
            for (int i = 0; i < Height; i++)
            {
                for (int j = 0; j < Width; j++)
                {
                    sum += values[j, i];
                }
            }
            return sum;
        }
        /// <summary>
        /// Starts at 1, so a matrix with no elements gives 1; Sum gives 0 in that case.
        /// </summary>
        public override int Product()
        {
            int prod = 1;
            for (int i = 0; i < Height; i++)
            {
                for (int j = 0; j < Width; j++)
                {
                    prod *= values[j, i];
                }
            }
            return prod;
        }
    }
}
