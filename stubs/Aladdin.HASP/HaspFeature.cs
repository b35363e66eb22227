// Stand-in for the HASP dongle API (Aladdin.HASP): a licensed feature held on a dongle.
namespace Aladdin.HASP
{
    public struct HaspFeature
    {
        private HaspFeature(int feature)
        {
            Feature = feature;
        }

        public int Feature { get; }

        public static HaspFeature FromFeature(int feature) => new HaspFeature(feature);
    }
}
