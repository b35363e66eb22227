using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.DataSource.CanFd;
using Melmevo.WPF.Controls.CAN.Controls.Explorer;
using Melmevo.WPF.Controls.CAN.Extensions;
using Xunit;

namespace Melmevo.Tests.CanControls
{
    public class ExplorerTreeTests
    {
        private static CanFdFullSignal Signal(string name, uint id, string group, MultiplexorType type = MultiplexorType.None) =>
            new CanFdFullSignal { Name = name, Identifier = id, Group = group, MultiplexorType = type };

        private static TreeNodeModel Tree(out SignalModel rpm)
        {
            var root = new TreeNodeModel { Name = "root" };
            var message = new MessageModel("Engine", new[] { Signal("Speed", 0x100, "Engine"), Signal("Rpm", 0x100, "Engine") });
            rpm = (SignalModel)message.Children[1];
            root.Children.Add(new FileModel { Name = "car", Path = "car.dbc", Children = new ObservableCollection<TreeNodeModel> { message } });
            return root;
        }

        [Fact]
        public void SelectedSignalIsFoundAgainByItsPath()
        {
            var root = Tree(out SignalModel rpm);

            string[] path = root.GetPathArrayTo(rpm, "DBC");

            Assert.Equal(new[] { "DBC", "car", "Engine", "Rpm" }, path);
            Assert.Equal("DBC -> car -> Engine", root.GetPathTextTo(rpm, "DBC"));
            Assert.Same(rpm, root.GetSignalModelMatching(new[] { "dbc", "CAR", "engine", "rpm" }));
        }

        [Fact]
        public void PathTooShortOrNotInTreeFindsNothing()
        {
            var root = Tree(out _);

            Assert.Null(root.GetSignalModelMatching(new[] { "DBC", "car" }));
            Assert.Null(root.GetSignalModelMatching(new[] { "DBC", "other", "Engine", "Rpm" }));
            Assert.Empty(root.GetPathArrayTo(new SignalModel(Signal("Rpm", 0x100, "Engine")), "DBC"));
        }

        [Fact]
        public void MessageTakesMostCommonIdentifierAndCountsCheckedSignals()
        {
            var root = Tree(out SignalModel rpm);
            var message = (MessageModel)root.Children[0].Children[0];
            message.Children.Add(new SignalModel(Signal("Gear", 0x200, "Gearbox")));
            rpm.IsChecked = true;

            root.SetMessageSelectedCount();

            Assert.Equal(0x100u, message.Identifier);
            Assert.Equal(1, message.SelectedCount);
            // The name comes from the group with the most signals, as the identifier does.
            Assert.Equal("Engine", message.Name);
        }

        [Fact]
        public void MultiplexorStaysSelectedWhileAMultiplexedSignalIs()
        {
            var mux = Signal("Mode", 0x300, "Status", MultiplexorType.Multiplexer);
            var a = Signal("A", 0x300, "Status", MultiplexorType.Multiplexed);
            var message = new MessageModel("Status", new[] { mux, a });
            var file = new FileModel { Name = "car", Children = new ObservableCollection<TreeNodeModel> { message } };
            var muxModel = (SignalModel)message.Children[0];
            var aModel = (SignalModel)message.Children[1];

            aModel.IsSelected = true;
            file.UpdateAssociatedMultiplexor(aModel);
            Assert.True(muxModel.IsSelected);

            aModel.IsSelected = false;
            file.UpdateAssociatedMultiplexor(aModel);
            Assert.False(muxModel.IsSelected);
        }

        [Fact]
        public void MultiplexorUnderTheFileStaysSelectedWhileAMultiplexedSignalIs()
        {
            var mux = new SignalModel(Signal("Mode", 0x300, "Status", MultiplexorType.Multiplexer)) { IsSelected = true };
            var a = new SignalModel(Signal("A", 0x300, "Status", MultiplexorType.Multiplexed)) { IsSelected = true };
            var b = new SignalModel(Signal("B", 0x300, "Status", MultiplexorType.Multiplexed));
            var file = new FileModel { Name = "car", Children = new ObservableCollection<TreeNodeModel> { mux, a, b } };

            file.UpdateAssociatedMultiplexor(b);

            Assert.True(mux.IsSelected);
        }
    }
}
