/*
 * Wraps a single PositionTraceStyle value and exposes it for display: a localised caption from the
 * resources, plus one boolean flag per known style. The style is set only through the constructor
 * and cannot change afterwards.
 */
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    public class PositionTraceStyleItem
    {
        private PositionTraceStyle style;

        public PositionTraceStyleItem(PositionTraceStyle style)
        {
            this.style = style;
        }
        
        public PositionTraceStyle Style
        {
            get
            {
                return style;
            }
        }

        /// <summary>
        /// Items Caption
        /// </summary>
        public string Caption
        {
            get
            {
                switch (style)
                {
                    case PositionTraceStyle.Solid:
                        return Properties.Resources.Solid;
                    case PositionTraceStyle.Dashed:
                        return Properties.Resources.Dashed;
                    case PositionTraceStyle.Dotted:
                        return Properties.Resources.Dotted;
                    default:
                        // A style outside Solid, Dashed and Dotted gets an empty caption instead
                        // of an exception.
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// For the three known styles exactly one of IsSolid, IsDashed and IsDotted is true; for
        /// any other value all three are false.
        /// </summary>
        public bool IsSolid
        {
            get
            {
                return style == PositionTraceStyle.Solid;
            }
        }

        public bool IsDashed
        {
            get
            {
                return style == PositionTraceStyle.Dashed;
            }
        }

        public bool IsDotted
        {
            get
            {
                return style == PositionTraceStyle.Dotted;
            }
        }
    }
}
