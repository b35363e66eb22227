using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// A game controller that steers the joystick trajectory: its axes and sliders, each from -1 to 1, read
    /// afresh by UpdateStatus. The input library that finds and reads the controllers is not in the tree; here
    /// no controller is found, so the trajectory reports "Joystick not available" as it does on a machine with
    /// none.
    /// </summary>
    public sealed class Joystick : IDisposable
    {
        private Joystick(Guid instance)
        {
            Instance = instance;
        }

        /// <summary>The controller's instance identifier.</summary>
        public Guid Instance { get; }

        public double X { get; private set; }

        public double Y { get; private set; }

        public double Z { get; private set; }

        public double Slider1 { get; private set; }

        public double Slider2 { get; private set; }

        /// <summary>The instance identifiers of the controllers attached (none here).</summary>
        public static IEnumerable<Guid> FindJoysticks() => Enumerable.Empty<Guid>();

        /// <summary>Opens the controller of the given instance; null when there is none.</summary>
        public static Joystick? AcquireJoystick(Guid instance) => instance == Guid.Empty ? null : new Joystick(instance);

        /// <summary>Reads the axes and sliders again.</summary>
        public void UpdateStatus()
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>How the joystick steers: the stick gives the direction of travel (absolute) or turns the heading (relative).</summary>
    public enum JoystickNavigationMode
    {
        AbsoluteMode,
        RelativeMode,
    }

    /// <summary>Which control of the joystick sets the speed.</summary>
    public enum JoystickSlider
    {
        Slider1,
        Slider2,
        ZAxis,
    }
}
