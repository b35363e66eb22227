using System.Runtime.Serialization;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using System.ComponentModel;

namespace Melmevo.VBOXTestSuite.CustomTest
{
	/// <summary>
	/// Serializable class for storing a channel and its corresponding user description.
	/// </summary>
	[DataContract]
	public class ChannelAndDescription : INotifyPropertyChanged
	{
		#region DataMember
		/// <summary>
		/// Both fields are saved as they are. Loading does not run the Channel setter, so a saved
		/// Description is kept.
		/// </summary>
		[DataMember]
		ChannelInfo channel;

		[DataMember]
		string description;
		#endregion

		#region Constructors
		/// <summary>
		/// Public constructor.
		/// </summary>
		public ChannelAndDescription()
		{ }
		#endregion

		#region Public properties
		/// <summary>
		/// Gets or sets the <see cref="Melmevo.VBOXTestSuite.PluginBase.ChannelInfo"/> of the channel.
		/// </summary>
		public ChannelInfo Channel
		{
			get { return channel; }
			set
			{
				// A null value is ignored, so once a channel is set it can be replaced but never
				// cleared.
				if (channel != value && value != null)
				{
					channel = value;
					PropertyChanged.Raise(this, "Channel");
					if (channel != null)
					{
						// Choosing a channel overwrites any user description with the channel
						// name. Set Description afterwards to keep custom text.
						Description = channel.ChannelName;
					}
					else
					{
						Description = string.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="System.String"/> with a user generated description of the <see cref="Melmevo.VBOXTestSuite.PluginBase.ChannelInfo"/>.
		/// </summary>
		public string Description
		{
			get { return description; }
			set
			{
				if (description != value)
				{
					description = value;
					PropertyChanged.Raise(this, "Description");
				}
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Event handler for INotifyPropertyChanged.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion
	}
}
