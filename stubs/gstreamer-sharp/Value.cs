// Stand-in for the GStreamer .NET binding (gstreamer-sharp): a boxed field value.
namespace Gst.GLib
{
    public struct Value
    {
        public Value(object val)
        {
            Val = val;
        }

        public object Val { get; }
    }
}
