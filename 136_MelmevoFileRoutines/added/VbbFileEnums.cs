// The record enums (RecordId, ModifibleSettings, UIChannelGroup) are nested in VbbFile; the files
// that import this namespace need it to exist.
namespace Melmevo.FileRoutines.VbbFileEnums
{
}
