/*
 * Abstract matrix API over MatrixBase. Element-wise and scalar arithmetic work in place, while
 * Transpose and DotMultiply return new matrices. Subclasses such as IntMatrix implement the
 * arithmetic for their element type.
 */
using System;

namespace PelbeTro.Math
{
    public abstract class Matrix<T> : MatrixBase<T> where T : IEquatable<T> 
    {
        public abstract Matrix<T> Transpose();
        
        public abstract void Add(Matrix<T> other);
        public abstract void Substract(Matrix<T> other);
        public abstract void Multiply(Matrix<T> other);
        public abstract Matrix<T> DotMultiply(Matrix<T> other);
        public abstract void Divide(Matrix<T> other);

        public abstract void Add(T other);
        public abstract void Substract(T other);
        public abstract void Multiply(T other);
        public abstract void Divide(T other);

        public abstract T Sum();
        public abstract T Product();

        public Matrix(int width, int height) : base(width, height) { }
    }
}
