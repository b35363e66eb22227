using System.Windows;
using System.Windows.Input;
using GMap.NET;
using GMap.NET.WindowsPresentation;

namespace Melmevo.MapsLibrary.Win.AttachedProperties
{
    /// <summary>
    /// Attached properties class for GMap.NET Framework controls ex: GMapControl object
    /// </summary>
    public class GMapControlAttachedProperties
    {
        #region Dependency properties

        /// <summary>
        /// Allow area selection with non drag mouse button
        /// </summary>
        public static readonly DependencyProperty AllowAreaSelectionWithNonDragMouseButtonProperty = DependencyProperty.RegisterAttached("AllowAreaSelectionWithNonDragMouseButton", typeof(bool), typeof(GMapControlAttachedProperties), new PropertyMetadata(false, OnAllowAreaSelectionWithNonDragMouseButtonChanged));
        
        /// <summary>
        /// Gets allow area selection with non drag mouse button value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>Returns true if allow area selection with non drag mouse button enabled</returns>
        public static bool GetAllowAreaSelectionWithNonDragMouseButton(DependencyObject obj)
        {
            // This reads the attached value, not the control's. Until the property is set to
            // something other than its default, the two can disagree, because the default is never
            // pushed to the control.
            return (bool)obj.GetValue(GMapControlAttachedProperties.AllowAreaSelectionWithNonDragMouseButtonProperty);
        }

        /// <summary>
        /// Sets allow area selection with non drag mouse button value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">True if allow region selection with non drag mouse button</param>
        public static void SetAllowAreaSelectionWithNonDragMouseButton(DependencyObject obj, bool value)
        {
            // SetValue on the object raises the change callback only when the value differs from
            // the current effective value.
            obj.SetValue(GMapControlAttachedProperties.AllowAreaSelectionWithNonDragMouseButtonProperty, value);
        }

        /// <summary>
        /// On allow area selection with non drag mouse button value changed
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="e">Event arguments</param>
        private static void OnAllowAreaSelectionWithNonDragMouseButtonChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // WPF calls this only when the effective value changes. A property left unset, or set
            // to its registered default (false here), never reaches the control, and the control
            // keeps its own setting. On any object that is not a GMapControl, the value is stored
            // but goes no further.
            if (obj is GMapControl gMapControl)
            {
                // The property is registered as bool, and WPF rejects values of other types, so
                // this test only unboxes the new value.
                if (e.NewValue is bool value)
                {
                    gMapControl.AllowAreaSelectionWithNonDragMouseButton = value;
                }
            }
        }

        /// <summary>
        /// Area selection modifier keys
        /// </summary>
        public static readonly DependencyProperty AreaSelectionModifierKeysProperty = DependencyProperty.RegisterAttached("AreaSelectionModifierKeys", typeof(ModifierKeys[]), typeof(GMapControlAttachedProperties), new PropertyMetadata(new ModifierKeys[] { ModifierKeys.Alt }, OnAreaSelectionModifierKeysChanged));

        /// <summary>
        /// Gets area selection modifier key value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>Returns area selection modifier key values</returns>
        public static ModifierKeys[] GetAreaSelectionModifierKeys(DependencyObject obj)
        {
            // The registered default, an array holding only Alt, is one instance shared by every
            // object that has not set its own value. Editing the elements of the returned array
            // changes the default for all of them.
            return (ModifierKeys[])obj.GetValue(GMapControlAttachedProperties.AreaSelectionModifierKeysProperty);
        }

        /// <summary>
        /// Sets area selection modifier key value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">Area selection modifier key values</param>
        public static void SetAreaSelectionModifierKeys(DependencyObject obj, ModifierKeys[] value)
        {
            // WPF compares the old and new values with Equals, which for arrays means comparing
            // references. If the same array is passed again after its elements were edited, no
            // change is raised and the control is not updated, so pass a new array.
            obj.SetValue(GMapControlAttachedProperties.AreaSelectionModifierKeysProperty, value);
        }

