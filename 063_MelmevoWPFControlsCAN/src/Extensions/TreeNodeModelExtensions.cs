/*
 * Extension methods that navigate, query and edit an explorer tree in which files hold messages,
 * messages hold signals, and files may also hold signals directly. The path helpers build the
 * chain of names from a file node down to a leaf. GetSignalModelMatching with a string array walks
 * such a chain back down, skipping its first element, where a root name goes. Most lookups search
 * two levels, signals inside messages first and then signals directly under files.
 * SetMessageSelectedCount and UpdateAssociatedMultiplexor write derived values back into nodes, so
 * the children must already be in place.
 */
using Melmevo.DataSource;
using Melmevo.WPF.Controls.CAN.Controls.Explorer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.WPF.Controls.CAN.Extensions
{
    public static class TreeNodeModelExtensions
    {
        /// <summary>
        /// Drops the chain's final element, the target's own name, and adds the root name only when
        /// the walk reached a FileModel. Example: file "a.dbc", message "M1", signal "S" and root
        /// "Bus" give "Bus -&gt; a.dbc -&gt; M1"; a target that is not found gives an empty string.
        /// </summary>
        public static string GetPathTextTo(this TreeNodeModel startPointTreeNodeModel, TreeNodeModel endPointTreeNodeModel, string rootPointName)
        {
            TreeNodePath path = GetPathTo(startPointTreeNodeModel, endPointTreeNodeModel);
            if (path.Done && path.Found && !String.IsNullOrEmpty(rootPointName))
            {
                path.Path.Insert(0, rootPointName);
            }
            return !path.Found ? string.Empty : string.Join(" -> ", path.Path.Take(path.Path.Count - 1));
        }

        /// <summary>
        /// Builds the same chain as GetPathTextTo but keeps the target's name as the last element.
        /// With a root name in front, this is the shape that GetSignalModelMatching(string[])
        /// reads.
        /// </summary>
        public static string[] GetPathArrayTo(this TreeNodeModel startingPointTreeNodeModel, TreeNodeModel endPointTreeNodeModel, string rootPointName)
        {
            TreeNodePath path = GetPathTo(startingPointTreeNodeModel, endPointTreeNodeModel);
            if (path.Done && path.Found && !String.IsNullOrEmpty(rootPointName))
            {
                path.Path.Insert(0, rootPointName);
            }
            return !path.Found ? Array.Empty<string>() : path.Path.ToArray();
        }

        public static TreeNodePath GetPathTo(this TreeNodeModel treeNodeModel, TreeNodeModel target)
        {
            return GetPathToNode(treeNodeModel, target);
        }

        /// <summary>
        /// Depth-first search that matches only leaves, so a target that has children is never
        /// found. On the way back up, each ancestor prepends its name. The first FileModel ancestor
        /// also sets Done, which makes every higher level return the path untouched. Without a
        /// FileModel ancestor, the chain runs up to the start node and Done stays false, so callers
        /// add no root name.
        /// </summary>
        private static TreeNodePath GetPathToNode(this TreeNodeModel treeNodeModel, TreeNodeModel target)
        {
            if (!treeNodeModel.HasChildren())
            {
                return treeNodeModel.Equals(target) ? new TreeNodePath() { Found = true, Path = new List<string>() { treeNodeModel.Name } } : new TreeNodePath();
            }

            foreach (TreeNodeModel item in treeNodeModel.Children)
            {
                TreeNodePath path = GetPathToNode(item, target);
                // A finished path passes straight up, while a found one still needs this node's
                // name in front.
                if (path.Done)
                {
                    return path;
                }
                if (path.Found)
                {
                    if (treeNodeModel is FileModel)
                    {
                        path.Path.Insert(0, treeNodeModel.Name);
                        path.Done = true;
                        return path;
                    }
                    else
                    {
                        path.Path.Insert(0, treeNodeModel.Name);
                        return path;
                    }
                }
            }

            return new TreeNodePath();
        }

        /// <summary>
        /// Compares file names ignoring case and looks only at direct children.
        /// </summary>
        public static FileModel GetFileModelMatching(this TreeNodeModel treeNodeModel, string name) => treeNodeModel.Children.OfType<FileModel>().FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.InvariantCultureIgnoreCase));

        public static IEnumerable<FileModel> GetFileModels(this TreeNodeModel treeNodeModel) => treeNodeModel.Children.OfType<FileModel>();

        /// <summary>
        /// Classifies the file by its path's ending, ignoring case: "x.DBC" gives Dbc and "x.ref"
        /// gives Ref. A null model, an empty path or any other ending gives Unknown.
        /// </summary>
        public static CanSourceTypes GetFileModelCanSource(this FileModel fileModel)
        {
            if (string.IsNullOrEmpty(fileModel?.Path))
            {
                return CanSourceTypes.Unknown;
            }

            if (fileModel.Path.EndsWith(".dbc", StringComparison.InvariantCultureIgnoreCase))
            {
                return CanSourceTypes.Dbc;
            }

            if (fileModel.Path.EndsWith(".ref", StringComparison.InvariantCultureIgnoreCase))
            {
                return CanSourceTypes.Ref;
            }

            return CanSourceTypes.Unknown;
        }

        public static FileModel GetVehicleFileModel(this TreeNodeModel treeNodeModel) => treeNodeModel.Children.OfType<FileModel>().FirstOrDefault(f => f.IsVehicle);

        /// <summary>
        /// Returns the first node, in depth-first child order, whose Children contain target.
        /// Returns null when target is the root itself or is not found below root.
        /// </summary>
        public static TreeNodeModel FindParent(this TreeNodeModel target, TreeNodeModel root)
        {
            if (target == root || !root.Children.Any()) { return null; }
            else if (root.Children.Contains(target)) { return root; }
            else
            {
                foreach (TreeNodeModel child in root.Children)
                {
                    var results = FindParent(target, child);
                    if (results != null) { return results; }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns null when target is null or has no parent below root. Where is deferred, so the
        /// result reflects Children at the time it is enumerated.
        /// </summary>
        public static IEnumerable<TreeNodeModel> FindSiblings(this TreeNodeModel target, TreeNodeModel root) => target?.FindParent(root)?.Children.Where(x => x != target);

        /// <summary>
        /// The multiplexor is the sibling whose signal has MultiplexorType.Standard and the same
        /// Identifier as the multiplexed signal.
        /// </summary>
        public static SignalModel FindAssociatedMultiplexor(this SignalModel multiplexedSignal, TreeNodeModel root) => multiplexedSignal?.FindSiblings(root)?.OfType<SignalModel>().FirstOrDefault(x => x.Signal.MultiplexorType == MultiplexorType.Standard && x.Signal.Identifier == multiplexedSignal.Signal.Identifier);

        /// <summary>
        /// Looks for the multiplexor in two places. It first checks signals placed directly under
        /// the file that share signalModel's identifier. If none of them is Standard, it checks all
        /// signals of the message that contains signalModel. When neither place yields one, nothing
        /// changes.
        /// </summary>
        public static void UpdateAssociatedMultiplexor(this FileModel fileModel, SignalModel signalModel)
        {
            SignalModel multiplexorSignalModel = null;
            List<SignalModel> signalModels = null;

            if (fileModel.Children.OfType<SignalModel>().Any())
            {
                signalModels = fileModel.Children.OfType<SignalModel>().Where(x => x.Signal.Identifier == signalModel.Signal.Identifier).ToList();
                multiplexorSignalModel = signalModels.FirstOrDefault(x => x.Signal.MultiplexorType == MultiplexorType.Standard);
            }

            if (multiplexorSignalModel == null)
            {
                MessageModel sibling = fileModel.GetMessageModels().FirstOrDefault(x => x.Children.Contains(signalModel));

                if (sibling == null)
                {
                    return;
                }

                signalModels = sibling.GetSignalModels().ToList();

                multiplexorSignalModel = signalModels.FirstOrDefault(x => x.Signal.MultiplexorType == MultiplexorType.Standard);
            }

            if (multiplexorSignalModel != null)
            {
                // The multiplexor is selected while the given signal is checked or any Multiplexed
                // signal in the same set is selected; otherwise it is deselected.
                multiplexorSignalModel.IsSelected = signalModel.IsChecked || signalModels.Where(x => x.Signal.MultiplexorType == MultiplexorType.Multiplexed).Any(x => x.IsSelected);
            }
        }

        /// <summary>
        /// Prefers a file whose messages hold a signal with the same Identifier and Name, compared
        /// ordinally, then falls back to signals directly under a file. A null signal gives null.
        /// </summary>
        public static FileModel GetFileModelMatching(this TreeNodeModel treeNodeModel, Melmevo.DataSource.CanFd.CanFdFullSignal signal) => signal != null
            ? treeNodeModel.Children.OfType<FileModel>().FirstOrDefault(f => f.GetMessageModels().SelectMany(m => m.GetSignalModelsMatching(signal)).Any()) ??
                treeNodeModel.Children.OfType<FileModel>().FirstOrDefault(f => f.GetSignalModelsMatching(signal).Any())
            : null;

        public static void RemoveFile(this TreeNodeModel treeNodeModel, FileModel fileModel) => treeNodeModel.Children.Remove(fileModel);

        public static void RemoveMessage(this FileModel fileModel, MessageModel messageModel) => fileModel.Children.Remove(messageModel);

        public static void RemoveSignal(this MessageModel messageModel, SignalModel signalModel) => messageModel.Children.Remove(signalModel);

        /// <summary>
        /// Resolves the SignalModel whose Signal equals canFullSignal through
        /// GetSignalModelMatching, then removes that model.
        /// </summary>
        public static void RemoveSignal(this MessageModel messageModel, Melmevo.DataSource.CanFd.CanFdFullSignal canFullSignal) => RemoveSignal(messageModel, GetSignalModelMatching(messageModel, canFullSignal));

        public static void RemoveItem<T>(this TreeNodeModel treeNodeModel, T item) where T : TreeNodeModel => treeNodeModel.Children.Remove(item);

        /// <summary>
        /// Treats a null Children collection as empty, so GetPathToNode can treat such a node as a
        /// leaf.
        /// </summary>
        public static bool HasChildren(this TreeNodeModel treeNodeModel) => treeNodeModel.Children != null && treeNodeModel.Children.Any();

        public static MessageModel GetMessageModelMatching(this FileModel fileModel, uint messageIdentifier) => fileModel.Children.OfType<MessageModel>().FirstOrDefault(m => m.Identifier == messageIdentifier);

        public static IEnumerable<SignalModel> GetSignalModels(this MessageModel messageModel) => messageModel.Children.OfType<SignalModel>();

        public static SignalModel GetSignalModelMatching(this MessageModel messageModel, Melmevo.DataSource.CanFd.CanFdFullSignal signal) => messageModel.Children.OfType<SignalModel>().FirstOrDefault(s => s.Signal == signal);

        public static IEnumerable<SignalModel> GetSignalModelsMatching(this MessageModel messageModel, SignalModel signalModel) => messageModel.Children.OfType<SignalModel>().Where(s => s == signalModel);

        public static IEnumerable<SignalModel> GetSignalModelsMatching(this MessageModel messageModel, Melmevo.DataSource.CanFd.CanFdFullSignal canFullSignal) => messageModel.Children.OfType<SignalModel>().Where(s => s.Signal.Identifier == canFullSignal.Identifier && string.Equals(s.Signal.Name, canFullSignal.Name));

        public static IEnumerable<SignalModel> GetSignalModelsMatching(this FileModel fileModel, Melmevo.DataSource.CanFd.CanFdFullSignal canFullSignal) => fileModel.Children.OfType<SignalModel>().Where(s => s.Signal.Identifier == canFullSignal.Identifier && string.Equals(s.Signal.Name, canFullSignal.Name));

        /// <summary>
        /// Recomputes each message's Identifier, Name and SelectedCount from its signals. Only
        /// messages under files that are direct children of this node are touched.
        /// </summary>
        public static void SetMessageSelectedCount(this TreeNodeModel treeNodeModel)
        {
            foreach (FileModel fileModel in treeNodeModel.Children.OfType<FileModel>())
            {
                foreach (MessageModel messageModel in fileModel.Children.OfType<MessageModel>())
                {
                    List<SignalModel> signals = messageModel.Children.OfType<SignalModel>().ToList();
                    // Picks the most frequent signal identifier. OrderByDescending is stable, so a
                    // tie goes to the identifier seen first in child order. Example: identifiers
                    // 5, 7, 5 count as (5,2) and (7,1), so the result is 5. With no signals, the
                    // tuple and its identifier are default.
                    var ids = signals.Select(s => s.Signal.Identifier).Distinct().Select(id => (id, signals.Count(s =>
                        s.Signal.Identifier == id))).OrderByDescending(s => s.Item2);
                    messageModel.Identifier = ids.FirstOrDefault().id;

                    // Like the identifier, the name comes from the group with the most signals,
                    // compared case-insensitively. With no signals, the name becomes null.
                    var groups = signals.Select(s => s.Signal.Group).Distinct().Select(group => (group, signals.Count(s =>
                        string.Equals(s.Signal.Group, group, StringComparison.InvariantCultureIgnoreCase)))).OrderByDescending(s => s.Item2);
                    // Distinct compares groups with case, while counting ignores case. So "Eng"
                    // and "ENG" each get the combined count, and the one listed first wins.
                    // Messages marked IsRef keep their name.
                    if (!messageModel.IsRef) messageModel.Name = groups.FirstOrDefault().Item1;
                    // Counts every checked child, not only signal children.
                    messageModel.SelectedCount = messageModel.Children.Count(c => c.IsChecked);
                }
            }
        }

        public static List<MessageModel> GetMessageModels(this FileModel fileModel) => fileModel.Children.OfType<MessageModel>().ToList();

        /// <summary>
        /// Matches names ordinally and with case, unlike the case-insensitive path lookups below.
        /// </summary>
        public static MessageModel GetMessageModelMatching(this FileModel fileModel, string messageName) => fileModel.Children.OfType<MessageModel>().FirstOrDefault(m => string.Equals(m.Name, messageName));

        /// <summary>
        /// Reads a path in GetPathArrayTo's shape with a root name first. Element 0 is skipped and
        /// element 1 names the file. Element 2 names a message; when no message has that name, it
        /// names a signal directly under the file instead. Otherwise the element after the message
        /// names the signal. All names compare ignoring case.
        /// </summary>
        public static SignalModel GetSignalModelMatching(this TreeNodeModel treeNodeModel, string[] signalPath)
        {
            if (signalPath == null || !signalPath.Any()) return null;

            // GetUpperBound gives the last index, so an array of fewer than three elements returns
            // null.
            int length = signalPath.GetUpperBound(0);

            if (length < 2) return null;

            int index = 1;

            FileModel file = treeNodeModel.GetChildrenOfType<FileModel>(signalPath[index]);
            if (file == null) return null;

            index++;
            MessageModel message = file.GetChildrenOfType<MessageModel>(signalPath[index]);

            if (message != null) index++;
            var signal = message == null ? file.GetChildrenOfType<SignalModel>(signalPath[index]) : message.GetChildrenOfType<SignalModel>(signalPath[index]);

            return signal;
        }

        private static T GetChildrenOfType<T>(this TreeNodeModel startingNode, string name) where T : TreeNodeModel => startingNode.Children.OfType<T>().FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.InvariantCultureIgnoreCase));

        /// <summary>
        /// Flattens only signals inside messages; signals placed directly under the file are left
        /// out.
        /// </summary>
        public static List<Melmevo.DataSource.CanFd.CanFdFullSignal> GetSignals(this FileModel fileModel) => fileModel.Children.OfType<MessageModel>().SelectMany(m => m.Children.OfType<SignalModel>().Select(s => s.Signal)).ToList();

        public static List<SignalModel> GetSignalModels(this FileModel fileModel) => fileModel.Children.OfType<MessageModel>().SelectMany(m => m.Children.OfType<SignalModel>()).ToList();

        /// <summary>
        /// Searches signals inside messages first, then signals directly under files. Only files
        /// that are direct children of this node are searched, and a null signal gives null.
        /// </summary>
        public static SignalModel GetSignalModelMatching(this TreeNodeModel treeNodeModel, Melmevo.DataSource.CanFd.CanFdFullSignal canFullSignal) => canFullSignal != null
                        ? treeNodeModel.Children.OfType<FileModel>().SelectMany(f => f.Children.OfType<MessageModel>().SelectMany(m => m.Children.OfType<SignalModel>().Where(s => s.Signal == canFullSignal))).FirstOrDefault() ??
                        treeNodeModel.Children.OfType<FileModel>().SelectMany(f => f.Children.OfType<SignalModel>().Where(s => s.Signal == canFullSignal)).FirstOrDefault()
                        : null;

        /// <summary>
        /// Uses the same two-level order as GetSignalModelMatching but compares with
        /// EqualsCheckNameAndUnitsStartsWith, and returns only the first hit.
        /// </summary>
        public static SignalModel GetSignalModelsStartingWith(this TreeNodeModel treeNodeModel, Melmevo.DataSource.CanFd.CanFdFullSignal canFullSignal) => canFullSignal != null
                        ? treeNodeModel.Children.OfType<FileModel>().SelectMany(f => f.Children.OfType<MessageModel>().SelectMany(m => m.Children.OfType<SignalModel>().Where(s => s.Signal.EqualsCheckNameAndUnitsStartsWith(canFullSignal)))).FirstOrDefault() ??
                        treeNodeModel.Children.OfType<FileModel>().SelectMany(f => f.Children.OfType<SignalModel>().Where(s => s.Signal.EqualsCheckNameAndUnitsStartsWith(canFullSignal))).FirstOrDefault()
                        : null;

        public static T GetItemMatching<T>(this TreeNodeModel treeNodeModel, T item) where T : TreeNodeModel => treeNodeModel.Children.OfType<T>().FirstOrDefault(c => c == item);

        /// <summary>
        /// Takes messages from the files when any file is a direct child, and otherwise from
        /// messages directly below this node. Signals placed directly under files are never
        /// included.
        /// </summary>
        public static List<SignalModel> GetAllSignalModels(this TreeNodeModel treeNodeModel)
        {
            var files = treeNodeModel.GetFileModels();
            var messages = files.Any() ? files.SelectMany(f => f.Children.OfType<MessageModel>()) : treeNodeModel.Children.OfType<MessageModel>();
            return messages.SelectMany(m => m.Children.OfType<SignalModel>()).ToList();
        }
    }
}
