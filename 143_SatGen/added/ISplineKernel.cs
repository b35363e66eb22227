/// <summary>
/// The arithmetic of a signal generator: evaluating a cubic segment and turning a carrier phase into I and
/// Q. The kernels are structs, so a generator calls them through default(TKernel). (The members are
/// instance members: net48 has no static members in interfaces.)
/// </summary>
internal interface ISplineKernel<TSelf> where TSelf : struct, ISplineKernel<TSelf>
{
    double InterpolateSnapshot(in CubicSegment cubic, in double u);

    void CarrierOscillator(ref double i, ref double q, in double phase, in double amplitude);

    void CarrierOscillatorF(ref double i, ref double q, in double phase, in double amplitude);

    void CarrierOscillatorS(ref double i, ref double q, in double phase, in double amplitude, in double sin);
}
