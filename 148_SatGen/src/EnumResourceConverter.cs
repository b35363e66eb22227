/*
 * Builds an enum type converter backed by the application's resource manager, and
 * ApplyEnumConverter attaches it to an enum type through TypeDescriptor so converter lookups for
 * that type return it.
 */
using System;
using System.ComponentModel;
using System.Windows;

internal class EnumResourceConverter : Infralution.Localization.Wpf.ResourceEnumConverter
{
    public EnumResourceConverter(Type enumType)
        : base(enumType, Melmevo.SatGen.Properties.Resources.ResourceManager)
    {
    }

    public static void ApplyEnumConverter(Type enumType)
    {
        TypeDescriptor.AddAttributes(enumType, new Attribute[] { new TypeConverterAttribute(typeof(EnumResourceConverter)) });
    }
}
