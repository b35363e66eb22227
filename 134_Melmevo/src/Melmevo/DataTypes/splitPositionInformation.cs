/*
 * Holds one named split position of a given type, with a current longitude/latitude pair and a
 * second pair in the Minus10 properties, and reports changes for data binding. Each setter stores
 * a value only when it differs from the old one, then raises PropertyChanged for its own name and
 * for Description. Description is computed on every read from Type, Name and the current
 * coordinates. Equality compares the type and all four coordinates.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Melmevo.DataTypes;
using Enumeration.Localization;

namespace Melmevo.DataTypes
{
    public class splitPositionInformation: INotifyPropertyChanged,IEquatable<splitPositionInformation>
    {
        private longitude x_Longitude;
        public longitude X_Longitude
        {
            get { return x_Longitude; }
            set
            {
                // longitude defines no comparison operators, so both sides convert implicitly to
                // double and the raw values are compared; assigning the same value raises no
                // events.
                if (x_Longitude != value)
                {
                    x_Longitude = value;
                    OnNotifyPropertyChanged("X_Longitude");
                    OnNotifyPropertyChanged("Description");
                }
            }
        }

        private longitude x_LongitudeMinus10;
        public longitude X_LongitudeMinus10
        {
            get { return x_LongitudeMinus10; }
            set
            {
                if (x_LongitudeMinus10 != value)
                {
                    x_LongitudeMinus10 = value;
                    OnNotifyPropertyChanged("X_LongitudeMinus10");
                    OnNotifyPropertyChanged("Description");
                }
            }
        }

        private latitude y_Latitude;
        public latitude Y_Latitude
        {
            get { return y_Latitude; }
            set
            {
                if (y_Latitude != value)
                {
                    y_Latitude = value;
                    OnNotifyPropertyChanged("Y_Latitude");
                    OnNotifyPropertyChanged("Description");
                }
            }
        }

        private latitude y_LatitudeMinus10;
        public latitude Y_LatitudeMinus10
        {
            get { return y_LatitudeMinus10; }
            set
            {
                if (y_LatitudeMinus10 != value)
                {
                    y_LatitudeMinus10 = value;
                    OnNotifyPropertyChanged("Y_LatitudeMinus10");
                    OnNotifyPropertyChanged("Description");
                }
            }
        }

        private String name;
        public String Name
        {
            get { return name; }
            set
            {
                // String inequality compares contents, so assigning an equal string raises no
                // events.
                if (name != value)
                {
                    name = value;
                    OnNotifyPropertyChanged("Name");
                    OnNotifyPropertyChanged("Description");
                }
            }
        }

        private splitType type;
        public splitType Type
        {
            get { return type; }
            set
            {
                if (type != value)
                {
                    type = value;
                    OnNotifyPropertyChanged("Type");
                    OnNotifyPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Not stored, so it always reflects the current state. The type text comes from
        /// ResourceEnumConverter. The latitude and longitude text comes from their parameterless
        /// ToString, so it follows DisplayUnits.Current at the moment of reading.
        /// </summary>
        public String Description
        {
            get
            {
                return string.Format("{0}  ( {1} {2},{3} )", ResourceEnumConverter.ConvertToString(Type),Name,Y_Latitude,X_Longitude);
            }
        }

        //Easy Initialising Constructor
        public splitPositionInformation(splitType Type, String Name, longitude longNow, latitude latNow, longitude longOld, latitude latOld)
        {
            // Assigning through the properties raises no events here, because no handler can be
            // attached before the constructor returns.
            this.Type = Type;
            this.Name = Name;
            this.X_Longitude = longNow;
            this.Y_Latitude = latNow;
            this.X_LongitudeMinus10 = longOld;
            this.Y_LatitudeMinus10 = latOld;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnNotifyPropertyChanged(string propertyName)
        {
            // With no subscribers the event field is null and the notification is skipped.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region IEquatable<splitPositionInformation> Members
        public bool Equals(splitPositionInformation other)
        {
            // Name takes no part in equality, so two splits that differ only in name are equal.
            // other must not be null, since its members are read directly.
            return Type == other.type
                && X_Longitude == other.X_Longitude
                && X_LongitudeMinus10 == other.X_LongitudeMinus10
                && Y_Latitude == other.Y_Latitude
                && Y_LatitudeMinus10 == other.Y_LatitudeMinus10;
        }

        #endregion
    }
}
