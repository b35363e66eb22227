// Four files (CountDownChannel, Mfdd, OrCondition, NotOrCondition) import
// Melmevo.FileRoutines.MelmevoDataFile.VbbFile as a namespace and name VbbFile and its nested types
// (GroupRecord, ChannelDefinition, ChannelGroupDefinition) bare; in part 136 VbbFile is a class.
// The empty namespace below lets their using directive resolve (warning CS0435; no type is added).
// Because it hides the class when named through the merged namespace, the names the files use are
// taken from part 136's own namespaces through the extern alias FileRoutines (TestCondition.cs,
// which names the namespace by its last name, takes it the same way).
extern alias FileRoutines;

global using VbbFile = FileRoutines::Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
global using static FileRoutines::Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.FileRoutines.MelmevoDataFile.VbbFile
{
}
