/*
 * Stores the size of a WPF grid row or column in a serializable form. The constructor reads Height
 * or Width from the given definition into value, isStar and isAuto, and the data contract persists
 * those three fields.
 */
using System.Runtime.Serialization;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase
{
	[DataContract]
	public class LayoutRowOrColumn
	{
		[DataMember]
		private double value;
		[DataMember]
		private bool isStar;
		[DataMember]
		private bool isAuto;

		/// <summary>
		/// This field is not a data member, so it is not persisted; Apply replaces it without
		/// reading the size again.
		/// </summary>
		DefinitionBase definition;

		public LayoutRowOrColumn(DefinitionBase definition)
		{
			this.definition = definition;
			ExtractHeightOrWidthFromDefenition();
		}

		public double Value
		{
			get { return value; }
		}

		public bool IsStar
		{
			get { return isStar; }
		}

		public bool IsAuto
		{
			get { return isAuto; }
		}

		internal bool Apply(DefinitionBase definition)
		{
			this.definition = definition;

			return true;
		}

		internal void ExtractHeightOrWidthFromDefenition()
		{
			// With no definition, the size defaults to one star (1*).
			if (definition == null)
			{
				isStar = true;
				value = 1;
				return;
			}

			if (definition is RowDefinition)
			{
				// From the constructor, an Auto size returns early with value 0 and isStar false.
				if (((RowDefinition)definition).Height.IsAuto)
				{
					isAuto = true;
					return;
				}

				isStar = ((RowDefinition)definition).Height.IsStar;
				value = ((RowDefinition)definition).Height.Value;
			}
			else if (definition is ColumnDefinition)
			{
				if (((ColumnDefinition)definition).Width.IsAuto)
				{
					isAuto = true;
					return;
				}

				isStar = ((ColumnDefinition)definition).Width.IsStar;
				value = ((ColumnDefinition)definition).Width.Value;
			}
		}
	}
}
