/*
 * Wraps a GStreamer Caps object and reads typed audio or video properties out of its structures
 * once, at construction. Both property classes keep the Caps in the shared protected field. Only
 * when the caps are fixed do they pull fields through GetCapsField, which swallows conversion
 * failures and yields the type's default value. The video class derives aspect ratios from width,
 * height and the pixel aspect ratio.
 */
using System;
using System.Linq;
using Gst;
using Melmevo.DataTypes;
using Fraction = Melmevo.DataTypes.Fraction;

namespace Melmevo.WPF.Video
{
    public abstract class Props
    {
        protected Caps caps;

        internal Caps Caps
        {
            get { return caps; }
        }

        /// <summary>
        /// Scans each structure that holds fieldName and takes the first value that is a GLib
        /// Value, then converts its Val with Convert.ChangeType. A missing field gives null, which
        /// for int makes ChangeType throw InvalidCastException; that exception is caught, so the
        /// result is 0.
        /// </summary>
        protected static T GetCapsField<T>(Caps caps, string fieldName)
        {
            var capsField = (from v in (from s in caps.OfType<Structure>() where s.HasField(fieldName) select s.GetValue(fieldName)).OfType<Gst.GLib.Value>() select v.Val).FirstOrDefault();

            var result = default(T);
            
            try
            {
                result = (T)Convert.ChangeType(capsField, typeof(T));
            }
            catch (InvalidCastException)
            {
            }
            catch (NullReferenceException)
            {
            }
            catch (OverflowException)
            {
            }
            catch (FormatException)
            {
            }
            return result;
        }
    }

    public class AudioProps : Props
    {
        private readonly int rate = 0;
        private readonly int channels = 0;

        public AudioProps(Caps caps)
        {
            this.caps = caps;
            // Unfixed caps can still carry ranges or lists, so rate and channels stay 0 and only
            // Caps is kept.
            if (!caps.IsFixed)
                return;

            this.rate = GetCapsField<int>(caps, "rate");
            this.channels = GetCapsField<int>(caps, "channels");
        }

        public int Rate
        {
            get { return this.rate; }
        }

        public int Channels
        {
            get { return this.channels; }
        }
    }


    public class VideoProps : Props
    {
        private readonly int width;
        private readonly int height;
        private readonly Fraction aspectRatio;
        private readonly Fraction pixelAspectRatio;
        private readonly double displayWidth;
        private readonly double displayHeight;
        private readonly Fraction displayAspectRatio;
        private readonly Fraction framerate;

        public VideoProps(Caps caps)
        {
            this.caps = caps;
            // Same rule as for audio: unfixed caps leave every video field at its default.
            if (!caps.IsFixed)
                return;

            width = GetCapsField<int>(caps, "width");
            height = GetCapsField<int>(caps, "height");
            aspectRatio = new Fraction(width, height);
            pixelAspectRatio = GetCapsField<Gst.Fraction>(caps, "pixel-aspect-ratio").ToFraction();
            // A zero numerator is replaced with new Fraction(1) before the ratio is used in the
            // products below.
            pixelAspectRatio = pixelAspectRatio.Numerator != 0 ? pixelAspectRatio : new Melmevo.DataTypes.Fraction(1); 
            displayAspectRatio = pixelAspectRatio * aspectRatio;
            displayHeight = height;
            displayWidth = (double)displayAspectRatio * displayHeight;
            framerate = GetCapsField<Gst.Fraction>(caps, "framerate").ToFraction();
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        public Fraction AspectRatio
        {
            get
            {
                return aspectRatio;
            }
        }

        public Fraction PixelAspectRatio
        {
            get { return pixelAspectRatio; }
        }

        /// <summary>
        /// Computed on each read from width and pixelAspectRatio rather than taken from a stored
        /// field.
        /// </summary>
        public double DisplayWidth
        {
            get
            {
                return this.width * (double)pixelAspectRatio;
            }
        }

        public double DisplayHeight
        {
            get { return height; }
        }

        public Fraction DisplayAspectRatio
        {
            get
            {
                return this.pixelAspectRatio * aspectRatio;
            }
        }

        public Fraction Framerate
        {
            get { return framerate; }
        }
    }
}
