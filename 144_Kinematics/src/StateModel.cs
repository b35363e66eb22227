/// <summary>
/// Holds a rigid transform: rotation R, offset t, their transpose Rᵀ and the inverse offset -Rᵀt,
/// which is kept in Velocity. The 4x4 homogeneous forms are [R t; 0 1] and [Rᵀ -Rᵀt; 0 1], and the
/// second undoes the first when R is orthonormal. The constructor has to compute Transpose before
/// the inverse offset, and both before the augmented matrices.
/// </summary>
internal class StateModel
{
    public double[,] Rotation { get; } = new double[3, 3];

    public double[,] Transpose { get; private set; } = new double[3, 3];

    public double[,] Offset { get; } = new double[3, 1];

    public double[,] Velocity { get; } = new double[3, 1];

    public double[,] AugmentedRotation { get; } = new double[4, 4];

    public double[,] AugmentedTranspose { get; } = new double[4, 4];

    public StateModel(double[,] rotation, double[,] offset)
    {
        Rotation = rotation;
        Offset = offset;
        CalculateTranspose();
        CalculateInverseOffset();
        AugmentedRotation = CreateAugmentedMatrix(Rotation, Offset);
        AugmentedTranspose = CreateAugmentedMatrix(Transpose, Velocity);
    }

    private double[,] CreateAugmentedMatrix(double[,] rotation, double[,] offset)
    {
        var result = new double[4, 4];
        for (var r = 0; r < 3; r++)
        {
            for (var c = 0; c < 3; c++)
            {
                result[r, c] = rotation[r, c];
            }
        }

        for (var r = 0; r < 3; r++)
        {
            result[r, 3] = offset[r, 0];
        }

        for (var c = 0; c < 4; c++)
        {
            if (c < 3)
            {
                result[3, c] = 0.0;
            }
            else
            {
                result[3, c] = 1.0;
            }
        }

        return result;
    }

    private void CalculateInverseOffset()
    {
        // Velocity accumulates onto its zero initializer, so this step runs once per instance.
        for (var r = 0; r < 3; r++)
        {
            for (var c = 0; c < 3; c++)
            {
                Velocity[r, 0] = Velocity[r, 0] + -Transpose[r, c] * Offset[c, 0];
            }
        }
    }

    private void CalculateTranspose()
    {
        Transpose = MatrixMath.Transpose(Rotation);
    }
}
