/*
 * Declares internal contracts for turning a string dictionary into one string and back, with a
 * serializer doing the same for name/value tuple sequences.
 */
namespace Cofe.Core.Utils
{
	interface IParamParser : ICofeService
	{
		IPropertySerializer Serializer { get; }

		string DictionaryToString(System.Collections.Generic.Dictionary<string, string> paramDic);
		System.Collections.Generic.Dictionary<string, string> StringToDictionary(string paramString);
	}

	interface IPropertySerializer
	{
		string PropertyToString(System.Collections.Generic.IEnumerable<System.Tuple<string, string>> properties);
		System.Collections.Generic.IEnumerable<System.Tuple<string, string>> StringToProperty(string propertyString);
	}
}
