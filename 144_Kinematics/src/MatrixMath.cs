/*
 * Stateless helpers for dense double[,] matrices, with vectors held as single-column matrices.
 * They transpose and multiply to apply rotations, invert 2x2 systems, scale vectors to unit
 * length, and measure angles and cross products on 2D and 3D vectors. Where shapes are checked, a
 * bad shape prints a message and yields false or the input unchanged, except in Multiply, which
 * throws.
 */
using System;

internal static class MatrixMath
{
    public static double[,] Normalize(double[,] matrix)
    {
        int rowLength = matrix.GetLength(0);
        int columnLenght = matrix.GetLength(1);

        // Only a row or column vector is normalized. Any other shape comes back as the same array,
        // unscaled.
        if (rowLength != 1)
        {
            if (columnLenght != 1)
            {
                Console.WriteLine("Matrix is not 3");
                return matrix;
            }
        }

        double[,] results = new double[rowLength, columnLenght];
        // For the 3x1 vector (3, 0, 4) the squared sum is 25, the length 5 and the result (0.6, 0,
        // 0.8). An all-zero vector gives NaN entries.
        double matrixSum = 0;

        for (int r = 0; r < rowLength; r++)
        {
            for (int c = 0; c < columnLenght; c++)
            {
                matrixSum += matrix[r, c] * matrix[r, c];
            }
        }

        for (int r = 0; r < rowLength; r++)
        {
            for (int c = 0; c < columnLenght; c++)
            {
                results[r, c] = matrix[r, c] / Math.Sqrt(matrixSum);
            }
        }

        return results;
    }

    public static double[,] Transpose(double[,] matrix)
    {
        int row = matrix.GetLength(0);
        int column = matrix.GetLength(1);

        // The dimensions swap, so a 2x3 input gives a 3x2 result, and the input is left unchanged.
        double[,] results = new double[column, row];

        for (int r = 0; r < row; r++)
        {
            for (int c = 0; c < column; c++)
            {
                results[c, r] = matrix[r, c];
            }
        }

        return results;
    }

    public static bool Invert2x2(double[,] matrix,
        ref double[,] outputMatrix)
    {
        // On either failure, outputMatrix is left exactly as the caller passed it.
        if (matrix.GetLength(0) != 2 || matrix.GetLength(1) != 2)
        {
            Console.WriteLine("Matrix is not 2x2");
            return false;
        }
        else
        {
            double a = matrix[0, 0];
            double b = matrix[0, 1];
            double c = matrix[1, 0];
            double d = matrix[1, 1];
            double det = a * d - b * c;

            if (det == 0)
            {
                Console.WriteLine("Matrix is singular and cannot be inverted");
                return false;
            }
            else
            {
                // This is the closed form (1/det)[d -b; -c a]. For example, [2 1; 1 1] has det 1
                // and inverse [1 -1; -1 2].
                outputMatrix = new double[,]
                {
                        { d/det, -b/det },
                        { -c/det, a/det }
                };

                return true;
            }
        }
    }

    public static double SignedAngle(double[,] startMatrix, double[,] endMatrix, bool abs)
    {
        // Only rows 0 and 1 of column 0 are read, so both inputs act as 2D vectors.
        var p1p1Scalar = Math.Sqrt(startMatrix[0, 0] * startMatrix[0, 0] + startMatrix[1, 0] * startMatrix[1, 0]);
        var p2p2Scalar = Math.Sqrt(endMatrix[0, 0] * endMatrix[0, 0] + endMatrix[1, 0] * endMatrix[1, 0]);
        var p1p2Scalar = startMatrix[0, 0] * endMatrix[0, 0] + startMatrix[1, 0] * endMatrix[1, 0];
        // Clamping keeps Math.Acos inside its domain when rounding pushes the ratio slightly past
        // ±1.
        var cosTheta = Math.Max(-1.0, Math.Min(1.0, p1p2Scalar / p1p1Scalar / p2p2Scalar));

        // The sign of the 2D cross product gives the turn direction from start to end.
        var sinTheta = (startMatrix[0, 0] * endMatrix[1, 0] - startMatrix[1, 0] * endMatrix[0, 0]) / p1p1Scalar / p2p2Scalar;
        var result = Math.Acos(cosTheta);

        if (sinTheta < 0)
        {
            result = -result;
        }

        // With abs the result lies in [0, π]; without it, a negative angle becomes 2π minus its
        // size, in [0, 2π). Start (1, 0) and end (0, -1) give -π/2, returned as π/2 with abs and
        // 3π/2 without.
        if (abs && result < 0)
        {
            result = Math.Abs(result);
        }
        else if (!abs && result < 0)
        {
            result = (2 * Math.PI) - Math.Abs(result);
        }

        return result;
    }

    public static double[,] Multiply(
        double[,] matrix1,
        double[,] matrix2)
    {
        int aRow = matrix1.GetLength(0);
        int aColumn = matrix1.GetLength(1);
        int bRow = matrix2.GetLength(0);
        int bColumn = matrix2.GetLength(1);

        if (aColumn != bRow)
        {
            throw new InvalidOperationException("Matrix cannot be multiplied.");
        }

        // New arrays start at zero, so the inner loop can accumulate with +=. A 4x4 times a 4x1
        // gives a 4x1.
        var result = new double[aRow, bColumn];

        for (int r = 0; r < aRow; r++)
        {
            for (int c = 0; c < bColumn; c++)
            {
                for (int i = 0; i < aColumn; i++)
                {
                    result[r, c] += matrix1[r, i] * matrix2[i, c];
                }
            }
        }

        return result;
    }

    public static bool ComputeCross(double[,] matrix1, double[,] matrix2,
        ref double[,] outputMatrix)
    {
        // Only column 0 is read, and outputMatrix is filled in place, so it must already have at
        // least three rows. A 1x3 row vector fails the row-count check.
        if (matrix1.GetLength(1) != matrix2.GetLength(1) || matrix1.GetLength(0) < 3 || matrix2.GetLength(0) < 3)
        {
            Console.WriteLine("You cannot cross-multiply 2 row vectors.");
            return false;
        }
        else
        {
            outputMatrix[0, 0] = matrix1[1, 0] * matrix2[2, 0] - matrix1[2, 0] * matrix2[1, 0];
            outputMatrix[1, 0] = -(matrix1[0, 0] * matrix2[2, 0] - matrix1[2, 0] * matrix2[0, 0]);
            outputMatrix[2, 0] = matrix1[0, 0] * matrix2[1, 0] - matrix1[1, 0] * matrix2[0, 0];

            return true;
        }
    }
}
