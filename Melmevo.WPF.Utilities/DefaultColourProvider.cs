using System.Collections.Generic;
using System.Windows.Media;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Hands out the default colours for new items (sessions, lanes, regions, ...) in turn; a colour
    /// given back by an item that is removed is handed out again before the next one of the list.
    /// </summary>
    public class DefaultColourProvider
    {
        private static readonly Color[] DefaultColours =
        {
            Colors.Red, Colors.Blue, Colors.Green, Colors.Orange, Colors.Purple, Colors.DarkCyan,
            Colors.Magenta, Colors.Brown, Colors.Olive, Colors.Navy, Colors.DeepPink, Colors.Teal,
        };

        private readonly Queue<Color> givenBack = new Queue<Color>();
        private int counter;

        /// <summary>
        /// The next colour: the oldest one given back, else the next of the default list (which
        /// starts again from the first once all are used).
        /// </summary>
        public Color NextDefaultColor
        {
            get
            {
                if (givenBack.Count > 0)
                {
                    return givenBack.Dequeue();
                }

                return DefaultColours[counter++ % DefaultColours.Length];
            }
        }

        /// <summary>
        /// Gives a colour back when its item goes, so that it is used again.
        /// </summary>
        public Color ColorGivenBack
        {
            set
            {
                if (!givenBack.Contains(value))
                {
                    givenBack.Enqueue(value);
                }
            }
        }
    }
}
