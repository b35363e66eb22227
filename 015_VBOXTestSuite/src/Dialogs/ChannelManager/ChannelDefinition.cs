/*
 * Wraps a CAN signal with the path of an attached asc file and a description, raising property
 * change notifications when the file or description changes. The file path yields an internal
 * grouping key and a display caption, both falling back to an unmapped entry when the path is null
 * or empty. Clone copies the signal through its own Clone and carries over the file path and the
 * description.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.ComponentModel.Composition;
using System.IO;
using System.Runtime.CompilerServices;
using Melmevo.Utilities;
using Melmevo.DataSource;
using Melmevo.DataSource.CanFd;
using Melmevo.Maths;

namespace VBOXTestSuite.Dialogs.ChannelManager;

public class ChannelDefinition : INotifyPropertyChanged, ICloneable
{
    private static class Constant
    {
        public const string UserConfigurableGroupKeyPrefix = "UserConfigurable-";
        public const string UnmappedAscFileKey = "UnMapped";
    }


    #region Constructor

    /// <summary>
    /// canSignal may be null; IsCanChannel is then false, Caption returns null and Clone returns
    /// null.
    /// </summary>
    public ChannelDefinition(CanFullSignal canSignal, string attachedAscFile)
    {
        this.canSignal = canSignal;
        this.attachedAscFile = attachedAscFile;
    }

    #endregion Constructor

    #region Properties

    public string Caption
    {
        get { return canSignal?.Name; }
    }

    public bool IsCanChannel
    {
        get
        {
            return canSignal != null;
        }
    }

    public CanFullSignal CanSignal
    {
        get
        {
            return canSignal;
        }
    }

    public string AttachedAscFile
    {
        get
        {
            return attachedAscFile;
        }
        set
        {
            if (attachedAscFile != value)
            {
                attachedAscFile = value;
                PropertyChanged.Raise(this, "AttachedAscFile");
            }
        }
    }

    /// <summary>
    ///          Returns the internal Key for the secondary grouping "AttachedAscFile"
    /// </summary>
    internal string UserConfigurableGroupKey
    {
        get
        {
            if (!string.IsNullOrEmpty(attachedAscFile))
            {
                // The key uses the full path, for example "C:\logs\run.asc" gives
                // "UserConfigurable-C:\logs\run.asc", while null or "" gives
                // "UserConfigurable-UnMapped". Files with the same name in different folders
                // therefore get different keys.
                return Constant.UserConfigurableGroupKeyPrefix + attachedAscFile;
            }
            return Constant.UserConfigurableGroupKeyPrefix + Constant.UnmappedAscFileKey;
        }
    }

    /// <summary>
    ///          Returns the text to be displayed for "AttachedAscFile"
    /// </summary>
    internal string UserConfigurableGroupCaption
    {
        get
        {
            if (!string.IsNullOrEmpty(attachedAscFile))
            {
                // GetFileName drops the directory, so "C:\logs\run.asc" appears as "run.asc" in
                // the caption, and same-named files from different folders share a caption even
                // though their keys differ.
                return string.Format(VBOXTestSuite.Properties.Resources.UserConfigurable, System.IO.Path.GetFileName(attachedAscFile));
            }
            return string.Format(VBOXTestSuite.Properties.Resources.UserConfigurable, VBOXTestSuite.Properties.Resources.UnMapped);
        }
    }

    #endregion Properties

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion INotifyPropertyChanged Members

    #region Object Property Variable Declarations

    private CanFullSignal canSignal;
    private string attachedAscFile;

    private string description;
    public string Description
    {
        get
        {
            return description;
        }
        set
        {
            if (description != value)
            {
                description = value;
                PropertyChanged.Raise(this, "Description");
            }
        }
    }

    #endregion Object Property Variable Declarations

    #region ICloneable Members

    /// <summary>
    /// Returns null for a definition without a CAN signal, so callers must check the result.
    /// </summary>
    public object Clone()
    {
        ChannelDefinition cloned = null;

        if (IsCanChannel)
        {
            cloned = new ChannelDefinition((CanFullSignal)canSignal.Clone(), attachedAscFile);
        }

        if (cloned != null)
        {
            // Writes the field directly, so the clone raises no PropertyChanged for the copied
            // description.
            cloned.description = this.description;
        }

        return cloned;
    }

    #endregion ICloneable Members

}