        /// <summary>
        /// On area selection modifier key value changed
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="e">Event arguments</param>
        private static void OnAreaSelectionModifierKeysChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is GMapControl gMapControl)
            {
                // A null array fails this test. Clearing the property therefore leaves the control
                // with the keys it already had instead of clearing them.
                if (e.NewValue is ModifierKeys[] value)
                {
                    gMapControl.AreaSelectionModifierKeys = value;
                }
            }
        }

        /// <summary>
        /// Area zoom modifier key property
        /// </summary>
        public static readonly DependencyProperty AreaZoomModifierKeysProperty = DependencyProperty.RegisterAttached("AreaZoomModifierKeys", typeof(ModifierKeys[]), typeof(GMapControlAttachedProperties), new PropertyMetadata(new ModifierKeys[] { ModifierKeys.Alt }, OnAreaZoomModifierKeysChanged));

        /// <summary>
        /// Gets area zoom selection modifier key value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>Returns area zoom modifier key values</returns>
        public static ModifierKeys[] GetAreaZoomModifierKeys(DependencyObject obj)
        {
            // The default is a separate shared array, also holding only Alt. Unless markup sets
            // one of the two properties, area selection and area zoom default to the same modifier
            // key.
            return (ModifierKeys[])obj.GetValue(GMapControlAttachedProperties.AreaZoomModifierKeysProperty);
        }

        /// <summary>
        /// Sets area zoom modifier key value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">Area zoom modifier key values</param>
        public static void SetAreaZoomModifierKeys(DependencyObject obj, ModifierKeys[] value)
        {
            obj.SetValue(GMapControlAttachedProperties.AreaZoomModifierKeysProperty, value);
        }

        /// <summary>
        /// On area zoom selection modifier key value changed
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="e">Event arguments</param>
        private static void OnAreaZoomModifierKeysChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is GMapControl gMapControl)
            {
                // A null array fails this test, so the control keeps its previous area zoom keys.
                if (e.NewValue is ModifierKeys[] value)
                {
                    gMapControl.AreaZoomModifierKeys = value;
                }
            }
        }

        /// <summary>
        /// Can drag map dependency property
        /// </summary>
        public static readonly DependencyProperty CanDragMapProperty = DependencyProperty.RegisterAttached("CanDragMap", typeof(bool), typeof(GMapControlAttachedProperties), new PropertyMetadata(false, OnCanDragMapChanged));

        /// <summary>
        /// Gets can drag map value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>Returns true if enabled</returns>
        public static bool GetCanDragMap(DependencyObject obj)
        {
            return (bool)obj.GetValue(GMapControlAttachedProperties.CanDragMapProperty);
        }

        /// <summary>
        /// Sets can drag map value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">True if allow drag map</param>
        public static void SetCanDragMap(DependencyObject obj, bool value)
        {
            // Setting a value equal to the current one raises no change, so the control is not
            // told again.
            obj.SetValue(GMapControlAttachedProperties.CanDragMapProperty, value);
        }

        /// <summary>
        /// On can drag map value changed
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="e">Event arguments</param>
        private static void OnCanDragMapChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is GMapControl gMapControl)
            {
                // The property is registered as bool, so this test only unboxes the value.
                if (e.NewValue is bool value)
                {
                    // The default is false, so CanDragMap="False" in markup never reaches the
                    // control. If the control allows dragging on its own, it keeps allowing it.
                    gMapControl.CanDragMap = value;
                }
            }
        }

        /// <summary>
        /// Automatically area selection dependency property
        /// </summary>
        public static readonly DependencyProperty EnableAutomaticAreaSelectionProperty = DependencyProperty.RegisterAttached("EnableAutomaticAreaSelection", typeof(bool), typeof(GMapControlAttachedProperties), new PropertyMetadata(true, OnEnableAutomaticAreaSelectionChanged));

        /// <summary>
        /// Gets automatically area selection value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>True if enabled</returns>
        public static bool GetEnableAutomaticAreaSelection(DependencyObject obj)
        {
            return (bool)obj.GetValue(GMapControlAttachedProperties.EnableAutomaticAreaSelectionProperty);
        }

        /// <summary>
        /// Sets automatically area selection value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">True if allow automatically area selection</param>
        public static void SetEnableAutomaticAreaSelection(DependencyObject obj, bool value)
        {
            obj.SetValue(GMapControlAttachedProperties.EnableAutomaticAreaSelectionProperty, value);
        }

        /// <summary>
        /// On automatically area selection value changed
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="e">Event arguments</param>
        private static void OnEnableAutomaticAreaSelectionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // The default is true, so setting true in markup is not forwarded, and only setting
            // false changes the control.
            if (obj is GMapControl gMapControl)
            {
                if (e.NewValue is bool value)
                {
                    gMapControl.EnableAutomaticAreaSelection = value;
                }
            }
        }

        /// <summary>
        /// Automatically area zoom dependency property
        /// </summary>
        public static readonly DependencyProperty EnableAutomaticAreaZoomProperty = DependencyProperty.RegisterAttached("EnableAutomaticAreaZoom", typeof(bool), typeof(GMapControlAttachedProperties), new PropertyMetadata(true, OnEnableAutomaticAreaZoomChanged));

        /// <summary>
        /// Gets automatically area zoom selection value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>True if enabled</returns>
        public static bool GetEnableAutomaticAreaZoom(DependencyObject obj)
        {
            return (bool)obj.GetValue(GMapControlAttachedProperties.EnableAutomaticAreaZoomProperty);
        }

        /// <summary>
        /// Sets automatically area zoom selection value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">True if allow automatically area zoomed</param>
        public static void SetEnableAutomaticAreaZoom(DependencyObject obj, bool value)
        {
            obj.SetValue(GMapControlAttachedProperties.EnableAutomaticAreaZoomProperty, value);
        }

        /// <summary>
        /// On automatically area zoom value changed
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="e">Event arguments</param>
        private static void OnEnableAutomaticAreaZoomChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // The default is true, so setting true in markup is not forwarded, and only setting
            // false changes the control.
            if (obj is GMapControl gMapControl)
            {
                if (e.NewValue is bool value)
                {
                    gMapControl.EnableAutomaticAreaZoom = value;
                }
            }
        }

        /// <summary>
        /// Drag button dependency property
        /// </summary>
        public static readonly DependencyProperty DragButtonProperty = DependencyProperty.RegisterAttached("DragButton", typeof(MouseButton[]), typeof(GMapControlAttachedProperties), new PropertyMetadata(new MouseButton[] { MouseButton.XButton1 }, OnDragButtonChanged));

        /// <summary>
        /// Gets drag button value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>Drag button value</returns>
        public static MouseButton[] GetDragButton(DependencyObject obj)
        {
            // The default is one shared array holding only XButton1. Edit a new array rather than
            // the returned one, for the reasons given for AreaSelectionModifierKeys.
            return (MouseButton[])obj.GetValue(GMapControlAttachedProperties.DragButtonProperty);
        }

        /// <summary>
        /// Sets drag button value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">Drag button value</param>
        public static void SetDragButton(DependencyObject obj, MouseButton[] value)
        {
            obj.SetValue(GMapControlAttachedProperties.DragButtonProperty, value);
        }

        /// <summary>
        /// On drag button value changed
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="e">Event arguments</param>
        private static void OnDragButtonChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is GMapControl gMapControl)
            {
                // A null array fails this test, so the control keeps its previous drag buttons.
                if (e.NewValue is MouseButton[] value)
                {
                    gMapControl.DragButton = value;
                }
            }
        }

        /// <summary>
        /// Max zoom dependency property
        /// </summary>
        public static readonly DependencyProperty MaxZoomProperty = DependencyProperty.RegisterAttached("MaxZoom", typeof(int), typeof(GMapControlAttachedProperties), new PropertyMetadata(int.MaxValue, OnMaxZoomChanged));

        /// <summary>
        /// Gets max zoom value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>Gets max zoom value</returns>
        public static int GetMaxZoom(DependencyObject obj)
        {
            return (int)obj.GetValue(GMapControlAttachedProperties.MaxZoomProperty);
        }

        /// <summary>
        /// Sets max zoom value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">Max zoom value</param>
        public static void SetMaxZoom(DependencyObject obj, int value)
        {
            obj.SetValue(GMapControlAttachedProperties.MaxZoomProperty, value);
        }

        /// <summary>
        /// On Max zoom value changed
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="e">Event arguments</param>
        private static void OnMaxZoomChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is GMapControl gMapControl)
            {
                // The property is registered as int, and WPF rejects other types, so this test
                // only unboxes the value.
                if (e.NewValue is int value)
                {
                    // MinZoom and MaxZoom are checked neither against each other nor against any
                    // range here. For example, MinZoom 5 with MaxZoom 3 reaches the control as
                    // given. The default, int.MaxValue, is never forwarded, so setting MaxZoom to
                    // int.MaxValue leaves the control's maximum unchanged.
                    gMapControl.MaxZoom = value;
                }
            }
        }

        /// <summary>
        /// Min zoom dependency property
        /// </summary>
        public static readonly DependencyProperty MinZoomProperty = DependencyProperty.RegisterAttached("MinZoom", typeof(int), typeof(GMapControlAttachedProperties), new PropertyMetadata(0, OnMinZoomChanged));

        /// <summary>
        /// Gets min zoom value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>Gets min zoom value</returns>
        public static int GetMinZoom(DependencyObject obj)
        {
            return (int)obj.GetValue(GMapControlAttachedProperties.MinZoomProperty);
        }

        /// <summary>
        /// Sets min zoom value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">Min zoom value</param>
        public static void SetMinZoom(DependencyObject obj, int value)
        {
            obj.SetValue(GMapControlAttachedProperties.MinZoomProperty, value);
        }

        /// <summary>
        /// On Min zoom value changed
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="e">Event arguments</param>
        private static void OnMinZoomChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is GMapControl gMapControl)
            {
                if (e.NewValue is int value)
                {
                    // The default is 0, so setting MinZoom to 0 in markup does nothing here, and
                    // the control keeps its own minimum.
                    gMapControl.MinZoom = value;
                }
            }
        }

        /// <summary>
        /// Mouse wheel dependency property
        /// </summary>
        public static readonly DependencyProperty CanMouseWheelZoomEnabledProperty = DependencyProperty.RegisterAttached("MouseWheelZoomEnabled", typeof(bool), typeof(GMapControlAttachedProperties), new PropertyMetadata(false, OnMouseWheelZoomEnabledChanged));

        /// <summary>
        /// Gets mouse wheel zoom value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>True if mouse wheel zoom is enabled</returns>
        public static bool GetMouseWheelZoomEnabled(DependencyObject obj)
        {
            // The field name CanMouseWheelZoomEnabledProperty does not match the registered name
            // "MouseWheelZoomEnabled". Markup uses the registered name together with these Get/Set
            // accessors, so renaming either of them breaks existing markup.
            return (bool)obj.GetValue(GMapControlAttachedProperties.CanMouseWheelZoomEnabledProperty);
        }

        /// <summary>
        /// Sets mouse wheel zoom value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">True if mouse wheel zoom is enabled</param>
        public static void SetMouseWheelZoomEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(GMapControlAttachedProperties.CanMouseWheelZoomEnabledProperty, value);
        }

        /// <summary>
        /// On mouse wheel zoom value changed
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="e">Event arguments</param>
        private static void OnMouseWheelZoomEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // The default is false, so disabling wheel zoom in markup does not reach the control,
            // and only setting true changes it.
            if (obj is GMapControl gMapControl)
            {
                if (e.NewValue is bool value)
                {
                    gMapControl.MouseWheelZoomEnabled = value;
                }
            }
        }

        /// <summary>
        /// Mouse wheel zoom type dependency property
        /// </summary>
        public static readonly DependencyProperty CanMouseWheelZoomTypeProperty = DependencyProperty.RegisterAttached("MouseWheelZoomType", typeof(MouseWheelZoomType), typeof(GMapControlAttachedProperties), new PropertyMetadata(MouseWheelZoomType.MousePositionAndCenter, OnMouseWheelZoomTypeChanged));

        /// <summary>
        /// Gets mouse wheel zoom type value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>Gets mouse wheel zoom type value</returns>
        public static MouseWheelZoomType GetMouseWheelZoomType(DependencyObject obj)
        {
            // The field name CanMouseWheelZoomTypeProperty does not match the registered name
            // "MouseWheelZoomType", so keep the accessors named after the registered name.
            return (MouseWheelZoomType)obj.GetValue(GMapControlAttachedProperties.CanMouseWheelZoomTypeProperty);
        }

        /// <summary>
        /// Sets mouse wheel zoom type value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">Mouse wheel zoom type value</param>
        public static void SetMouseWheelZoomType(DependencyObject obj, MouseWheelZoomType value)
        {
            obj.SetValue(GMapControlAttachedProperties.CanMouseWheelZoomTypeProperty, value);
        }

        /// <summary>
        /// On mouse wheel zoom type value changed
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="e">Event arguments</param>
        private static void OnMouseWheelZoomTypeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // The default is MousePositionAndCenter. Setting that value in markup never reaches
            // the control, which keeps its own zoom type.
            if (obj is GMapControl gMapControl)
            {
                // The property is registered as MouseWheelZoomType, so this test only unboxes the
                // value.
                if (e.NewValue is MouseWheelZoomType value)
                {
                    gMapControl.MouseWheelZoomType = value;
                }
            }
        }

        /// <summary>
        /// Route style dependency property
        /// </summary>
        public static readonly DependencyProperty RouteStyleProperty = DependencyProperty.RegisterAttached("RouteStyle", typeof(Style), typeof(GMapControlAttachedProperties), new PropertyMetadata(null));

        /// <summary>
        /// Gets route style value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>Style for the routes</returns>
        public static Style GetRouteStyle(DependencyObject obj)
        {
            // No change callback is registered for RouteStyle, MarkersOverlayStyle or
            // RouteOverlayStyle. A value set here is only stored on the object, and nothing in
            // this class passes it to the control.
            return (Style)obj.GetValue(GMapControlAttachedProperties.RouteStyleProperty);
        }

        /// <summary>
        /// Sets route style value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">Style for the routes</param>
        public static void SetRouteStyle(DependencyObject obj, Style value)
        {
            obj.SetValue(GMapControlAttachedProperties.RouteStyleProperty, value);
        }

        /// <summary>
        /// Markers overlay style dependency property
        /// </summary>
        public static readonly DependencyProperty MarkersOverlayStyleProperty = DependencyProperty.RegisterAttached("MarkersOverlayStyle", typeof(Style), typeof(GMapControlAttachedProperties), new PropertyMetadata(null));

        /// <summary>
        /// Gets markers overlay style value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>Style for the markers overlay</returns>
        public static Style GetMarkersOverlayStyle(DependencyObject obj)
        {
            // Stored only, like RouteStyle. Setting it does not restyle anything by itself.
            return (Style)obj.GetValue(GMapControlAttachedProperties.MarkersOverlayStyleProperty);
        }

        /// <summary>
        /// Sets markers overlay style value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">Style for the markers overlay</param>
        public static void SetMarkersOverlayStyle(DependencyObject obj, Style value)
        {
            obj.SetValue(GMapControlAttachedProperties.MarkersOverlayStyleProperty, value);
        }

        /// <summary>
        /// Route overlay style dependency property
        /// </summary>
        public static readonly DependencyProperty RouteOverlayStyleProperty = DependencyProperty.RegisterAttached("RouteOverlayStyle", typeof(Style), typeof(GMapControlAttachedProperties), new PropertyMetadata(null));

        /// <summary>
        /// Gets route overlay style value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>Style for the routes overlay</returns>
        public static Style GetRouteOverlayStyle(DependencyObject obj)
        {
            // Stored only, like RouteStyle. Setting it does not restyle anything by itself.
            return (Style)obj.GetValue(GMapControlAttachedProperties.RouteOverlayStyleProperty);
        }

        /// <summary>
        /// Sets route overlay style value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">Style for the routes overlay</param>
        public static void SetRouteOverlayStyle(DependencyObject obj, Style value)
        {
            obj.SetValue(GMapControlAttachedProperties.RouteOverlayStyleProperty, value);
        }
        
        /// <summary>
        /// Show center dependency property
        /// </summary>
        public static readonly DependencyProperty ShowCenterProperty = DependencyProperty.RegisterAttached("ShowCenter", typeof(bool), typeof(GMapControlAttachedProperties), new PropertyMetadata(true, OnShowCenterChanged));

        /// <summary>
        /// Gets show center value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>True if center will be visible else false</returns>
        public static bool GetShowCenter(DependencyObject obj)
        {
            return (bool)obj.GetValue(GMapControlAttachedProperties.ShowCenterProperty);
        }

        /// <summary>
        /// Sets show center value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">True to show center else false</param>
        public static void SetShowCenter(DependencyObject obj, bool value)
        {
            obj.SetValue(GMapControlAttachedProperties.ShowCenterProperty, value);
        }

        /// <summary>
        /// On show center value changed
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="e">Event arguments</param>
        private static void OnShowCenterChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // The default is true, so only ShowCenter="False" changes the control, and setting
            // true leaves it as it was.
            if (obj is GMapControl gMapControl)
            {
                if (e.NewValue is bool value)
                {
                    gMapControl.ShowCenter = value;
                }
            }
        }

        /// <summary>
        /// Ignore marker on mouse wheel zoom value dependency property
        /// </summary>
        public static readonly DependencyProperty IgnoreMarkerOnMouseWheelProperty = DependencyProperty.RegisterAttached("IgnoreMarkerOnMouseWheel", typeof(bool), typeof(GMapControlAttachedProperties), new PropertyMetadata(false, OnIgnoreMarkerOnMouseWheelChanged));

        /// <summary>
        /// Gets mouse wheel zoom value ignoring mouse over marker
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>True mouse wheel zoom will ignore markers</returns>
        public static bool GetIgnoreMarkerOnMouseWheel(DependencyObject obj)
        {
            return (bool)obj.GetValue(GMapControlAttachedProperties.IgnoreMarkerOnMouseWheelProperty);
        }

        /// <summary>
        /// Sets mouse wheel zoom value ignoring mouse over marker
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">True if mouse wheel zoom will ignore marker</param>
        public static void SetIgnoreMarkerOnMouseWheel(DependencyObject obj, bool value)
        {
            obj.SetValue(GMapControlAttachedProperties.IgnoreMarkerOnMouseWheelProperty, value);
        }

        /// <summary>
        /// On ignore marker on mouse wheel value changed
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="e">Event arguments</param>
        private static void OnIgnoreMarkerOnMouseWheelChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // The default is false, so only setting true is forwarded to the control.
            if (obj is GMapControl gMapControl)
            {
                if (e.NewValue is bool value)
                {
                    gMapControl.IgnoreMarkerOnMouseWheel = value;
                }
            }
        }

        /// <summary>
        /// Tile access cache location dependency property
        /// </summary>
        public static readonly DependencyProperty TileAccessCacheLocationProperty = DependencyProperty.RegisterAttached("TileAccessCacheLocation", typeof(string), typeof(GMapControlAttachedProperties), new PropertyMetadata(string.Empty, OnTileAccessCacheLocationChanged));

        /// <summary>
        /// Gets tile access cache location value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>Returns tile access cache location</returns>
        public static string GetTileAccessCacheLocation(DependencyObject obj)
        {
            return (string)obj.GetValue(GMapControlAttachedProperties.TileAccessCacheLocationProperty);
        }

        /// <summary>
        /// Sets tile access cache location value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">Tile access cache location value</param>
        public static void SetTileAccessCacheLocation(DependencyObject obj, string value)
        {
            // Setting a value equal to the current one raises no change, so the control keeps the
            // path it was last given.
            obj.SetValue(GMapControlAttachedProperties.TileAccessCacheLocationProperty, value);
        }

        /// <summary>
        /// On tile access cache location value changed
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="e">Event arguments</param>
        private static void OnTileAccessCacheLocationChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is GMapControl gMapControl)
            {
                // A null string fails this test, so CacheLocation keeps its previous path. Setting
                // the property back to its registered default is not forwarded either.
                if (e.NewValue is string value)
                {
                    // The path is passed on exactly as given, with no check here that it exists or
                    // can be written.
                    gMapControl.CacheLocation = value;
                }
            }
        }

        /// <summary>
        /// Tile access mode dependency property
        /// </summary>
        public static readonly DependencyProperty TileAccessModeProperty = DependencyProperty.RegisterAttached("TileAccessMode", typeof(AccessMode), typeof(GMapControlAttachedProperties), new PropertyMetadata(AccessMode.ServerAndCache, OnTileAccessModeChanged));

        /// <summary>
        /// Gets tile access mode value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <returns>Returns tile access mode</returns>
        public static AccessMode GetTileAccessMode(DependencyObject obj)
        {
            return (AccessMode)obj.GetValue(GMapControlAttachedProperties.TileAccessModeProperty);
        }

        /// <summary>
        /// Sets tile access mode value
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="value">Tile access mode value</param>
        public static void SetTileAccessMode(DependencyObject obj, AccessMode value)
        {
            // Setting a value equal to the current one raises no change, so Manager keeps the mode
            // it was last given.
            obj.SetValue(GMapControlAttachedProperties.TileAccessModeProperty, value);
        }

        /// <summary>
        /// On tile access mode value changed
        /// </summary>
        /// <param name="obj">GMapControl object</param>
        /// <param name="e">Event arguments</param>
        private static void OnTileAccessModeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // WPF raises this callback only when the value differs from the registered default,
            // ServerAndCache. Setting ServerAndCache in markup therefore does nothing here, and
            // Manager keeps whatever mode another control or other code last gave it.
            if (obj is GMapControl gMapControl)
            {
                // The property is registered as AccessMode, so this test only unboxes the value.
                if (e.NewValue is AccessMode value)
                {
                    // Manager is GMap.NET's shared GMaps instance, not state of this one control.
                    // Changing TileAccessMode on any map therefore changes tile access for every
                    // map control in the process, and the last control to change it wins.
                    gMapControl.Manager.Mode = value;
                }
            }
        }

        #endregion
    }
}
