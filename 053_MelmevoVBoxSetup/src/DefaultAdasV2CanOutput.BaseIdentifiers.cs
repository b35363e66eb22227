/*
 * Holds the base CAN identifiers for the default ADAS output and helpers that assemble its channel
 * lists. The remote VBox channel list is built by concatenating each target's channels in target
 * order, and AddExtraSignals appends extra signals to whichever channel is currently last in a
 * list.
 */
namespace Melmevo.VBox.Setup
{
	using System.Collections.Generic;
	using System.Linq;
	using Melmevo.DataSource;

	public static partial class DefaultAdasV2CanOutput
	{
		private static readonly int SubjectToRemoteVBoxTargetOneBaseIdentifier = 0x30a;
		private static readonly int RemoteVBoxTargetToSubjectBaseIdentifier = 0x30a;
		private static readonly int SubjectToRemoteVBoxTargetTwoBaseIdentifier = 0x316;
		private static readonly int SubjectToRemoteVBoxTargetThreeBaseIdentifier = 0x330;
		private static readonly int StaticTargetBaseIdentifier = 0x339;
		private static readonly int SignPostBaseIdentifier = 0x34c;
		private static readonly int LinesSubjectBaseIdentifier = 0x357;
		private static readonly int LinesTargetBaseIdentifier = 0x365;

		/// <summary>
		/// Rebuilt on every read; targets run from 1 to TotalNumberOfVboxTargetsAllowed inclusive.
		/// </summary>
		private static VBoxCanChannel[] RemoteVBoxSubjectToTargets
		{
			get
			{
				var output = new List<VBoxCanChannel>();
				
				//--------------------------
				// Include all VBox target data in one block
				//--------------------------
				for (int i = 1; i <= VBoxTargetSettings.TotalNumberOfVboxTargetsAllowed; i++)
				{
					foreach (var v in RemoteVBoxSubjectToTarget(i))
					{
						output.Add(v);
					}
				}

				return output.ToArray();
			}
		}

		/// <summary>
		/// Requires a non-empty list, since Last() throws on an empty one. The last channel is
		/// replaced by a new one with the same identifier whose signals are the old ones followed
		/// by a clone of each added signal, so it stays at the end.
		/// </summary>
		private static void AddExtraSignals(List<VBoxCanChannel> signals, List<(CanFullSignal Signal, string UnitConversion)> data)
		{
			var targetOneInformation = signals.Last().Signals.ToList();
			foreach (var u in data)
			{
				targetOneInformation.Add(new VBoxCanInformation(u.Signal.Name, (CanFullSignal)u.Signal.Clone(), u.UnitConversion, false));
			}

			var newTargetOne = new VBoxCanChannel(signals.Last().Identifier, targetOneInformation.ToArray());
			signals.Remove(signals.Last());
			signals.Add(newTargetOne);
		}
	}
}
