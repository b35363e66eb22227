using Melmevo.Core.Win;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Melmevo.VBox.Setup
{
	/// <summary>
	/// A group of ADAS CAN messages to show to the user.
	/// </summary>
	public class AdasV2CanGroup
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="AdasV2CanGroup"/> class.
		/// </summary>
		/// <param name="name">The name of the group.</param>
		/// <param name="messages">The messages.</param>
		/// <param name="robot">The robot.</param>
		public AdasV2CanGroup(string name, List<StandardCanOutputChannel> messages, IRobotSetup robot)
		{
			this.Name = name;
			// The list is copied, so later changes to the caller's list do not add or remove
			// messages in this group.
			this.Messages = new List<StandardCanOutputChannel>(messages);
			this.DeselectAll = new MelmevoCommand(this.ExecuteDeselectAll, this.CanDeselectAll);
			this.SelectAll = new MelmevoCommand(this.ExecuteSelectAll, this.CanSelectAll);
			this.Robot = robot;
		}

		public IRobotSetup Robot { get; set; }

		/// <summary>
		/// Gets the name of the group.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the messages belonging to the group.
		/// </summary>
		public List<StandardCanOutputChannel> Messages { get; private set; }

		/// <summary>
		/// Gets the deselect all command.
		/// </summary>
		public ICommand DeselectAll { get; private set; }

		/// <summary>
		/// Gets the select all command.
		/// </summary>
		public ICommand SelectAll { get; private set; }

		/// <summary>
		/// Only messages whose in-use flag may be changed count; disabled ones never enable either
		/// command.
		/// </summary>
		private bool CanDeselectAll(object param)
		{
			return this.Messages.Any(m => m.IsInUseEnabled && m.IsInUse);
		}

		private bool CanSelectAll(object param)
		{
			return this.Messages.Any(m => m.IsInUseEnabled && !m.IsInUse);
		}

		private void ExecuteDeselectAll(object param)
		{
			// The robot is flagged for the whole loop so it can tell a bulk deselect from single
			// changes; with no robot the messages are still cleared.
			if (this.Robot != null)
				this.Robot.IsDeselectingAllCanTxIdentifiers = true;

			this.Messages.ForEach(m => { if (m.IsInUseEnabled && m.IsInUse) { m.IsInUse = false; } });

			if (this.Robot != null)
				this.Robot.IsDeselectingAllCanTxIdentifiers = false;
		}

		private void ExecuteSelectAll(object param)
		{
			// Select all raises no robot flag, unlike deselect all.
			this.Messages.ForEach(m => { if (m.IsInUseEnabled && !m.IsInUse) { m.IsInUse = true; } });
		}
	}
}
